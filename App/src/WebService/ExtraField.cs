/*
 * Describes a named extra field with display text and a redactable value, and exports it to JSON,
 * text or XML. XML output depends on the redaction interface passed in. Without one, the value is
 * written through its own WriteXml with its redaction data. With one, only the redacted text is
 * written.
 */
using ExtractCore;
using ExtractCore.Utility;
using Newtonsoft.Json;
using System.Linq;
using System.Text;
using System.Xml;

namespace App.WebService
{
    public class ExtraField : ExtractCore.IExportable
    {
        public string Name { get; set; }
        public string Display { get; set; }
        public RedactableStringValue FieldData { get; set; }

        /// <summary>
        /// Expects FieldData to be set; the value's own WriteJson writes it under the Field
        /// property.
        /// </summary>
        public void WriteJson(JsonWriter jsonWriter)
        {
            jsonWriter.WriteStartObject();
            jsonWriter.WritePropertyNameValue("Name", Name);
            jsonWriter.WritePropertyNameValue("Display", Display);
            FieldData.WriteJson("Field", jsonWriter);
            jsonWriter.WriteEndObject();
        }

        public void WriteText(StringBuilder stringBuilder)
        {
            stringBuilder.Append(Name + "," + Display + "," + FieldData.Value);
        }

        /// <summary>
        /// Both branches write an ExtraField element with the same child names. Readers therefore
        /// see one shape, whose FieldData content is either the full structured value or a plain
        /// string produced by RedactString in RedactedHash mode.
        /// </summary>
        public void WriteXml(XmlWriter xmlWriter, IRedactionInterface redactionInterface)
        {
            if (redactionInterface == null)
            {
                xmlWriter.WriteStartElement("ExtraField");
                xmlWriter.WriteElementString("Name", Name);
                xmlWriter.WriteElementString("Display", Display);
                FieldData.WriteXml("FieldData", xmlWriter);
                xmlWriter.WriteEndElement();
            }
            else
            {
                xmlWriter.WriteStartElement("ExtraField");
                xmlWriter.WriteElementString("Name", Name);
                xmlWriter.WriteElementString("Display", Display);
                xmlWriter.WriteElementString("FieldData", ExtractCore.Patient.Item.RedactString(this.FieldData, redactionInterface, ExtractCore.Patient.RedactionMode.RedactedHash ));
                xmlWriter.WriteEndElement();
            }
        }
    }

}
