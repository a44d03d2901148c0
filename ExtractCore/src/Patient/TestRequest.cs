/*
 * Represents a test request item that adds a last-status date to the shared Item fields. Every
 * writer emits the base content first and then the date. XML redaction is applied only when an
 * interface is given. Name lookups fall back from the base Item to the date.
 */
using System;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using System.Xml;
using ExtractCore.Utility;

namespace ExtractCore.Patient
{
    /// <summary>
    /// A COSPOLReadCode representing a test request
    /// </summary>
    public class TestRequest : Item
    {
        protected RedactableDateTimeValue _lastStatusDate = new RedactableDateTimeValue();

        public RedactableDateTimeValue LastStatusDate { get {return _lastStatusDate; } }

        public override string TypeString()
        {
            return "Test Request";
        }

        public override string ToShortString()
        {
            StringBuilder read_string = new StringBuilder();
            // The summary leads with LastStatusDate rather than the base Date used by the other
            // items' summaries, followed by the non-empty User, Term and FreeText, each after " -
            // ".
            read_string.Append(LastStatusDate.ToString(ClientDateFormat));
            if (!String.IsNullOrEmpty(User.Value))
            {
                read_string.Append(" - ");
                read_string.Append(User);
            }
            if (!String.IsNullOrEmpty(Term.Value))
            {
                read_string.Append(" - ");
                read_string.Append(Term);
            }
            if (!String.IsNullOrEmpty(FreeText.Value))
            {
                read_string.Append(" - ");
                read_string.Append(FreeText);
            }
            return read_string.ToString();
        }

        public override void WriteXml(XmlWriter writer, IRedactionInterface redactionInterface)
        {
            writer.WriteStartElement("TestRequest");
            base.WriteXml(writer, redactionInterface);
            if (redactionInterface == null)
            {
                LastStatusDate.WriteXml("LastStatusDate", writer);
            }
            else
            {
                // The date is passed to the RedactString overload with "s" as an extra argument,
                // whereas the Recall item uses RedactDateTime; in .NET date formatting, "s" is the
                // sortable yyyy-MM-ddTHH:mm:ss pattern.
                writer.WriteElementString("LastStatusDate", RedactString(LastStatusDate, redactionInterface, RedactionMode.InsurerRedacted, "s", this));
            }
            writer.WriteEndElement();
            Exported = true;
        }

        public override void WriteJson(JsonWriter writer)
        {
            writer.WriteStartObject();
            writer.WritePropertyNameValue("Type", "TestRequest");
            base.WriteJson(writer);
            LastStatusDate.WriteJson("LastStatusDate", writer);
            writer.WriteEndObject();
            Exported = true;
        }

        public override void WriteText(StringBuilder stringBuilder)
        {
            base.WriteText(stringBuilder);
            stringBuilder.AppendLine("LastStatusDate: " + LastStatusDate.ToString(ClientDateFormat));
        }

        public override string GetFieldValue(string name)
        {
            string ret = base.GetFieldValue(name);
            if (string.IsNullOrEmpty(ret))
            {
                if (name.ToLower() == "laststatusdate")
                {
                    // This uses the parameterless ToString, while WriteText and ToShortString use
                    // ClientDateFormat, so lookups and display text can differ in format.
                    return LastStatusDate.ToString();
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
            // Returns the base date field when the base recognises the name; otherwise
            // "laststatusdate" in any case returns this date, and any other name returns null.
            RedactableDateTimeValue ret = base.GetDateField(name);
            if (ret == null)
            {
                if (name.ToLower() == "laststatusdate")
                {
                    return LastStatusDate;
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
            LastStatusDate.Included = true;
        }

        public override bool HasRedactions()
        {
            return LastStatusDate.HasRedactions
                || base.HasRedactions();
        }
    }
}
