/*
 * Models OCR output as pages of sections of positioned words, moving between base64-encoded XML,
 * XML and JSON. LoadFromBase64 decodes the bytes, skips a leading offset, parses the XML, and
 * builds pages through the static Load methods. Those methods return null for a null node, and
 * callers skip nulls. Pages are keyed by their index attribute. Writers nest the same way, with
 * each PositionedElement writing its base position data before its own content.
 */
using ExtractCore;
using ExtractCore.Utility;
using App.Utility;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;

namespace App.Niche
{
	/// <summary>
	/// A recognised word with its bounding box. Its XML element body holds the text.
	/// </summary>
	public class OcrWord : PositionedElement
	{
		public string Text = string.Empty;

		public OcrWord(string value, int x, int y, int width, int height) : base(x, y, width, height)
		{
			Text = value;
		}

		public override void WriteText(StringBuilder stringBuilder)
		{
			base.WriteText(stringBuilder);
			stringBuilder.Append(" Text: " + Text);
		}

		public override void WriteXml(XmlWriter xmlWriter, IRedactionInterface redactionInterface)
		{
			xmlWriter.WriteStartElement("Word");
			// Base attributes must be written before WriteValue, because XmlWriter cannot add
			// attributes once element content has started.
			base.WriteXml(xmlWriter, redactionInterface);

			// WriteValue escapes the text once, and Load reads back InnerText with that escaping
			// removed.
			xmlWriter.WriteValue(Text);
			xmlWriter.WriteEndElement();
		}

		public override void WriteJson(JsonWriter jsonWriter)
		{
			jsonWriter.WriteStartObject();
			base.WriteJson(jsonWriter);
			// JSON names the text "Data", while XML keeps it as element content.
			jsonWriter.WritePropertyNameValue<string>("Data", Text);
			jsonWriter.WriteEndObject();
		}

		public static OcrWord Load(XmlNode wordNode)
		{
			if (wordNode == null)
			{
				return null;
			}
			int x, y, w, h;
			LoadAttributes(wordNode, out x, out y, out w, out h);
			// InnerText joins the text of all descendants, so any child markup inside a Word is
			// flattened.
			return new OcrWord(wordNode.InnerText, x, y, w, h);
		}

		public override string ToString()
		{
			return Text;
		}
	}

	public class OcrSection : PositionedElement
	{
		public List<OcrWord> Contents = new List<OcrWord>();
		
		public OcrSection(int x, int y, int width, int height) : base(x, y, width, height)
		{
		}

		public override void WriteText(StringBuilder stringBuilder)
		{
			base.WriteText(stringBuilder);
			stringBuilder.Append(string.Format(" Words: {0}", Contents.Count));
		}

		public override void WriteXml(XmlWriter xmlWriter, IRedactionInterface redactionInterface)
		{
			xmlWriter.WriteStartElement("Section");
			base.WriteXml(xmlWriter, redactionInterface);

			foreach (OcrWord word in Contents)
			{
				word.WriteXml(xmlWriter, redactionInterface);
			}
			xmlWriter.WriteEndElement();
		}

		public override void WriteJson(JsonWriter jsonWriter)
		{
			jsonWriter.WriteStartObject();
			base.WriteJson(jsonWriter);
			jsonWriter.WritePropertyName("Words");
			jsonWriter.WriteStartArray();
			foreach (OcrWord word in Contents)
			{
				word.WriteJson(jsonWriter);
			}
			// The first WriteEnd closes the Words array and the second closes the object opened
			// above. They must stay paired.
			jsonWriter.WriteEnd();
			jsonWriter.WriteEnd();
		}

		public static OcrSection Load(XmlNode sectionNode)
		{
			if (sectionNode == null)
			{
				return null;
			}
			int x, y, w, h;
			LoadAttributes(sectionNode, out x, out y, out w, out h);
			OcrSection section = new OcrSection(x, y, w, h);

			// "Word" selects only direct children, so nested Word elements are ignored.
			foreach (XmlNode wordNode in sectionNode.SelectNodes("Word"))
			{
				OcrWord word = OcrWord.Load(wordNode);
				if (word != null)
				{
					section.Contents.Add(word);
				}
			}

			return section;
		}
	}

	public class OcrPage : IExportable
	{
		public int Index;
		public List<OcrSection> Sections = new List<OcrSection>();
		
		public OcrPage(int index)
		{
			Index = index;
		}

		/// <summary>
		/// Returns a new list on each call, but the word objects are shared. Editing a returned
		/// word changes the page.
		/// </summary>
		public List<OcrWord> AllWords()
		{
			List<OcrWord> allWords = new List<OcrWord>();
			foreach (OcrSection section in Sections)
			{
				allWords.AddRange(section.Contents);
			}
			return allWords;
		}

		public void WriteText(StringBuilder stringBuilder)
		{
			stringBuilder.Append(string.Format("Page: index={0}, sectionct={1}", Index, Sections.Count));
		}

		public void WriteXml(XmlWriter xmlWriter, IRedactionInterface redactionInterface)
		{
			xmlWriter.WriteStartElement("Page");
			xmlWriter.WriteAttributeString("index", Index.ToString());

			foreach (OcrSection section in Sections)
			{
				section.WriteXml(xmlWriter, redactionInterface);
			}
			xmlWriter.WriteEndElement();
		}

		public static OcrPage Load(XmlNode pageNode)
		{
			if (pageNode == null)
			{
				return null;
			}
			OcrPage page = new OcrPage(Xml.GetInt(pageNode, "./@index"));

			foreach (XmlNode sectionNode in pageNode.SelectNodes("Section"))
			{
				OcrSection section = OcrSection.Load(sectionNode);
				if (section != null)
				{
					page.Sections.Add(section);
				}
			}
			return page;
		}

		public void WriteJson(JsonWriter jsonWriter)
		{
			jsonWriter.WriteStartObject();
			jsonWriter.WritePropertyNameValue<int>("index", Index);
			// Sections are called "Regions" in JSON but "Section" in XML.
			jsonWriter.WritePropertyName("Regions");
			jsonWriter.WriteStartArray();
			foreach (OcrSection section in Sections)
			{
				section.WriteJson(jsonWriter);
			}
			jsonWriter.WriteEndArray();
			jsonWriter.WriteEndObject();
		}
	}

	public class OcrData : IExportable
	{
		/// <summary>
		/// Keyed by each page's index attribute. AllWords and the writers follow dictionary
		/// enumeration order.
		/// </summary>
		public Dictionary<int, OcrPage> Pages = new Dictionary<int, OcrPage>();
		public OcrData()
		{
		}

		public List<OcrWord> AllWords()
		{
			List<OcrWord> allWords = new List<OcrWord>();
			foreach (var pagePair in Pages)
			{
				allWords.AddRange(pagePair.Value.AllWords());
			}
			return allWords;
		}

		public void WriteText(StringBuilder stringBuilder)
		{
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
			foreach (var page in Pages)
			{
				page.Value.WriteXml(xmlWriter, redactionInterface);
			}
			xmlWriter.WriteEndDocument();
		}

		public void LoadFromBase64(string base64)
		{
			// For null or empty input, Pages is left as it was.
			if (string.IsNullOrEmpty(base64))
			{
				return;
			}

			try
			{
				byte[] xmlBuffer = Convert.FromBase64String(base64);
				int offset = Helpers.GetUTF8BOMOffset(xmlBuffer);
				// Decoding starts at the offset. For example, an offset of 3 on a 100-byte buffer
				// decodes the last 97 bytes.
				string xmlString = Encoding.UTF8.GetString(xmlBuffer, offset, xmlBuffer.Length - offset);
				var xmlDocument = Xml.ParseDocument(xmlString, string.Empty);
				var pageNodes = xmlDocument.SelectNodes("//Page");

				foreach (XmlNode pageNode in pageNodes)
				{
					OcrPage page = OcrPage.Load(pageNode);
					if (page != null)
					{
						// Dictionary.Add throws on a duplicate index. The catch then logs, keeping
						// pages already added and dropping the rest.
						Pages.Add(page.Index, page);
					}
				}
			}
			catch (Exception)
			{
				RLog.Log("Exception decoding base64 OCR data.");
			}
		}

		public void WriteJson(JsonWriter jsonWriter)
		{
			jsonWriter.WriteStartObject();
			// The lower-case "pages" key differs from the "Pages" key that AnnotationData writes.
			jsonWriter.WritePropertyName("pages");
			jsonWriter.WriteStartArray();
			foreach (var pagePair in Pages)
			{
				pagePair.Value.WriteJson(jsonWriter);
			}
			jsonWriter.WriteEndArray();
			jsonWriter.WriteEndObject();
		}
	}
}
