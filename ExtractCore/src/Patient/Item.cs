using System;
using System.Xml;
using System.Collections.Generic;
using ExtractCore.Utility;
using System.Text;
using Newtonsoft.Json;

namespace ExtractCore.Patient
{
    /// <summary>
    /// Base class for a clinical item.
    /// </summary>
    public class Item : IExportable
    {
        /// <summary>
        /// The default date format to use in any human readable output.
        /// </summary>
        public const string ClientDateFormat = "dd-MMM-yyyy HH:mm";

        protected string _id;
        protected DateFormat _dateFormat;
        protected string _scheme;
        /// <summary>
        /// The engine is static and shared by every item, so setting it affects all items and all
        /// lists.
        /// </summary>
        protected static IRedactionInterface _redactionEngine;
        protected bool _exported = false;
        protected bool _triggered = false;

        #region Properties


        /// <summary>
        /// As specified by the source data extraction.
        /// </summary>
        public string Id
        {
			get { return _id; }
			set { _id = value; }
		}
        protected RedactableStringValue _user = new RedactableStringValue();
        protected RedactableDateTimeValue _date = new RedactableDateTimeValue();
        protected RedactableDateTimeValue _dateEntered = new RedactableDateTimeValue();
        protected RedactableStringValue _code = new RedactableStringValue();
        protected RedactableStringValue _term = new RedactableStringValue();
        protected RedactableStringValue _freeText = new RedactableStringValue();
        protected RedactableStringValue _mapCode = new RedactableStringValue();
        protected RedactableStringValue _mapScheme = new RedactableStringValue();
        protected RedactableStringValue _termIdCode = new RedactableStringValue();
        protected RedactableStringValue _termIdScheme = new RedactableStringValue();
        protected RedactableStringValue _termIdTerm = new RedactableStringValue();
        protected RedactableStringValue _termIdMapCode = new RedactableStringValue();
        protected RedactableStringValue _termIdMapScheme = new RedactableStringValue();
        protected RedactableStringValue _header = new RedactableStringValue();
        protected List<string> _problemLinkIds = new List<string>();
        protected bool _unlinked = true;


        /// <summary>
        /// As specified by the source data extraction.
        /// </summary>
        public RedactableStringValue User
        {
            get { return _user; }
            set { _user = value; }
        }

        /// <summary>
        /// As specified by the source data extraction.
        /// </summary>
        public RedactableDateTimeValue Date
        {
            get { return _date; }
            set { _date = value; }
        }

        /// <summary>
        /// As specified by the source data extraction.
        /// </summary>
        public RedactableDateTimeValue DateEntered
        {
            get { return _dateEntered; }
            set { _dateEntered = value; }
        }

        /// <summary>
        /// As specified by the source data extraction.
        /// </summary>
        public DateFormat DateFormat
        {
            get { return _dateFormat; }
            set { _dateFormat = value; }
        }

        /// <summary>
        /// The clinical code as extracted from the source patient data.
        /// </summary>
        public RedactableStringValue Code
        {
            get { return _code; }
            set { _code = value; }
        }

        /// <summary>
        /// The schem by which the Code is classified.
        /// </summary>
        public string Scheme
        {
            get { return _scheme; }
            set { _scheme = value; }
        }

        /// <summary>
        /// The clinical term as extracted from the source patient data.
        /// </summary>
        public RedactableStringValue Term
        {
            get { return _term; }
            set { _term = value; }
        }

        public RedactableStringValue FreeText
        {
            get { return _freeText; }
            set { _freeText = value; }
        }

        public RedactableStringValue MapCode
        {
            get { return _mapCode; }
            set { _mapCode = value; }
        }

        public RedactableStringValue MapScheme
        {
            get { return _mapScheme; }
            set { _mapScheme = value; }
        }

        public RedactableStringValue TermIdCode
        {
            get { return _termIdCode; }
            set { _termIdCode = value; }
        }

        public RedactableStringValue TermIdScheme
        {
            get { return _termIdScheme; }
            set { _termIdScheme = value; }
        }

        public RedactableStringValue TermIdTerm
        {
            get { return _termIdTerm; }
            set { _termIdTerm = value; }
        }

        public RedactableStringValue TermIdMapCode
        {
            get { return _termIdMapCode; }
            set { _termIdMapCode = value; }
        }

        public RedactableStringValue TermIdMapScheme
        {
            get { return _termIdMapScheme; }
            set { _termIdMapScheme = value; }
        }
	
        public RedactableStringValue Header
        {
            get { return _header; }
            set { _header = value; }
        }

        /// <summary>
        /// Additional ids that this item is linked to.
        /// Used to link, eg: immunisations to problems.
        /// </summary>
        public List<String> ProblemLinkIds
        {
            get { return _problemLinkIds; }
        }

        /// <summary>
        /// Return the date to use for sorting these objects.
        /// </summary>
        public virtual DateTime SortDate
        {
            get { return _date.Value; }
        }
        

        /// <summary>
        /// Whether this Item is linked to any problems or complaints.
        /// </summary>
        public bool Unlinked
        {
            get { return _unlinked; }
            set { _unlinked = value; }
        }
	
        #endregion

        /// <summary>
        /// Used to help with redacting on fields that may be stored in a shared dictionary.
        /// </summary>
        public static IRedactionInterface RedactionEngine
        {
            get { return _redactionEngine; }
            set { _redactionEngine = value; }
        }

        /// <summary>
        /// Is this item excluded or not.
        /// </summary>
        public bool Included { get; set; } = true;

        /// <summary>
        /// Dictionary name.
        /// </summary>
        public String DictName { get; set; } = String.Empty;

        /// <summary>
        /// Who made this entry.
        /// </summary>
        public String Who { get; set; } = String.Empty;

        /// <summary>
        /// When this entry was made.
        /// </summary>
        public DateTime When { get; set; } = DateTime.MinValue;

        /// <summary>
        /// True if this item has been removed from the data set.
        /// </summary>
        public bool Removed { get; set; }

        /// <summary>
        /// When true, this items and subitems has been exported.
        /// </summary>
        public bool Exported
        {
            get { return _exported; }
            set { _exported = value; }
        }

        /// <summary>
        /// True of triggered through a trigger rule.
        /// </summary>
        public bool Triggered
        {
            get { return _triggered; }
            set { _triggered = value; }
        }

        /// <summary>
        /// This method can be overridden by subclasses to customize the string
        /// that will be written in the output for this item.  By default this
        /// returns a generic name.
        /// </summary>
        public virtual string TypeString()
        {
            return "Base Item";
        }

        /// <summary>
        /// Returns true if this item or any of it's sub items has any redactions.
        /// </summary>
        public virtual bool HasRedactions()
        {
            // An excluded item counts as redacted even when none of its fields carry redactions.
            // Only the fields listed here are checked, so redactions on other fields, such as
            // Header or TermIdCode, are not reported.
            return (!Included
                || this.Term.HasRedactions
                || this.FreeText.HasRedactions
                || this.Date.HasRedactions
                    || this.DateEntered.HasRedactions
                    || this.User.HasRedactions
                || this.Code.HasRedactions
                    || this.MapCode.HasRedactions
                    || this.TermIdTerm.HasRedactions);
        }


        /// <summary>
        /// return true if this item is entirely excluded as a result of redaction.
        /// </summary>
        public virtual bool FullyRedacted()
        {
            // Removed takes precedence, so a removed item is fully redacted even when Included is
            // still true.
            if (Removed)
                return true;
            return (!Included);
        }

        /// <summary>
        /// Inflate this item using the information from the Xml node.
        /// This should be overriden by subclasses and then this method
        /// called by those subclasses to inflate their basic details.
        /// </summary>
        public virtual void Inflate(Patient patient, XmlNode node)
        {
        }

        /// <summary>
        /// Inflate the basic details that should be common to every item.
        /// </summary>
        protected void InflateBasicDetails(XmlNode node)
        {
            // Every field is overwritten from the node. Included and Removed keep their current
            // values when their elements are absent, so Included stays true by default.
            this._id = Utility.Xml.GetValue(node, "Id");
            if (Utility.Xml.HasNode(node, "Included"))
                Included = Utility.Xml.GetBool(node, "Included");
            if (Utility.Xml.HasNode(node, "Removed"))
                Removed = Utility.Xml.GetBool(node, "Removed");
            Who = Utility.Xml.GetValue(node, "Who");
            When = Utility.Xml.GetDate(node, "When", false);
            DictName = Utility.Xml.GetValue(node, "DictName");

            _user = Utility.Xml.GetRedactableValue(node, "User");
            _date = Utility.Xml.GetRedactableDate(node, "Date", false);
            if (Utility.Xml.HasNode(node, "DateEntered"))
                _dateEntered = Utility.Xml.GetRedactableDate(node, "DateEntered", false);
            else
                _dateEntered = Utility.Xml.GetRedactableDate(node, "Date", false);
            string format = Utility.Xml.GetValue(node, "DateFormat");
            // The format is parsed from the DateFormat element through the current value's
            // FromString. An absent element yields whatever FromString returns for that input.
            this._dateFormat = this.DateFormat.FromString(format);
            _code = Utility.Xml.GetRedactableValue(node, "Code");
            _scheme = Utility.Xml.GetValue(node, "Scheme");

            _mapCode = Utility.Xml.GetRedactableValue(node, "MapCode");
            _mapScheme = Utility.Xml.GetRedactableValue(node, "MapScheme");

            _term = Utility.Xml.GetRedactableValue(node, "Term");
            _freeText = Utility.Xml.GetRedactableValue(node, "FreeText");
            _header = Utility.Xml.GetRedactableValue(node, "Header");
            _termIdCode = Utility.Xml.GetRedactableValue(node, "TermIdCode");
            _termIdTerm = Utility.Xml.GetRedactableValue(node, "TermIdTerm");
            _termIdScheme = Utility.Xml.GetRedactableValue(node, "TermIdScheme");
            _termIdMapCode = Utility.Xml.GetRedactableValue(node, "TermIdMapCode");
            _termIdMapScheme = Utility.Xml.GetRedactableValue(node, "TermIdMapScheme");
        }


        /// <summary>
        /// Returns the redacted value from the redaction engine.  
        /// This method additionally checks if the item is 
        /// excluded and the redaction engine has it's own logic 
        /// about whether or not to redact the value.
        /// </summary>
        public static string RedactInt(RedactableIntValue original, IRedactionInterface redactor, RedactionMode mode, Item i = null)
        {
            // An excluded item goes straight to the engine. Otherwise a null engine is an error,
            // so every path to a redacted value requires an engine.
            if ((i != null) && (!i.Included) && (redactor != null))
            {
                return redactor.InsurerRedacted(original, i);
            }
            if (redactor == null)
            {
                throw new InvalidOperationException("RedactionEngine was null");
            }
            return redactor.InsurerRedacted(original, i);
        }

        /// <summary>
        /// Returns the redacted or partially redacted value from the redaction engine.
        /// Bases those results on if it exists on a dictionary.
        /// This method additionally checks if the item is 
        /// excluded and the redaction engine has it's own logic 
        /// about whether or not to redact the value.
        /// </summary>
        public static string RedactDateTime(RedactableDateTimeValue original, IRedactionInterface redactor, RedactionMode mode, Item i = null)
        {
            if ((i != null) && (!i.Included) && (redactor != null))
            {
                return redactor.InsurerRedacted(original, i);
            }
            if (redactor == null)
            {
                throw new InvalidOperationException("RedactionEngine was null");
            }
            return redactor.InsurerRedacted(original, i);
        }

        /// <summary>
        /// Returns the redacted or partially redacted value from the redaction engine.
        /// Bases those results on if it exists on a dictionary.
        /// This method additionally checks if the item is 
        /// excluded and the redaction engine has it's own logic 
        /// about whether or not to redact the value.
        /// </summary>
        public static string RedactString(RedactableStringValue original, IRedactionInterface redactor, RedactionMode mode, Item i = null)
        {
            if ((i != null) && (!i.Included) && (redactor != null))
            {
                return redactor.InsurerRedacted(original, i);
            }
            if (redactor == null)
            {
                throw new InvalidOperationException("RedactionEngine was null");
            }
            return redactor.InsurerRedacted(original, i);
        }


        /// <summary>
        /// Returns the date formatted with the given format when it has no redactions,
        /// otherwise the redacted value from the redaction engine.
        /// </summary>
        public string RedactString(RedactableDateTimeValue original, IRedactionInterface redactor, RedactionMode mode, string format, Item i)
        {
            // A date without redactions on an included item skips the engine entirely, so a null
            // engine is tolerated in that case.
            if (!original.HasRedactions && ((i == null) || i.Included || (redactor == null)))
            {
                // The "s" format used by the writers produces sortable ISO 8601 text without a
                // time zone, for example 2021-03-04T09:05:00.
                return original.Value.ToString(format);
            }
            else
            {
                if (redactor == null)
                {
                    throw new InvalidOperationException("RedactionEngine was null");
                }
                return redactor.InsurerRedacted(original, i);
            }
        }

        public virtual string ToShortString()
        {
            StringBuilder s = new StringBuilder();
            // Dates are shown using ClientDateFormat, for example 04-Mar-2021 09:05.
            s.Append(Date.ToString(Item.ClientDateFormat));
            if (!String.IsNullOrEmpty(User.Value))
            {
                s.Append(" - "); s.Append(User);
            }
            if (!String.IsNullOrEmpty(Term.Value))
            {
                s.Append(" - "); s.Append(Term);
            }
            return s.ToString();
        }

        /// <summary>
        /// Write compliance data: whether the entire item is redacted.
        /// </summary>
        public virtual void WriteXmlCompliance(System.Xml.XmlWriter xmlWriter, IRedactionInterface redactionInterface)
        {
            // This requires a non-null redaction interface; there is no null path here.
            xmlWriter.WriteElementString("EntireItemRedacted", redactionInterface.EntireItemRedacted(this).ToString());
        }

        public virtual void WriteXml(System.Xml.XmlWriter xmlWriter, IRedactionInterface redactionInterface)
        {
            xmlWriter.WriteElementString("Id", Id);

            // A null interface means the raw, unredacted form is written, including redaction
            // state through each value's own WriteXml. A non-null interface writes only the
            // engine's output strings.
            if (redactionInterface == null)
            {
                _user.WriteXml("User", xmlWriter);
                Date.WriteXml("Date", xmlWriter);
            }
            else
            {
                xmlWriter.WriteElementString("User", RedactString(_user,
                    redactionInterface, RedactionMode.InsurerRedacted, this));
                xmlWriter.WriteElementString("Date", RedactString(Date,
                    redactionInterface, RedactionMode.InsurerRedacted, "s", this));
            }

            // The default format is left out of the XML. A reader must therefore treat an absent
            // DateFormat as HH_mm__dd_MMM_yyyy.
            if (DateFormat != DateFormat.HH_mm__dd_MMM_yyyy)
            {
                xmlWriter.WriteElementString("DateFormat", Utility.ExtensionMethods.ToString(DateFormat));
            }

            // DateEntered is written only when it differs from Date. An absent element means the
            // two are equal, which the reader must restore.
            if (Date.Value.CompareTo(DateEntered.Value) != 0)
            {
                if (redactionInterface == null)
                {
                    DateEntered.WriteXml("DateEntered", xmlWriter);
                }
                else
                {
                    // In the redacted path DateEntered goes through the engine, like Date.
                    xmlWriter.WriteElementString("DateEntered", RedactString(DateEntered,
                        redactionInterface, RedactionMode.InsurerRedacted, "s", this));
                }
            }

            if (redactionInterface == null)
            {
                xmlWriter.WriteElementString("Included", Included.ToString());
                xmlWriter.WriteElementString("Removed", Removed.ToString());
                xmlWriter.WriteElementString("Who", Who);
                xmlWriter.WriteElementString("When", When.ToString("s"));
                xmlWriter.WriteElementString("DictName", DictName);

                Code.WriteXml("Code", xmlWriter);
                xmlWriter.WriteElementString("Scheme", Scheme);
                MapCode.WriteXml("MapCode", xmlWriter);
                MapScheme.WriteXml("MapScheme", xmlWriter);
                Term.WriteXml("Term", xmlWriter);
                FreeText.WriteXml("FreeText", xmlWriter);
                Header.WriteXml("Header", xmlWriter);
                if (!string.IsNullOrEmpty(TermIdCode.Value))
                {
                    TermIdCode.WriteXml("TermIdCode", xmlWriter);
                    TermIdTerm.WriteXml("TermIdTerm", xmlWriter);
                    TermIdScheme.WriteXml("TermIdScheme", xmlWriter);
                    TermIdMapCode.WriteXml("TermIdMapCode", xmlWriter);
                    TermIdMapScheme.WriteXml("TermIdMapScheme", xmlWriter);
                }
            }
            else
            {
                // Compliance fields, which record who redacted what and when, appear in redacted
                // output only in compliance mode.
                if (redactionInterface.IsComplianceMode())
                {
                    xmlWriter.WriteElementString("Included", Included.ToString());
                    xmlWriter.WriteElementString("Removed", Removed.ToString());
                    xmlWriter.WriteElementString("Who", Who);
                    xmlWriter.WriteElementString("When", When.ToString("s"));
                    xmlWriter.WriteElementString("DictName", DictName);
                }

                xmlWriter.WriteElementString("Code", RedactString(Code,
                    redactionInterface, RedactionMode.InsurerRedacted, this));
                xmlWriter.WriteElementString("Scheme", Scheme);
                xmlWriter.WriteElementStringIfNotEmpty("MapCode", RedactString(MapCode,
                    redactionInterface, RedactionMode.InsurerRedacted, this));
                // MapScheme, TermIdScheme and TermIdMapScheme are written as their raw
                // values, without going through the engine.
                xmlWriter.WriteElementStringIfNotEmpty("MapScheme", MapScheme.Value);

                xmlWriter.WriteElementString("Term", RedactString(Term,
                    redactionInterface, RedactionMode.InsurerRedacted, this));
                xmlWriter.WriteElementString("FreeText", RedactString(FreeText,
                    redactionInterface, RedactionMode.InsurerRedacted, this));
                xmlWriter.WriteElementStringIfNotEmpty("Header", RedactString(Header,
                    redactionInterface, RedactionMode.InsurerRedacted, this));

                // The TermId group is written only when TermIdCode has a value. Its other fields
                // are dropped if TermIdCode is empty.
                if (!string.IsNullOrEmpty(TermIdCode.Value))
                {
                    xmlWriter.WriteElementString("TermIdCode", RedactString(TermIdCode,
                        redactionInterface, RedactionMode.InsurerRedacted, this));
                    xmlWriter.WriteElementString("TermIdTerm", RedactString(TermIdTerm,
                        redactionInterface, RedactionMode.InsurerRedacted, this));
                    xmlWriter.WriteElementString("TermIdScheme", TermIdScheme.Value);
                    xmlWriter.WriteElementString("TermIdMapCode", RedactString(TermIdMapCode,
                        redactionInterface, RedactionMode.InsurerRedacted, this));
                    xmlWriter.WriteElementString("TermIdMapScheme", TermIdMapScheme.Value);
                }
            }
        }


        /// <summary>
        /// The JSON output always carries the unredacted values and compliance data. Unlike the XML
        /// output, it always writes DateFormat, even when it is the default.
        /// </summary>
        public virtual void WriteJson(JsonWriter writer)
        {
            writer.WritePropertyNameValue("Id", Id);
            writer.WritePropertyNameValue("Included", Included);
            writer.WritePropertyNameValue("Removed", Removed);
            writer.WritePropertyNameValue("Who", Who);
            writer.WritePropertyNameValue("When", When.ToString("s"));
            writer.WritePropertyNameValue("DictName", DictName);

            _user.WriteJson("User", writer);
            Date.WriteJson("Date", writer);
            writer.WritePropertyNameValue("DateFormat", Utility.ExtensionMethods.ToString(DateFormat));
            // As in the XML output, DateEntered appears only when it differs from Date.
            if (Date.Value.CompareTo(DateEntered.Value) != 0)
            {
                DateEntered.WriteJson("DateEntered", writer);
            }
            
            Code.WriteJson("Code", writer);
            writer.WritePropertyNameValue("Scheme", Scheme);
            MapCode.WriteJson("MapCode", writer);
            MapScheme.WriteJson("MapScheme", writer);

            Term.WriteJson("Term", writer);
            FreeText.WriteJson("FreeText", writer);
            Header.WriteJson("Header", writer);
            if (!string.IsNullOrEmpty(TermIdCode.Value))
            {
                TermIdCode.WriteJson("TermIdCode", writer);
                TermIdTerm.WriteJson("TermIdTerm", writer);
                TermIdScheme.WriteJson("TermIdScheme", writer);
                TermIdMapCode.WriteJson("TermIdMapCode", writer);
                TermIdMapScheme.WriteJson("TermIdMapScheme", writer);
            }

        }

        /// <summary>
        /// Write this item in text format.
        /// </summary>
        public virtual void WriteText(StringBuilder stringBuilder)
        {
            // AppendFormat adds no line break, so the type runs into the following "ID:" line. The
            // type name is also parsed as a format string, so braces in it would throw.
            stringBuilder.AppendFormat("Type: " + this.GetType().ToString());
            stringBuilder.AppendLine("ID: " + Id);
            stringBuilder.AppendLine("User: " + this.User?.ToString());
            stringBuilder.AppendLine("Date: " + Date.ToString(Item.ClientDateFormat));
            if (Date.Value.CompareTo(DateEntered.Value) != 0)
            {
                stringBuilder.AppendLine("DateEntered: " + DateEntered.ToString(Item.ClientDateFormat));
            }
            stringBuilder.AppendLine("DateFormat: " + Utility.ExtensionMethods.ToString(DateFormat));
            stringBuilder.AppendLine("Code: " + Code?.ToString());
            stringBuilder.AppendLine("Term: " + Term?.ToString());
            stringBuilder.AppendLine("FreeText: " + FreeText?.ToString());
            stringBuilder.AppendLine("Scheme: " + Scheme);
            stringBuilder.AppendLine("TermCode: " + TermIdCode?.ToString());
            stringBuilder.AppendLine("TermTerm: " + TermIdTerm?.ToString());
            stringBuilder.AppendLine("TermScheme: " + TermIdScheme?.ToString());
            stringBuilder.AppendLine("Header: " + Header?.ToString());
        }



        /// <summary>
        /// Return a string representation of the field with specified name.
        /// </summary>
        public virtual String GetFieldValue(String name)
        {
            // Lookups ignore case. Unknown names return an empty string rather than null.
            switch (name.ToLower())
            {
                case "term": return Term.Value;
                case "freetext": return FreeText.Value;
                case "code": return Code.Value;
                case "scheme": return Scheme;
                case "mapcode": return MapCode.Value;
                case "mapscheme": return MapScheme.Value;
                case "user": return User.Value;
                case "date": return Date.ToString("s");
                case "dateformat": return Utility.ExtensionMethods.ToString(DateFormat);
                case "dateentered": return DateEntered.ToString("s");
                case "id": return Id;
                case "who": return Who;
                case "when": return When.ToString("s");
                // The key is "dict", not "dictname".
                case "dict": return DictName;
            }
            return String.Empty;
        }

        public virtual RedactableStringValue GetStringField(string name)
        {
            switch (name.ToLower())
            {
                case "term": return Term;
                case "freetext": return FreeText;
                case "code": return Code;
                case "mapcode": return MapCode;
                case "mapscheme": return MapScheme;
                case "user": return User;
            }
            // Null signals a name that has no string field; subclasses extend this by overriding.
            return null;            
        }

        public virtual RedactableDateTimeValue GetDateField(string name)
        {
            switch (name.ToLower())
            {
                case "date": return Date;
                case "dateentered": return DateEntered;
            }
            return null;
        }

        /// <summary>
        /// The base item has no integer fields, so this always returns null.
        /// </summary>
        public virtual RedactableIntValue GetIntField(string name)
        {
            return null;
        }

        /// <summary>
        /// Completely clear out any redactions and set to included.
        /// </summary>
        public virtual void ClearRedactions()
        {
            // Unlike ConnectDictionaries, this does not clear MapCode. Dates are only re-included,
            // not cleared.
            this._user.ClearRedactions();
            this.Code.ClearRedactions();
            this.Term.ClearRedactions();
            this.FreeText.ClearRedactions();
            this.TermIdCode.ClearRedactions();
            this.TermIdTerm.ClearRedactions();
            this.TermIdMapCode.ClearRedactions();
            this.Header.ClearRedactions();
            this.Date.Included = true;
            this.DateEntered.Included = true;

            // clear compliance data
            this.Included = true;
            // The compliance fields are reset to the same defaults as a new item.
            DictName = string.Empty;
            Who = string.Empty;
            When = DateTime.MinValue;
        }

        /// <summary>
        /// Connect any RedactableValues that might have GUIDs from dictionaries to their objects.
        /// </summary>
        public virtual void ConnectDictionaries(List<IRedactionDictionary> dicts)
        {
            // Only these fields are connected. MapCode, MapScheme and the TermId scheme fields are
            // not connected.
            this._user.ConnectDictionaries(dicts);
            this.Code.ConnectDictionaries(dicts);
            this.Term.ConnectDictionaries(dicts);
            this.FreeText.ConnectDictionaries(dicts);
            this.TermIdCode.ConnectDictionaries(dicts);
            this.TermIdTerm.ConnectDictionaries(dicts);
            this.TermIdMapCode.ConnectDictionaries(dicts);
            this.Header.ConnectDictionaries(dicts);
            this.Date.ConnectDictionaries(dicts);
            this.DateEntered.ConnectDictionaries(dicts);
        }
    }
}
