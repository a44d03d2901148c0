/*
 * Represents a coded entry that adds a recall date to the shared Item fields and writes it after
 * the base content in XML, JSON and text output. In XML, the date either writes itself or, when a
 * redaction interface is given, passes through RedactDateTime. Lookups by name check the base Item
 * first and then fall back to the recall date.
 */
using System;
using System.Text;
using Newtonsoft.Json;
using System.Xml;
using ExtractCore.Utility;

namespace ExtractCore.Patient
{
    /// <summary>
    /// A COSPOLReadCode representing a recall date
    /// </summary>
    public class Recall : Item
    {
        protected RedactableDateTimeValue _recallDate = new RedactableDateTimeValue();

        /// <summary>
        /// The property has no setter, so it returns the object created with the field unless a
        /// subclass reassigns the protected field.
        /// </summary>
        public RedactableDateTimeValue RecallDate { get { return _recallDate; } }

        public override string TypeString()
        {
            return "Recall";
        }

        public override void WriteXml(XmlWriter xmlWriter, IRedactionInterface redactionInterface)
        {
            xmlWriter.WriteStartElement("Recall");
            base.WriteXml(xmlWriter, redactionInterface);
            if (redactionInterface == null)
            {
                RecallDate.WriteXml("RecallDate", xmlWriter);
            }
            else
            {
                // With an interface, the date is rendered through RedactDateTime in
                // insurer-redacted mode instead of through its own WriteXml.
                xmlWriter.WriteElementString("RecallDate", RedactDateTime(RecallDate, redactionInterface, RedactionMode.InsurerRedacted, this));
            }
            xmlWriter.WriteEndElement();
            Exported = true;
        }

        public override void WriteJson(JsonWriter writer)
        {
            writer.WriteStartObject();
            writer.WritePropertyNameValue("Type", "Recall");
            base.WriteJson(writer);
            RecallDate.WriteJson("RecallDate", writer);
            writer.WriteEndObject();
            Exported = true;
        }

        public override void WriteText(StringBuilder stringBuilder)
        {
            base.WriteText(stringBuilder);
            stringBuilder.AppendLine("RecallDate: " + RecallDate.ToString(ClientDateFormat));
        }

        public override string GetFieldValue(string name)
        {
            string ret = base.GetFieldValue(name);
            if (string.IsNullOrEmpty(ret))
            {
                if (name.ToLower() == "recalldate")
                {
                    // This uses the parameterless ToString, unlike WriteText, which formats with
                    // ClientDateFormat, so the two can render the same date differently.
                    return RecallDate.ToString();
                }
            }
            else
            {
                return ret;
            }
            return string.Empty;
        }

        public override RedactableDateTimeValue GetDateField(string name)
        {
            // Returns the base date field when the base recognises the name; otherwise it matches
            // "recalldate" in any case, and returns null for any other name.
            RedactableDateTimeValue ret = base.GetDateField(name);
            if (ret == null)
            {
                if (name.ToLower() == "recalldate")
                {
                    return RecallDate;
                }
            }
            else
            {
                return ret;
            }
            return null;
        }

        public override void ClearRedactions()
        {
            base.ClearRedactions();
            // After the base reset, the date is reset by setting Included back to true.
            RecallDate.Included = true;
        }

        public override bool HasRedactions()
        {
            return RecallDate.HasRedactions
                || base.HasRedactions();
        }
    }
}
