using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using ExtractCore;
using ExtractCore.Utility;
using Newtonsoft.Json;

namespace ExtractCore.Patient
{
    /// <summary>Vaccination class. Custom class to support mass vaccinations.</summary>
    public class Vaccination : Item
    {
        /// <summary>Vaccination outcome (replaces <see cref="FreeText"/>)</summary>
        protected RedactableStringValue _contents = new RedactableStringValue();

        /// <summary>What outcome</summary>
        public RedactableStringValue Contents
        {
            get { return _contents; }
        }

        /// <summary>Patient type string</summary>
        /// <returns>Patient type string</returns>
        public override string TypeString()
        {
            return "Vaccination";
        }

        /// <summary>Description overload</summary>
        /// <returns>Description</returns>
        public override string ToShortString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(Date.ToString(ClientDateFormat));
            if (!String.IsNullOrEmpty(User.Value))
            {
                sb.Append(" - ");
                sb.Append(User);
            }
            if (!String.IsNullOrEmpty(Term.Value))
            {
                sb.Append(" - ");
                sb.Append(Term);
            }
            if (!String.IsNullOrEmpty(FreeText.Value))
            {
                sb.Append(" - ");
                sb.Append(FreeText);
            }
            if (!String.IsNullOrEmpty(Contents.Value))
            {
                sb.Append(" - ");
                sb.Append(Contents);
            }
            return sb.ToString();
        }

        /// <summary>Write xml overload</summary>
        /// <param name="xmlWriter">File to write to</param>
        /// <param name="redactionInterface">Reference to redaction dictionary if redacting this item</param>
        public override void WriteXml(XmlWriter xmlWriter, IRedactionInterface redactionInterface)
        {
            xmlWriter.WriteStartElement("Vaccination");
            // Base output comes first inside the Vaccination element; Contents is always written
            // after it.
            base.WriteXml(xmlWriter, redactionInterface);

            // Contents is always written, as the redacted string when a redaction interface is
            // given and in full otherwise.
            if (redactionInterface == null)
            {
                Contents.WriteXml("Contents", xmlWriter);
            }
            else
            {
                xmlWriter.WriteElementString("Contents", RedactString(Contents, redactionInterface, RedactionMode.InsurerRedacted, this));
            }
            xmlWriter.WriteEndElement();
            Exported = true;
        }

        /// <summary>Write json overload</summary>
        /// <param name="writer">Json writer to write to</param>
        public override void WriteJson(JsonWriter writer)
        {
            writer.WriteStartObject();
            writer.WritePropertyNameValue("Type", "Vaccination");
            base.WriteJson(writer);

            // Vaccination properties
            Contents.WriteJson("Contents", writer);
            writer.WriteEndObject();
            Exported = true;
        }
 
        /// <summary>Write text overload</summary>
        /// <param name="stringBuilder">StringBuilder to write to</param>
        public override void WriteText(StringBuilder stringBuilder)
        {
            // Base values
            base.WriteText(stringBuilder);
            // Vaccination properties
            stringBuilder.AppendLine("Contents: " + Contents);
        }

        /// <summary>Reflect name to value, with subfield support</summary>
        /// <param name="name">Property name</param>
        /// <returns>Property value, or null</returns>
        public override string GetFieldValue(string name)
        {
            // Base fields take priority; only an empty base result reaches the Contents lookup.
            string value = base.GetFieldValue(name);
            if (!string.IsNullOrEmpty(value))
                return value;

            switch (name.ToLower())
            {
                case "contents":
                    {
                        return Contents.Value;
                    }
            }
            // An unknown name gives an empty string rather than null.
            return string.Empty;
        }

       /// <summary>Dynamical access to string values</summary>
        /// <param name="name">Attribute name</param>
        /// <returns>Value</returns>
        public override RedactableStringValue GetStringField(string name)
        {
            var value = base.GetStringField(name);

            // Only a null from the base falls through, so a base field named "contents" would hide
            // this one.
            if (value == null)
            {
                switch (name.ToLower())
                {
                    case "contents":
                        {
                            return Contents;
                        }
                }
            }
            return value;
        }
 
        /// <summary>Clear redactions</summary>
        public override void ClearRedactions()
        {
            base.ClearRedactions();
            Contents.ClearRedactions();
        }

        /// <summary>Check for redactions</summary>
        /// <returns>True if redactions present</returns>
        public override bool HasRedactions()
        {
            // A redacted Contents is enough; the base is checked only otherwise.
            if (Contents.HasRedactions)
                return true;

            return base.HasRedactions();
        }

        /// <summary>Connect dictionaries</summary>
        /// <param name="dicts">List of dictionaries to look up items in dictionaries</param>
        public override void ConnectDictionaries(List<IRedactionDictionary> dicts)
        {
            base.ConnectDictionaries(dicts);
            Contents.ConnectDictionaries(dicts);
        }
    }
}
