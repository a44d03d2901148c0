/*
 * Holds annotation pages, writes them as XML or JSON, and reads them back from XML. ConvertLegacy
 * loads older XMP annotation data through the imaging library's controller. It turns each layer
 * into a page and each rectangle into an AnnotationRect, then re-serialises through WriteXml. On
 * any exception it logs and returns the input unchanged. Inflate parses XML and turns every Page
 * element, in document order, into a page indexed by its position.
 */
using ExtractCore;
using ExtractCore.Utility;
using Atalasoft.Annotate;
using Atalasoft.Annotate.UI;
using Atalasoft.Imaging;
using System.Collections.Generic;
using System.Drawing.Design;
using System.IO;
using System.Text;
using System;
using System.Xml;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace App.Niche
{
	public class AnnotationData : IExportable
	{
		public List<AnnotationPage> Pages = new List<AnnotationPage>();

		public static string ConvertLegacy(string xml)
		{
			try
			{
				var controller = new AnnotationController();
				controller.Load(new MemoryStream(System.Text.Encoding.UTF8.GetBytes(xml)), AnnotationDataFormat.Xmp);
				var annotationData = new AnnotationData();

				var index = 0;
				foreach (LayerAnnotation layer in controller.Layers)
				{
					var page = new AnnotationPage();
					page.Index = index;

					// The explicit cast in foreach throws InvalidCastException for any
					// non-rectangle item. The catch below then returns the original XML.
					foreach (RectangleAnnotation item in layer.Items)
					{
						var annotationRect = new AnnotationRect((int)item.Location.X, (int)item.Location.Y, (int)item.Size.Width, (int)item.Size.Height, 0);
						// Only a fill colour whose Name equals that exact string maps to
						// PracticeManual. Every other colour becomes Legacy.
						annotationRect.DictName = item.Fill.Color.Name == "ff008e1a" ? "PracticeManual" : "Legacy";
						annotationRect.Who = "Legacy";
						// Today's date at midnight, so converted rectangles carry the day of
						// conversion.
						annotationRect.When = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day);
						page.Annotations.Add(annotationRect);
					}

					annotationData.Pages.Add(page);
					++index;
				}

				var stringBuilder = new StringBuilder();
				var xmlWriter = XmlWriter.Create(stringBuilder);
				// A null redaction interface is passed, so nothing is redacted during conversion.
				annotationData.WriteXml(xmlWriter, null);
				xmlWriter.Flush();

				return stringBuilder.ToString();
			}
			catch(Exception ex)
			{
				Logger.LogError("Exception converting legacy attachment data");
				Logger.LogError(ex.ToString());
			}
			return xml; // return the original annotations on error
		}

		public static AnnotationData Inflate(string xml)
		{
			// "//Page" matches Page elements at any depth. A page's index comes from its order,
			// not from an attribute.
			var xmldoc = Xml.ParseDocument(xml.Trim(), string.Empty);
			var doc = new AnnotationData();
			var index = 0;
			foreach (XmlNode pageNode in xmldoc.SelectNodes("//Page"))
			{
				doc.Pages.Add(AnnotationPage.Inflate(pageNode, index));
				++index;
			}
			return doc;
		}

		public void WriteJson(JsonWriter jsonWriter)
		{
			jsonWriter.WriteStartObject();
			jsonWriter.WritePropertyNameValue<int>("PageCount", Pages.Count);
			jsonWriter.WritePropertyName("Pages");
			jsonWriter.WriteStartArray();
			foreach (AnnotationPage page in Pages)
			{
				page.WriteJson(jsonWriter);
			}
			jsonWriter.WriteEndArray();
			jsonWriter.WriteEndObject();
		}

		public void WriteText(StringBuilder stringBuilder)
		{
			// Only XML and JSON export are available. Text export through IExportable throws.
			throw new NotSupportedException();
		}

		public void WriteXml(XmlWriter xmlWriter)
		{
			WriteXml(xmlWriter, null);
		}

		public void WriteXml(XmlWriter xmlWriter, IRedactionInterface redactionInterface)
		{
			xmlWriter.WriteStartDocument();
			xmlWriter.WriteStartElement("Pages");
			xmlWriter.WriteAttributeString("pagecount", Pages.Count.ToString());
			foreach (AnnotationPage page in Pages)
			{
				page.WriteXml(xmlWriter, redactionInterface);
			}
			// WriteEndDocument also closes the Pages element that is still open.
			xmlWriter.WriteEndDocument();
		}
	}
}
