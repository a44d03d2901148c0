/*
 * Holds a surgery's id, name and address from an XML string and exports them as XML or JSON. The
 * constructor only stores the XML. PracticeExtract.Inflate parses it by XPath into the fields and
 * then marks the object inflated, so any export made before Inflate carries empty strings and an
 * empty Address. WriteText and the writer-based WriteXml throw NotSupportedException.
 */
using System;
using System.IO;
using System.Text;
using ExtractCore.Patient;
using ExtractCore.Utility;
using Newtonsoft.Json;
using System.Xml;

namespace ExtractCore.Clinical
{
	#region Parent

	public abstract class Practice : IExportable
	{
		protected string _id = string.Empty;
		protected string _name = string.Empty;
		protected Address _address = new Address();
		protected string _xml;

		/// <summary>
		/// Set only after every field has been read. If Inflate throws partway through, this stays
		/// false even though some address parts may already be filled.
		/// </summary>
		protected bool _inflated;

		public string Id { get { return _id; } }
		public string Name { get { return _name; } }
		public Address Address { get { return _address; } }
		protected bool Inflated { get { return _inflated; } }

		public Practice(string xml)
		{
			_xml = xml;
		}

		public abstract void Inflate();

		/// <summary>
		/// The returned stream is left open and positioned at its end, so a reader must rewind it
		/// first. ToXml uses ToArray, which ignores the position.
		/// </summary>
		public MemoryStream ToXmlStream()
		{
			MemoryStream memoryStream = new MemoryStream();

			XmlWriterSettings xmlSettings = new XmlWriterSettings()
				{
					Indent = true,
					Encoding = new UTF8Encoding(false),
				};

			XmlWriter xmlWriter = XmlWriter.Create(memoryStream, xmlSettings);

			xmlWriter.WriteStartDocument();
			xmlWriter.WriteStartElement("Surgery");
			xmlWriter.WriteElementString("Id", _id);
			xmlWriter.WriteElementString("Name", _name);
			_address.WriteXml(xmlWriter, null);
			xmlWriter.WriteEndElement();
			xmlWriter.WriteEndDocument();
			// Close flushes the writer's buffer into the stream. The MemoryStream itself stays
			// open because CloseOutput is not set.
			xmlWriter.Close();

			return memoryStream;
		}

		public string ToXml()
		{
			return Encoding.UTF8.GetString(ToXmlStream().ToArray());
		}

		public string ToJson()
		{
			StringBuilder sb = new StringBuilder();

			using (StringWriter sw = new StringWriter(sb))
			{
				using (JsonWriter jsonWriter = new JsonTextWriter(sw))
				{
					WriteJson(jsonWriter);
				}
			}

			return sb.ToString();
		}

		public void WriteText(StringBuilder stringBuilder)
		{
			throw new NotSupportedException();
		}

		public void WriteXml(XmlWriter xmlWriter, IRedactionInterface redactionInterface)
		{
			throw new NotSupportedException();
		}

		public void WriteJson(JsonWriter writer)
		{
			writer.WriteStartObject();

			writer.WritePropertyNameValue("Id", _id);
			writer.WritePropertyNameValue("Name", _name);
			_address.WriteJson(writer);

			writer.WriteEndObject();
		}
	}

	#endregion parent

	#region Extract

	public class PracticeExtract : Practice
	{
		public PracticeExtract(string xml) : base(xml) {}

		public override void Inflate()
		{
			try
			{
				XmlDocument xmlDocument = Utility.Xml.ParseDocument(_xml);

				_address.HouseName = Utility.Xml.GetRedactableValue(xmlDocument, "//Address/HouseName");
				_address.HouseNo   = Utility.Xml.GetRedactableValue(xmlDocument, "//Address/HouseNo");
				_address.Road      = Utility.Xml.GetRedactableValue(xmlDocument, "//Address/Road");
				_address.Village   = Utility.Xml.GetRedactableValue(xmlDocument, "//Address/Village");
				_address.Town      = Utility.Xml.GetRedactableValue(xmlDocument, "//Address/Town");
				_address.County    = Utility.Xml.GetRedactableValue(xmlDocument, "//Address/County");
				_address.PostCode  = Utility.Xml.GetRedactableValue(xmlDocument, "//Address/PostCode");

				_name = Utility.Xml.GetValue(xmlDocument, "//Surgery/Name");
				_id   = Utility.Xml.GetValue(xmlDocument, "//Surgery/Id");

				_inflated = true;
			}
			catch (ExtractException ee)
			{
				// Only ExtractException is wrapped here; any other exception leaves Inflate
				// unchanged.
				throw new PracticeInflationException(ee);
			}
		}
	}
	#endregion extract

}
