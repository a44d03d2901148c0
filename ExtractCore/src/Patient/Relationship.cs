/*
 * Represents a relationship item that adds a type, a telephone number and an address to the shared
 * Item fields. The writers emit the base content, then type and telephone, then the address. When
 * a redaction interface is given, XML output of type and telephone goes through RedactString,
 * while the address writes itself with the interface and this item passed along. Name lookups fall
 * back from the base Item to type and telephone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using ExtractCore.Utility;
using System.Xml;

namespace ExtractCore.Patient
{
    /// <summary>
    /// A relationship entry from the patient's record, with its type, telephone and address
    /// </summary>
    public class Relationship : Item
    {
        /// <summary>
        /// Address is a separate object with its own XML, JSON and text writers; the redaction
        /// helpers in this class act only on Type and Telephone.
        /// </summary>
        protected Address _address = new Address();
        protected RedactableStringValue _type = new RedactableStringValue();
        protected RedactableStringValue _telephone = new RedactableStringValue();
        public Address Address { get { return _address; } }
        public RedactableStringValue Type { get { return _type; } }
        public RedactableStringValue Telephone { get { return _telephone; } }
        public override string TypeString()
        {
            return "Relationship";
        }

        public override string ToShortString()
        {
            StringBuilder read_string = new StringBuilder();
            // The date comes first, then the non-empty User, Term, FreeText and Type, each after "
            // - ". For example, with only Type "Mother" set, the result is "<date> - Mother".
            // Telephone and address are not part of the summary.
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
            if (!String.IsNullOrEmpty(FreeText.Value))
            {
                read_string.Append(" - ");
                read_string.Append(FreeText);
            }
            if (!String.IsNullOrEmpty(Type.Value))
            {
                read_string.Append(" - ");
                read_string.Append(Type);
            }
            return read_string.ToString();
        }

        public override void WriteXml(XmlWriter writer, IRedactionInterface redactionInterface)
        {
            writer.WriteStartElement("Relationship");
            base.WriteXml(writer, redactionInterface);
            if (redactionInterface == null)
            {
                Type.WriteXml("Type", writer);
                Telephone.WriteXml("Telephone", writer);
            }
            else
            {
                writer.WriteElementString("Type", RedactString(Type, redactionInterface, RedactionMode.InsurerRedacted, this));
                writer.WriteElementString("Telephone", RedactString(Telephone, redactionInterface, RedactionMode.InsurerRedacted, this));
            }
            // This runs after the branch in both cases and receives the interface (which may be
            // null) and this item, so address output always follows Telephone.
            Address.WriteXml(writer, redactionInterface, this);
            writer.WriteEndElement();
            Exported = true;
        }

        public override void WriteJson(JsonWriter writer)
        {
            writer.WriteStartObject();
            writer.WritePropertyNameValue("Type", "Relationship");
            base.WriteJson(writer);
            // The property is named "RelationshipType" to avoid clashing with the "Type"
            // discriminator written first.
            Type.WriteJson("RelationshipType", writer);
            Telephone.WriteJson("Telephone", writer);
            Address.WriteJson(writer);
            writer.WriteEndObject();
            Exported = true;
        }

        public override void WriteText(StringBuilder stringBuilder)
        {
            base.WriteText(stringBuilder);
            stringBuilder.AppendLine("Type: " + Type?.ToString());
            stringBuilder.AppendLine("Telephone: " + Telephone?.ToString());
            Address.WriteText(stringBuilder);
        }

        public override string GetFieldValue(string name)
        {
            // A non-empty base value takes precedence. Otherwise "type" or "telephone", in any
            // case, selects the field, and any other name returns string.Empty. Unlike the JSON
            // output, the type answers to "type" here.
            string ret = base.GetFieldValue(name);
            if (string.IsNullOrEmpty(ret))
            {
                switch (name.ToLower())
                {
                    case "type":
                        return Type.Value;
                    case "telephone":
                        return Telephone.Value;
                }
            }
            else
            {
                return ret;
            }
            return string.Empty;
        }

        public override RedactableStringValue GetStringField(string name)
        {
            // Uses the same lookup order as GetFieldValue but returns the value objects, and null
            // for unknown names.
            RedactableStringValue ret = base.GetStringField(name);
            if (ret == null)
            {
                switch (name.ToLower())
                {
                    case "type":
                        return Type;
                    case "telephone":
                        return Telephone;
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
            Type.ClearRedactions();
            Telephone.ClearRedactions();
        }

        public override bool HasRedactions()
        {
            return Type.HasRedactions
                || Telephone.HasRedactions
                || base.HasRedactions();
        }
        public override void ConnectDictionaries(List<IRedactionDictionary> dicts)
        {
            base.ConnectDictionaries(dicts);
            Type.ConnectDictionaries(dicts);
            Telephone.ConnectDictionaries(dicts);
        }
    }
}
