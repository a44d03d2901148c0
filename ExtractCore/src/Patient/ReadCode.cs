/*
 * Models a coded entry that can carry a numeric result with units and a reference range, on top of
 * the shared Item fields. Each output method (XML, JSON, plain text, short summary) emits the base
 * Item content first and then the four numeric values. The redaction methods (ClearRedactions,
 * HasRedactions, ConnectDictionaries) likewise combine base behaviour with the same four values.
 * WriteXml is the only writer that consults a redaction interface, and both the XML and JSON
 * writers set Exported once the closing element or object has been written.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using System.Xml;
using ExtractCore.Utility;

namespace ExtractCore.Patient
{
    /// <summary>
    /// A COSPOLReadCode from the patient's summary screen
    /// </summary>
    public class ReadCode : Item
    {
        /// <summary>
        /// The four numeric parts are stored as separate redactable strings, each created empty so
        /// the getters return a usable object from the start; unlike the get-only fields of the
        /// sibling item types, these can be replaced through their setters, including with null.
        /// </summary>
        protected RedactableStringValue _numericValue = new RedactableStringValue();
        protected RedactableStringValue _numericUnits = new RedactableStringValue();
        protected RedactableStringValue _numericMinimum = new RedactableStringValue();
        protected RedactableStringValue _numericMaximum = new RedactableStringValue();

        public RedactableStringValue NumericValue { get { return _numericValue; } set { _numericValue = value; } }
        public RedactableStringValue NumericUnits { get { return _numericUnits; } set { _numericUnits = value; } }
        public RedactableStringValue NumericMinimum { get { return _numericMinimum; } set { _numericMinimum = value; } }
        public RedactableStringValue NumericMaximum { get { return _numericMaximum; } set { _numericMaximum = value; } }

        public override string TypeString()
        {
            return "Read Code";
        }

        public override string ToShortString()
        {
            StringBuilder read_string = new StringBuilder();
            // Builds one line from the date, then each non-empty part after " - ". For example,
            // User "GP", Term "HbA1c", value "48", units "mmol/mol", min "20" and max "42" give
            // "<date> - GP - HbA1c - 48 mmol/mol [20 - 42]", with FreeText appended last when it
            // is set.
            read_string.Append(Date.ToString(ClientDateFormat));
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
            if (!String.IsNullOrEmpty(NumericValue.Value))
            {
                read_string.Append(" - ");
                read_string.Append(NumericValue);
                // Units follow the value after a space even when the units are empty, which leaves
                // a trailing space; units on their own, with no value, are never shown.
                read_string.Append(" ");
                read_string.Append(NumericUnits);
            }
            // The bracketed range appears when either bound is set, whether or not NumericValue is
            // set; with only a maximum of 42 it reads " [ - 42]".
            if (!String.IsNullOrEmpty(NumericMinimum.Value) || !String.IsNullOrEmpty(NumericMaximum.Value))
            {
                read_string.Append(" [");
                read_string.Append(NumericMinimum);
                read_string.Append(" - ");
                read_string.Append(NumericMaximum);
                read_string.Append("]");
            }
            if (!String.IsNullOrEmpty(FreeText.Value))
            {
                read_string.Append(" - ");
                read_string.Append(FreeText);
            }
            return read_string.ToString();
        }

        /// <summary>
        /// Three output paths: a redaction interface with the whole item redacted forces insurer
        /// redaction on every numeric field; an interface without it redacts each value on its own;
        /// no interface lets each value write its own element.
        /// </summary>
        public override void WriteXml(XmlWriter xmlWriter, IRedactionInterface redactionInterface)
        {
            xmlWriter.WriteStartElement("ReadCode");
            // base.WriteXml runs inside the ReadCode element, so the shared Item fields come
            // before the numeric fields as its children.
            base.WriteXml(xmlWriter, redactionInterface);
            bool entire_read_redacted = false;
            if (redactionInterface != null)
            {
                // EntireItemRedacted is only asked when an interface exists; the resulting flag
                // chooses between the forced branch and the per-field branch below.
                entire_read_redacted = redactionInterface.EntireItemRedacted(this);
            }
            if (redactionInterface != null && entire_read_redacted)
            {
                // With the whole item redacted, all four numeric fields take the forced-redaction
                // path; element names and order match the other two branches, so the output keeps
                // one shape.
                xmlWriter.WriteElementString("NumericValue", redactionInterface.ForceInsurerRedaction(NumericValue, this));
                xmlWriter.WriteElementString("NumericUnits", redactionInterface.ForceInsurerRedaction(NumericUnits, this));
                xmlWriter.WriteElementString("NumericMinimum", redactionInterface.ForceInsurerRedaction(NumericMinimum, this));
                xmlWriter.WriteElementString("NumericMaximum", redactionInterface.ForceInsurerRedaction(NumericMaximum, this));
            }
            else if (redactionInterface != null)
            {
                // Here each numeric field is passed through RedactString, like the other item
                // types.
                xmlWriter.WriteElementString("NumericValue", RedactString(NumericValue, redactionInterface, RedactionMode.InsurerRedacted, this));
                xmlWriter.WriteElementString("NumericUnits", RedactString(NumericUnits, redactionInterface, RedactionMode.InsurerRedacted, this));
                xmlWriter.WriteElementString("NumericMinimum", RedactString(NumericMinimum, redactionInterface, RedactionMode.InsurerRedacted, this));
                xmlWriter.WriteElementString("NumericMaximum", RedactString(NumericMaximum, redactionInterface, RedactionMode.InsurerRedacted, this));
            }
            else
            {
                // Without an interface, each value writes its own element under the given name,
                // and no redaction interface plays any part.
                NumericValue.WriteXml("NumericValue", xmlWriter);
                NumericUnits.WriteXml("NumericUnits", xmlWriter);
                NumericMinimum.WriteXml("NumericMinimum", xmlWriter);
                NumericMaximum.WriteXml("NumericMaximum", xmlWriter);
            }
            xmlWriter.WriteEndElement();
            // Exported is set only after the end element, so an exception while writing leaves it
            // unchanged.
            Exported = true;
        }

        public override void WriteJson(JsonWriter writer)
        {
            // The Type discriminator is the first property, ahead of the base Item fields; unlike
            // WriteXml, no redaction interface is consulted here.
            writer.WriteStartObject();
            writer.WritePropertyNameValue("Type", "ReadCode");
            base.WriteJson(writer);
            NumericValue.WriteJson("NumericValue", writer);
            NumericUnits.WriteJson("NumericUnits", writer);
            NumericMinimum.WriteJson("NumericMinimum", writer);
            NumericMaximum.WriteJson("NumericMaximum", writer);
            writer.WriteEndObject();
            Exported = true;
        }

        public override void WriteText(StringBuilder aText)
        {
            base.WriteText(aText);
            // Because the setters accept null, ?. turns a missing value into an empty suffix, for
            // example "NumericValue: ".
            aText.AppendLine("NumericValue: " + NumericValue?.ToString());
            aText.AppendLine("NumericUnits: " + NumericUnits?.ToString());
            aText.AppendLine("NumericMinimum: " + NumericMinimum?.ToString());
            aText.AppendLine("NumericMaximum: " + NumericMaximum?.ToString());
        }

        public override string GetFieldValue(string name)
        {
            // Base fields take precedence: a non-empty base result is returned as is. Only when it
            // is null or empty is the name matched, case-insensitively through ToLower, against
            // the four numeric fields; for example, "NUMERICUNITS" returns the units. Unknown
            // names return string.Empty.
            string ret = base.GetFieldValue(name);
            if (string.IsNullOrEmpty(ret))
            {
                switch (name.ToLower())
                {
                    case "numericvalue":
                        return NumericValue.Value;
                    case "numericunits":
                        return NumericUnits.Value;
                    case "numericminimum":
                        return NumericMinimum.Value;
                    case "numericmaximum":
                        return NumericMaximum.Value;
                }
            }
            else
            {
                return ret;
            }
            return string.Empty;
        }

        public override void ClearRedactions()
        {
            base.ClearRedactions();
            NumericValue.ClearRedactions();
            NumericUnits.ClearRedactions();
            NumericMinimum.ClearRedactions();
            NumericMaximum.ClearRedactions();
        }

        public override bool HasRedactions()
        {
            // Short-circuits on the first value that reports redactions; the numeric fields are
            // checked before the base Item.
            return NumericValue.HasRedactions
                || NumericUnits.HasRedactions
                || NumericMinimum.HasRedactions
                || NumericMaximum.HasRedactions
                || base.HasRedactions();
        }
        public override void ConnectDictionaries(List<IRedactionDictionary> dicts)
        {
            // Hands the same dictionary list to the base fields and to each of the four numeric
            // values.
            base.ConnectDictionaries(dicts);
            NumericValue.ConnectDictionaries(dicts);
            NumericUnits.ConnectDictionaries(dicts);
            NumericMinimum.ConnectDictionaries(dicts);
            NumericMaximum.ConnectDictionaries(dicts);
        }
    }
}
