/*
 * Models one medication record of a patient extract as redactable values for dose, quantity,
 * ending details, repeat-issue counts and dates, layered on the base item's common fields. It
 * renders itself as a one-line summary, XML, JSON, compliance XML and plain text, and the XML path
 * picks one of three redaction routes based on the redaction interface passed in. Issues held in
 * Issues are exported only as their ids, never as nested records. Name-based field lookups ask the
 * base class first and fall back to this class's own fields. Redaction clearing, checking and
 * dictionary wiring fan out from the base item to each redactable field.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using System.Text;
using ExtractCore.Utility;
using Newtonsoft.Json;

namespace ExtractCore.Patient
{
    /// <summary>
    /// A record with a non-empty RepeatId is treated as a single issue, and one without is treated
    /// as the master, as TypeString and the IsIssueOnly output show.
    /// </summary>
    public class Medication : Item
    {

        /// <summary>
        /// Each redactable field starts as a fresh empty value, so the serializers and lookups
        /// below can call members on it without null checks unless a caller assigns null through
        /// the setter.
        /// </summary>
        protected RedactableStringValue _dose = new RedactableStringValue();
        public RedactableStringValue Dose
        { get { return _dose; } set { _dose = value; } }

        protected RedactableStringValue _quantity= new RedactableStringValue();
        public RedactableStringValue Quantity
        { get { return _quantity; } set { _quantity = value; } }

        protected RedactableStringValue _endReason = new RedactableStringValue();
        public RedactableStringValue EndReason
        { get { return _endReason; } set { _endReason = value; } }

        protected RedactableStringValue _endFreeText = new RedactableStringValue();
        public RedactableStringValue EndFreeText
        { get { return _endFreeText; } set { _endFreeText = value; } }
        
        protected RedactableStringValue _endedBy = new RedactableStringValue();
        public RedactableStringValue EndedBy
        { get { return _endedBy; } set { _endedBy = value; } }

        protected RedactableStringValue _daysBetweenIssues = new RedactableStringValue();
        public RedactableStringValue DaysBetweenIssues
        { get { return _daysBetweenIssues; } set { _daysBetweenIssues = value; } }

        /// <summary>
        /// New records count as current until a caller sets otherwise, and this flag is written
        /// unredacted in the partial-redaction XML branch.
        /// </summary>
        protected bool _isCurrent = true;
        public bool IsCurrent
        { get { return _isCurrent; } set { _isCurrent = value; }}

        /// <summary>
        /// Backs IsRepeat, which is declared further down. It defaults to false.
        /// </summary>
        protected bool _isRepeat = false;
        
        /// <summary>
        /// The collection can only be read, not replaced, so callers add issues through ItemList.
        /// Every export walks its Dictionary().Values and writes each issue's Id.
        /// </summary>
        protected ItemList<Medication> _issues = new ItemList<Medication>();
        public ItemList<Medication> Issues
        { get { return _issues; } }

        /// <summary>
        /// Starts as an empty string and must stay non-null, because TypeString and every
        /// IsIssueOnly output read its Length. Any non-empty value marks this record as an issue.
        /// </summary>
        protected string _repeatId="";
        public string RepeatId
        { get { return _repeatId; }
            set { _repeatId = value; } 
        }

        /// <summary>
        /// Date-valued fields are written in WriteText with the "s" sortable format and are reset
        /// in ClearRedactions only through their Included flag.
        /// </summary>
        protected RedactableDateTimeValue _endDate = new RedactableDateTimeValue();
        public RedactableDateTimeValue EndDate
        { get { return _endDate; }
        set { _endDate = value; } }

        /// <summary>
        /// The counts are integer values that go through RedactInt in the partial-redaction XML
        /// branch.
        /// </summary>
        protected RedactableIntValue _numberOfIssues = new RedactableIntValue();
        public RedactableIntValue NumberOfIssues
        { get { return _numberOfIssues; } set { _numberOfIssues = value; } }

        protected RedactableIntValue _remainingIssues = new RedactableIntValue();
        public RedactableIntValue RemainingIssues
        { get { return _remainingIssues; } set { _remainingIssues = value; } }


        protected RedactableDateTimeValue _lastIssueDate = new RedactableDateTimeValue();
        public RedactableDateTimeValue LastIssueDate
        { get { return _lastIssueDate; } set { _lastIssueDate = value; } }


        protected RedactableDateTimeValue _reviewDate = new RedactableDateTimeValue();
        public RedactableDateTimeValue ReviewDate
        { get { return _reviewDate; } set { _reviewDate = value; } }

        public bool IsRepeat
        {
            get { return _isRepeat; }
            set { _isRepeat = value; }
        }
        /// <summary>
        /// Returns "Med Issue" when RepeatId has at least one character, and "Med Master"
        /// otherwise.
        /// </summary>
        public override string TypeString ()
        {
            if (RepeatId.Length > 0 ) { return "Med Issue"; }
            return "Med Master";
        }
        /// <summary>
        /// Builds the date in the client format and then appends each non-empty part in a fixed
        /// order: user, term, free text, quantity, dose. Each part is preceded by " - ". For
        /// example, with only User and Dose set, the result is the date, " - ", the user text, " -
        /// " and the dose text. Emptiness is tested on Value, but the appended text comes from the
        /// value object's own ToString.
        /// </summary>
        public override string ToShortString ()
        {
            StringBuilder aSB = new StringBuilder();
            aSB.Append(Date.ToString(ClientDateFormat));
            if (! string.IsNullOrEmpty(User.Value)) { aSB.Append(" - "); aSB.Append(User); }
            if (! string.IsNullOrEmpty(Term.Value)) { aSB.Append(" - "); aSB.Append(Term); }
            if (! string.IsNullOrEmpty(FreeText.Value)) {aSB.Append(" - ");  aSB.Append(FreeText); }
            if (! string.IsNullOrEmpty(Quantity.Value)) {aSB.Append(" - "); aSB.Append(Quantity); }
            if (! string.IsNullOrEmpty(Dose.Value)) {aSB.Append(" - ");aSB.Append(Dose);}
            return aSB.ToString();
        }

        /// <summary>
        /// Opens a Medication element, lets the base class write the shared fields inside it, then
        /// writes this record's fields by one of three routes before listing the issue ids and
        /// closing the element.
        /// </summary>
        public override void WriteXml(XmlWriter xmlWriter, IRedactionInterface redactionInterface)
        {
            xmlWriter.WriteStartElement("Medication");
            base.WriteXml(xmlWriter, redactionInterface);
            // With no redaction interface, each value writes its own element through its WriteXml,
            // so the output is not filtered here.
            if (redactionInterface == null)
            {
                Dose.WriteXml("Dose", xmlWriter);
                Quantity.WriteXml("Quantity", xmlWriter);
                xmlWriter.WriteElementString("IsRepeat", IsRepeat.ToString());
                xmlWriter.WriteElementString("IsCurrent", IsCurrent.ToString());
                EndDate.WriteXml("EndDate", xmlWriter);
                EndReason.WriteXml("EndReason", xmlWriter);
                EndFreeText.WriteXml("EndFreeText", xmlWriter);
                EndedBy.WriteXml("EndedBy", xmlWriter);
                // IsIssueOnly is derived from RepeatId and is written as plain "true" or "false"
                // in all three branches, with no redaction.
                xmlWriter.WriteElementString("IsIssueOnly", RepeatId.Length > 0 ? "true" : "false");
                NumberOfIssues.WriteXml("NumberOfIssues", xmlWriter);
                RemainingIssues.WriteXml("RemainingIssues", xmlWriter);
                DaysBetweenIssues.WriteXml("DaysBetweenIssues", xmlWriter);
                LastIssueDate.WriteXml("LastIssueDate", xmlWriter);
                ReviewDate.WriteXml("ReviewDate", xmlWriter);
            }
            else if (redactionInterface.EntireItemRedacted(this))
            {
                xmlWriter.WriteElementString("Dose", redactionInterface.ForceInsurerRedaction(Dose,this));
                xmlWriter.WriteElementString("Quantity", redactionInterface.ForceInsurerRedaction(Quantity,this));
                xmlWriter.WriteElementString("IsRepeat", redactionInterface.ForceInsurerRedaction(IsRepeat, this));
                xmlWriter.WriteElementString("IsCurrent", redactionInterface.ForceInsurerRedaction(IsCurrent, this));
                xmlWriter.WriteElementString("EndDate", redactionInterface.ForceInsurerRedaction(EndDate, this));
                xmlWriter.WriteElementString("EndReason", redactionInterface.ForceInsurerRedaction(EndReason,this));
                xmlWriter.WriteElementString("EndFreeText", redactionInterface.ForceInsurerRedaction(EndFreeText,this));
                xmlWriter.WriteElementString("EndedBy", redactionInterface.ForceInsurerRedaction(EndedBy,this));
                xmlWriter.WriteElementString("IsIssueOnly", RepeatId.Length > 0 ? "true" : "false");
                xmlWriter.WriteElementString("NumberOfIssues", redactionInterface.ForceInsurerRedaction(NumberOfIssues,this));
                xmlWriter.WriteElementString("RemainingIssues", redactionInterface.ForceInsurerRedaction(RemainingIssues,this));
                xmlWriter.WriteElementString("DaysBetweenIssues", redactionInterface.ForceInsurerRedaction(DaysBetweenIssues,this));
                xmlWriter.WriteElementString("LastIssueDate", redactionInterface.ForceInsurerRedaction(LastIssueDate,this));
                xmlWriter.WriteElementString("ReviewDate", redactionInterface.ForceInsurerRedaction(ReviewDate,this));
            }
            else
            {
                xmlWriter.WriteElementString("Dose", RedactString(Dose,redactionInterface,RedactionMode.InsurerRedacted,this));
                xmlWriter.WriteElementString("Quantity", RedactString(Quantity, redactionInterface, RedactionMode.InsurerRedacted, this));
                xmlWriter.WriteElementString("IsRepeat",  IsRepeat.ToString());
                xmlWriter.WriteElementString("IsCurrent",  IsCurrent.ToString());
                xmlWriter.WriteElementString("EndDate", RedactDateTime(EndDate,redactionInterface,RedactionMode.InsurerRedacted,this));
                xmlWriter.WriteElementString("EndReason", RedactString(EndReason,redactionInterface,RedactionMode.InsurerRedacted,this));
                xmlWriter.WriteElementString("EndFreeText", RedactString(EndFreeText,redactionInterface,RedactionMode.InsurerRedacted,this));
                xmlWriter.WriteElementString("EndedBy", RedactString(EndedBy,redactionInterface,RedactionMode.InsurerRedacted,this));
                xmlWriter.WriteElementString("IsIssueOnly", RepeatId.Length > 0 ? "true" : "false");
                xmlWriter.WriteElementString("NumberOfIssues", RedactInt(NumberOfIssues,redactionInterface,RedactionMode.InsurerRedacted,this));
                xmlWriter.WriteElementString("RemainingIssues", RedactInt(RemainingIssues, redactionInterface, RedactionMode.InsurerRedacted, this));
                // DaysBetweenIssues is a string value, so it goes through RedactString even though
                // it holds a count.
                xmlWriter.WriteElementString("DaysBetweenIssues",RedactString(DaysBetweenIssues,redactionInterface,RedactionMode.InsurerRedacted,this));
                xmlWriter.WriteElementString("LastIssueDate", RedactDateTime(LastIssueDate, redactionInterface, RedactionMode.InsurerRedacted, this));
                xmlWriter.WriteElementString("ReviewDate", RedactDateTime(ReviewDate, redactionInterface, RedactionMode.InsurerRedacted, this));
            }
            // When a redaction interface is given, any issue whose code it reports as removed is
            // left out of the IssueId list. Without an interface, every issue id is written.
            foreach (Medication aIssue in Issues.Dictionary().Values)
            {
                if (redactionInterface == null || !redactionInterface.IsCodeRemoved(aIssue))
                {
                    xmlWriter.WriteElementString("IssueId", aIssue.Id);
                }
            }
            xmlWriter.WriteEndElement();
            // The item is flagged as exported only after its element has been closed, so an
            // exception during the write leaves the flag unchanged.
            Exported = true;
        }
        /// <summary>
        /// Writes one JSON object whose Type is "Medication", followed by the base fields and then
        /// this record's fields in the same order as the XML. No redaction step appears in this
        /// method.
        /// </summary>
        public override void WriteJson (JsonWriter writer)
        {
            writer.WriteStartObject();
            writer.WritePropertyNameValue("Type","Medication");
            base.WriteJson(writer);
            Dose.WriteJson("Dose", writer);
            Quantity.WriteJson("Quantity", writer);
            writer.WritePropertyNameValue("IsRepeat",  IsRepeat.ToString());
            writer.WritePropertyNameValue("IsCurrent",  IsCurrent.ToString());
            EndDate.WriteJson("EndDate", writer);
            EndReason.WriteJson("EndReason",  writer);
            EndFreeText.WriteJson("EndFreeText",  writer);
            EndedBy.WriteJson("EndedBy",  writer);
            writer.WritePropertyNameValue("IsIssueOnly", RepeatId.Length > 0 ? "true" : "false");
            NumberOfIssues.WriteJson("NumberOfIssues",  writer);
            RemainingIssues.WriteJson("RemainingIssues", writer);
            DaysBetweenIssues.WriteJson("DaysBetweenIssues",  writer);
            LastIssueDate.WriteJson("LastIssueDate",  writer);
            ReviewDate.WriteJson("ReviewDate",  writer);
            // The Issues array lists every issue id with no removal filter, unlike the XML
            // outputs.
            writer.WritePropertyName("Issues");
            writer.WriteStartArray();
            foreach (Medication aIssue in Issues.Dictionary().Values)
            {
                writer.WriteValue(aIssue.Id);
            }
            writer.WriteEndArray();
            writer.WriteEndObject();
            Exported = true;
        }
        /// <summary>
        /// Writes the base item's XML and compliance data inside a Medication element. This
        /// record's own dose, quantity, date and count fields are not written here, only the issue
        /// ids.
        /// </summary>
        public override void WriteXmlCompliance(XmlWriter xmlWriter, IRedactionInterface redactionInterface)
        {
            xmlWriter.WriteStartElement("Medication");
            base.WriteXml(xmlWriter, redactionInterface);
            base.WriteXmlCompliance(xmlWriter, redactionInterface);
            bool aRedactedFull = redactionInterface.EntireItemRedacted(this);
            // Issue ids are filtered the same way as in WriteXml: any issue whose code the
            // interface reports as removed is skipped.
            foreach (Medication aIssue in Issues.Dictionary().Values)
            {
                if (redactionInterface == null || !redactionInterface.IsCodeRemoved(aIssue))
                {
                    xmlWriter.WriteElementString("IssueId", aIssue.Id);
                }
            }
            xmlWriter.WriteEndElement();
            Exported = true;
        }

        /// <summary>
        /// Appends the base text and then one "Name: value" line per field. Dates use the "s"
        /// sortable format, and RepeatId is printed raw rather than as IsIssueOnly.
        /// </summary>
        public override void WriteText(StringBuilder aText)
        {
            base.WriteText(aText);
            aText.AppendLine ("Dose: " + Dose?.ToString());
            aText.AppendLine("Quantity: " + Quantity?.ToString());
            aText.AppendLine ("IsRepeat: " + IsRepeat);
            aText.AppendLine("IsCurrent: " + IsCurrent);
            aText.AppendLine ("EndDate: " + EndDate.ToString("s"));
            aText.AppendLine("EndReason: " + EndReason?.ToString());
            aText.AppendLine("EndFreeText: " + EndFreeText?.ToString());
            aText.AppendLine("EndedBy: " + EndedBy?.ToString());
            aText.AppendLine("RepeatId: " + RepeatId);
            aText.AppendLine ("NumberOfIssues: " + NumberOfIssues?.ToString());
            aText.AppendLine("RemainingIssues: " + RemainingIssues?.ToString());
            aText.AppendLine ("DaysBetweenIssues: " + DaysBetweenIssues?.ToString());
            aText.AppendLine("LastIssueDate: " + LastIssueDate.ToString("s"));
            aText.AppendLine("ReviewDate: " + ReviewDate.ToString("s"));
        }
        /// <summary>
        /// Asks the base class first and returns its answer unless that answer is null or empty.
        /// Only then does it match the lowercased name against this record's fields. For example,
        /// "EndDate" becomes "enddate" and returns EndDate.ToString(). An unmatched name gives
        /// string.Empty.
        /// </summary>
        public override string GetFieldValue(string name)
        {
            string result = base.GetFieldValue(name);
            if (string.IsNullOrEmpty(result))
            {
                switch (name.ToLower())
                {
                    case "dose":
                        // Dose and Quantity return their Value, while the other cases return the
                        // value object's ToString, so the text form can differ between these two
                        // groups.
                        return Dose.Value;
                    case "quantity":
                        return Quantity.Value;
                    case "isrepeat":
                        return IsRepeat.ToString();
                    case "iscurrent":
                        return IsCurrent.ToString();
                    case "enddate":
                        return EndDate.ToString();
                    case "endreason":
                        return EndReason.ToString();
                    case "endfreetext":
                        return EndFreeText.ToString();
                    case "endedby":
                        return EndedBy.ToString();
                    case "repeatid":
                        return RepeatId.ToString();
                    case "numberofissues":
                        return NumberOfIssues.ToString();
                    case "remainingissues":
                        return RemainingIssues.ToString();
                    case "daysbetweenissues":
                        return DaysBetweenIssues.ToString();
                    case "lastissuedate":
                        return LastIssueDate.ToString();
                    case "reviewdate":
                        return ReviewDate.ToString();
                }
                return string.Empty;
            }
            return result;
        }
        
        /// <summary>
        /// Falls back to this record's fields only when the base class returns null, and this
        /// override adds just dose and quantity. Any other name yields null.
        /// </summary>
        public override RedactableStringValue GetStringField(string name)
        {
            RedactableStringValue result = base.GetStringField(name);
            if (result == null)
            {
                switch (name.ToLower())
                {
                    case "dose":
                        return Dose;
                    case "quantity":
                        return Quantity;
                }
                return null;
            }
            return result;
        }

        /// <summary>
        /// Adds end, last-issue and review dates as named date fields when the base class does not
        /// recognise the name. Names are matched case-insensitively through ToLower.
        /// </summary>
        public override RedactableDateTimeValue GetDateField(string name)
        {
            RedactableDateTimeValue result = base.GetDateField(name);
            if (result == null)
            {
                switch (name.ToLower())
                {
                    case "enddate":
                        return EndDate;
                    case "lastissuedate":
                        return LastIssueDate;
                    case "reviewdate":
                        return ReviewDate;
                }
                return null;
            }
            return result;
        }
        
        /// <summary>
        /// String values clear their own redactions. The date values, the integer counts and
        /// DaysBetweenIssues are reset only by setting Included back to true.
        /// </summary>
        public override void ClearRedactions()
        {
            base.ClearRedactions();
            Dose.ClearRedactions();
            Quantity.ClearRedactions();
            EndReason.ClearRedactions();
            EndFreeText.ClearRedactions();
            EndedBy.ClearRedactions();
            EndDate.Included = true;
            NumberOfIssues.Included = true;
            RemainingIssues.Included = true;
            DaysBetweenIssues.Included = true;
            LastIssueDate.Included = true;
            ReviewDate.Included = true;
        }

        /// <summary>
        /// Reports true if any one of the eleven redactable fields or the base item has a
        /// redaction. The || operator stops at the first true result.
        /// </summary>
        public override bool HasRedactions()
        {
            return Dose.HasRedactions || Quantity.HasRedactions || EndReason.HasRedactions || EndFreeText.HasRedactions
                || EndedBy.HasRedactions || EndDate.HasRedactions || NumberOfIssues.HasRedactions || RemainingIssues.HasRedactions
                || DaysBetweenIssues.HasRedactions || LastIssueDate.HasRedactions || ReviewDate.HasRedactions || base.HasRedactions();
        }
        /// <summary>
        /// Passes the dictionary list to the base item and to the Dose, Quantity, EndReason,
        /// EndFreeText and EndedBy string values. No other field is given the dictionaries here.
        /// </summary>
        public override void ConnectDictionaries(List<IRedactionDictionary> dicts)
        {
            base.ConnectDictionaries(dicts);
            Dose.ConnectDictionaries(dicts);
            Quantity.ConnectDictionaries(dicts);
            EndReason.ConnectDictionaries(dicts);
            EndFreeText.ConnectDictionaries(dicts);
            EndedBy.ConnectDictionaries(dicts);
        }
    }
}
