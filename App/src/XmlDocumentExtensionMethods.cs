/*
 * Validates the document against the XSD at the given path, adding that schema to the document's
 * set for the empty namespace. Returns null when no validation event fires, or the severity and
 * message of each event otherwise. If loading or validation throws, it returns the exception
 * message instead.
 */
using System;
using System.Windows;
using System.Xml;

namespace App
{
	public static class XmlDocumentExtensionMethods
	{
		public static string ValidateWithXsd(this XmlDocument aDoc, string aXsdPath)
		{
			string validationMessages = "";
			try
			{
				aDoc.Schemas.Add("", aXsdPath);
				aDoc.Validate(delegate (object sender, System.Xml.Schema.ValidationEventArgs e)
				{
					validationMessages += String.Format("Severity: {0}\nMessage: {1}\n\n", e.Severity, e.Message);
				});
			}
			catch (Exception ex)
			{
				return ex.Message;
			}
			return String.IsNullOrWhiteSpace(validationMessages) ? null : validationMessages;
		}
	}
}
