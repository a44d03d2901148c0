 /*
  * Problem entry: an Item with current and major flags, start and end dates, and a list of the
  * items it groups. XML and JSON output refer to the grouped items only by Id, and both writers
  * set Exported so Patient's journal loops skip the problem afterwards. Field and date lookups ask
  * the base Item first and fall back to the problem's own fields.
  */
 using System.Text;
using System.Xml;
using ExtractCore.Utility;
using Newtonsoft.Json;

namespace ExtractCore.Patient
{
    /// <summary>
    /// Represents a problem entry which groups a number of related items
    /// </summary>
    

    public class Problem : Item
    {
        /// <summary>
        /// Both flags are true on a newly created Problem.
        /// </summary>
        protected bool _isCurrent = true;

        public bool IsCurrent
        {
            get { return _isCurrent; }
            set { _isCurrent = value; }
        }

        protected bool _isMajor = true;

        public bool IsMajor
        {
            get { return _isMajor; }
            set { _isMajor = value; }
        }

        /// <summary>
        /// Grouped items, written out as Id references rather than as nested content.
        /// </summary>
        protected ItemList<Item> _items = new ItemList<Item>();

        public ItemList<Item> Items => this._items;

        protected RedactableDateTimeValue _startDate = new RedactableDateTimeValue();

        public RedactableDateTimeValue StartDate
        {
            get { return _startDate; }
            set { _startDate = value; }
        }

        protected RedactableDateTimeValue _endDate = new RedactableDateTimeValue();

        public RedactableDateTimeValue EndDate
        {
            get { return _endDate; }
            set { _endDate = value; }
        }

        public override string TypeString()
        {
            return "Problem";
        }

        public override string ToShortString()
        {
            var sb = new StringBuilder();
            // Starts with the date in ClientDateFormat, then appends user, term and free text,
            // each prefixed by " - " only when its value is non-empty. For example, an empty user
            // and a term T give "date - T".
            sb.Append(Date.ToString(ClientDateFormat));
            if (!string.IsNullOrEmpty(User.Value))
            {
                sb.Append(" - ");
                sb.Append(User);
            }
            if (!string.IsNullOrEmpty(Term.Value))
            {
                sb.Append(" - ");
                sb.Append(Term);
            }
            if (!string.IsNullOrEmpty(FreeText.Value))
            {
                sb.Append(" - ");
                sb.Append(FreeText);
            }
            return sb.ToString();
        }

        public override void WriteXml(XmlWriter xmlWriter, IRedactionInterface redactionInterface)
        {
            xmlWriter.WriteStartElement("Problem");
            base.WriteXml(xmlWriter, redactionInterface);
            // Unredacted output lets each date write itself; redacted output passes both dates
            // through RedactDateTime in InsurerRedacted mode.
            if (redactionInterface == null)
            {
                StartDate.WriteXml("StartDate", xmlWriter);
                EndDate.WriteXml("EndDate", xmlWriter);
                xmlWriter.WriteElementString("IsCurrent", IsCurrent.ToString());
                xmlWriter.WriteElementString("IsMajor", IsMajor.ToString());
            }
            else
            {
                xmlWriter.WriteElementString("StartDate", RedactDateTime(StartDate, redactionInterface, RedactionMode.InsurerRedacted, this));
                xmlWriter.WriteElementString("EndDate", RedactDateTime(EndDate, redactionInterface, RedactionMode.InsurerRedacted, this));
                // When the whole item is redacted, the flags are left out but the date elements
                // are still written.
                if (!redactionInterface.EntireItemRedacted(this))
                {
                    xmlWriter.WriteElementString("IsCurrent", IsCurrent.ToString());
                    xmlWriter.WriteElementString("IsMajor", IsMajor.ToString());
                }
            }
            // Each grouped item becomes an Item element holding its Id; when redacting, items
            // whose code the redactor removes are left out.
            foreach (var item in Items.Dictionary().Values)
            {
                if (redactionInterface==null || !redactionInterface.IsCodeRemoved(item))
                    xmlWriter.WriteElementString("Item", item.Id);
            }
            
            xmlWriter.WriteEndElement();
            // Setting Exported makes Patient's journal loops skip this problem once it has been
            // written.
            Exported = true;
        }

        public override void WriteJson(JsonWriter writer)
        {
            writer.WriteStartObject();
            writer.WritePropertyNameValue("Type", "Problem");
            base.WriteJson(writer);
            writer.WritePropertyNameValue("StartDate", StartDate.ToString("s"));
            writer.WritePropertyNameValue("EndDate", EndDate.ToString("s"));
            writer.WritePropertyNameValue("IsCurrent", IsCurrent.ToString());
            writer.WritePropertyNameValue("IsMajor", IsMajor.ToString());
            writer.WritePropertyName("Items");
            writer.WriteStartArray();
            // JSON output has no redaction, so every grouped item's Id is written.
            foreach (var item in Items.Values)
            {
                writer.WriteValue(item.Id);
            }
            writer.WriteEndArray();
            writer.WriteEndObject();
            Exported = true;
        }

        public override void WriteText(StringBuilder aText)
        {
            base.WriteText(aText);
            aText.AppendLine("StartDate: " + StartDate.ToString("s"));
            aText.AppendLine("EndDate: " + EndDate.ToString("s"));
            aText.AppendLine("IsCurrent: " + IsCurrent.ToString());
            aText.AppendLine("IsMajor: " + IsMajor.ToString());
        }

        /// <summary>
        /// The base lookup wins. Only when it returns null or empty is the name matched,
        /// case-insensitively, against the four problem fields, and unknown names give an empty
        /// string. For example, "StartDate" lowercases to "startdate" and returns
        /// StartDate.ToString().
        /// </summary>
        public override string GetFieldValue(string name)
        {
            string ret= base.GetFieldValue(name);
            if (string.IsNullOrEmpty(ret))
            {
                switch (name.ToLower())
                {
                    case "startdate":
                        return StartDate.ToString();
                    case "enddate":
                        return EndDate.ToString();
                    case "iscurrent":
                        return IsCurrent.ToString();
                    case "ismajor":
                        return IsMajor.ToString();
                    default:
                        return string.Empty;
                }
            }
            return ret;
        }

        /// <summary>
        /// Same fallback for dates: the base result comes first, then startdate or enddate matched
        /// case-insensitively, otherwise null.
        /// </summary>
        public override RedactableDateTimeValue GetDateField(string name)
        {
            
            RedactableDateTimeValue ret = base.GetDateField(name);
            if (ret == null)
            {
                switch (name.ToLower())
                {
                    case "startdate":
                        return StartDate;
                    case "enddate":
                        return EndDate;
                    default:
                        break;
                }
            }
            return ret;
        }
        /// <summary>
        /// Clears the base redactions first, then marks both dates Included again.
        /// </summary>
        public override void ClearRedactions()
        {
            base.ClearRedactions();
            StartDate.Included = true;
            EndDate.Included = true;
        }

        /// <summary>
        /// Checks the two dates before asking the base and stops at the first true.
        /// </summary>
        public override bool HasRedactions()
        {
            return StartDate.HasRedactions || EndDate.HasRedactions || base.HasRedactions();
        }
    }
}
