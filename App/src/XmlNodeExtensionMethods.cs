/*
 * Extension readers that pull typed values out of XML by XPath or attribute name, returning a
 * caller-supplied default when a node is missing or its text does not parse.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;

namespace App
{
	public static class XmlNodeExtensionMethods
	{
		public static string GetSafeText(this XmlNode aNode, string aXpathQuery, string aDefault = "")
		{
			// A null node or a query with no match gives the default; a matching empty element
			// gives an empty string.
			if (aNode == null)
				return aDefault;
			XmlNode targetNode = aNode.SelectSingleNode(aXpathQuery);
			return targetNode != null ? targetNode.InnerText : aDefault;
		}

		public static string GetSafeAttributeText(this XmlNode aNode, string aName, string aDefault = "")
		{
			XmlAttribute attr = aNode.Attributes[aName];
			return attr != null ? attr.Value : aDefault;
		}

		public static bool GetSafeBool(this XmlNode aNode, string aXpathQuery, bool aDefault = false)
		{
			// Only the text true, in any case, yields true, so 1 or yes yield false; a missing
			// node falls back to the default through its string form.
			return GetSafeText(aNode, aXpathQuery, aDefault ? "true" : "false").Equals("true", StringComparison.InvariantCultureIgnoreCase);
		}

		public static int GetSafeInt(this XmlNode aNode, string aXpathQuery, int aDefault = 0)
		{
			string strValue = GetSafeText(aNode, aXpathQuery);
			int iValue;
			// Uses the current culture's default integer parsing; empty, malformed or overflowing
			// text returns the default.
			return Int32.TryParse(strValue, out iValue) ? iValue : aDefault;
		}

		public static float GetSafeFloat(this XmlNode aNode, string aXpathQuery, float aDefault = 0)
		{
			string strValue = GetSafeText(aNode, aXpathQuery);
			float fValue;
			// Invariant culture with thousands separators allowed, so 1,234.5 parses as 1234.5.
			return float.TryParse(strValue, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out fValue) ? fValue : aDefault;
		}

		public static T GetSafeEnum<T>(this XmlNode aNode, string aXpathQuery, T aDefault) where T : struct, IConvertible
		{
			string strValue = GetSafeText(aNode, aXpathQuery, aDefault.ToString()).Trim();
			T tValue;
			// Matching ignores case and surrounding whitespace, and Enum.TryParse also accepts
			// numeric text.
			return Enum.TryParse(strValue, true, out tValue) ? tValue : aDefault;
		}

		public static Color GetSafeHexColour(this XmlNode aNode, string aXpathQuery)
		{
			Color defaultColour = Color.Transparent;
			try
			{
				// WPF's ColorConverter accepts forms such as #RRGGBB, #AARRGGBB and named colours;
				// empty or unknown text throws and yields Transparent.
				System.Windows.Media.Color colour = (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(aNode.GetSafeText(aXpathQuery, ""));
				return Color.FromArgb(colour.A, colour.R, colour.G, colour.B);
			}
			catch (Exception)
			{
				return defaultColour;
			}
		}

		public static string PrettyPrint(this XmlNode aNode)
		{
			StringBuilder stringBuilder = new StringBuilder();
			using (XmlWriter xmlWriter = XmlWriter.Create(stringBuilder, new XmlWriterSettings()
			{
				OmitXmlDeclaration = false,
				ConformanceLevel = aNode is XmlDocument ? ConformanceLevel.Document : ConformanceLevel.Auto,
				Indent = true,
				NewLineOnAttributes = false
			}))
			{
				// WriteContentTo writes only the node's children, not its own tag; documents use
				// Document conformance and other nodes Auto.
				aNode.WriteContentTo(xmlWriter);
			}
			return stringBuilder.ToString();
		}
	}
}
