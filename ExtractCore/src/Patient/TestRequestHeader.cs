/*
 * Holds the header of a pathology test request: three redactable strings, two redactable dates,
 * three flags and a list of child TestRequest items. It writes itself as XML (either plain or
 * passed through a redaction interface), as JSON and as text. It also exposes its fields by name
 * for lookups and runs redaction housekeeping on each value. Every override calls the Item base
 * first, so the base's common fields come before this class's own fields in the output. In
 * lookups, the base's answer wins whenever it has one.
 */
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
    /// <summary>Test request header class. Custom class to support pathology test (requests / results)</summary>
    public class TestRequestHeader : Item
    {
        /// <summary>Risk of innoculation flag</summary>
        protected bool _innoculationRisk = false;

        /// <summary>Fasted flag</summary>
        protected bool _fasted = false;

        /// <summary>Pregnant flag</summary>
        protected bool _pregnant = false;

        /// <summary>Request status list</summary>
        protected RedactableStringValue _requestStatus = new RedactableStringValue();

        /// <summary>Request test status</summary>
        public RedactableStringValue RequestStatus
        {
            get { return _requestStatus; }
        }

        /// <summary>Priority</summary>
        protected RedactableStringValue _priority = new RedactableStringValue();

        /// <summary>Priority</summary>
        public RedactableStringValue Priority
        {
            get { return _priority; }
        }

        /// <summary>Client NHS number</summary>
        protected RedactableStringValue _NHS = new RedactableStringValue();

        /// <summary>Client NHS number</summary>
        public RedactableStringValue NHS
        {
            get { return _NHS; }
        }

        /// <summary>Test requests</summary>
        protected ItemList<TestRequest> _testRequests = new ItemList<TestRequest>();

        /// <summary>Test requests</summary>
        public ItemList<TestRequest> TestRequests
        {
            // The list object is created once and exposed by reference, so callers add requests to
            // it directly. WriteXml and WriteJson then write each entry as a nested child of this
            // header.
            get { return _testRequests; }
        }

        /// <summary>Slot booking for test</summary>
        protected RedactableDateTimeValue _dateForTest = new RedactableDateTimeValue();

        /// <summary>Slot booking for test</summary>
        public RedactableDateTimeValue DateForTest
        {
            get { return _dateForTest; }
        }

        /// <summary>Date of last status update (eg. completed / completed after phone call)</summary>
        protected RedactableDateTimeValue _lastStatusDate = new RedactableDateTimeValue();

        /// <summary>Date of last status update (eg. completed / completed after phone call)</summary>
        public RedactableDateTimeValue LastStatusDate
        {
            get { return _lastStatusDate; }
        }

        /// <summary>Risk of innoculation flag</summary>
        public bool InnoculationRisk
        {
            get { return _innoculationRisk; }
        }

        /// <summary>Fasted flag</summary>
        public bool Fasted
        {
            get { return _fasted; }
        }

        /// <summary>Pregnant flag</summary>
        public bool Pregnant
        {
            get { return _pregnant; }
        }

        /// <summary>Patient type string</summary>
        /// <returns>Patient type string</returns>
        public override string TypeString()
        {
            return "Test Request Header";
        }

        /// <summary>Description overload</summary>
        /// <returns>Description</returns>
        public override string ToShortString()
        {
            // Builds a one-line summary that starts with the date in the client format. It appends
            // " - " plus User, Term and FreeText, skipping any whose Value is empty. For example,
            // with an empty User, Term "FBC" and empty FreeText, the result is the date followed
            // by " - FBC".
            StringBuilder sb = new StringBuilder();
            sb.Append(Date.ToString(ClientDateFormat));
            if (!String.IsNullOrEmpty(User.Value))
            {
                sb.Append(" - ");
                // Emptiness is tested on User.Value, but the value itself is appended through its
                // own ToString.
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
            return sb.ToString();
        }

        /// <summary>Write xml overload</summary>
        /// <param name="xmlWriter">File to write to</param>
        /// <param name="redactionInterface">Reference to redaction dictionary if redacting this item</param>
        public override void WriteXml(XmlWriter xmlWriter, IRedactionInterface redactionInterface)
        {
            // Opens the element here so the base output, this class's fields and the child
            // requests all nest inside it until WriteEndElement below.
            xmlWriter.WriteStartElement("TestRequestHeader");
            base.WriteXml(xmlWriter, redactionInterface);

            // With no redaction interface, each value writes its own XML element, and nothing is
            // filtered.
            if (redactionInterface == null)
            {
                DateForTest.WriteXml("DateForTest", xmlWriter);
                LastStatusDate.WriteXml("LastStatusDate", xmlWriter);
                RequestStatus.WriteXml("RequestStatus", xmlWriter);
                Priority.WriteXml("Priority", xmlWriter);
                NHS.WriteXml("NHS", xmlWriter);
                xmlWriter.WriteElementString("InnoculationRisk", InnoculationRisk.ToString());
                xmlWriter.WriteElementString("Fasted", Fasted.ToString());
                xmlWriter.WriteElementString("Pregnant", Pregnant.ToString());
            }
            else if (!this.FullyRedacted())
            {
                // This branch runs only when a redaction interface is given and the item is not
                // fully redacted. A fully redacted item gets no header fields at all, only the
                // base output and the children. The date fields pass an "s" format argument that
                // the string fields do not take.
                xmlWriter.WriteElementString("DateForTest", this.RedactString(DateForTest, redactionInterface, RedactionMode.InsurerRedacted, "s", this));
                xmlWriter.WriteElementString("LastStatusDate", this.RedactString(LastStatusDate, redactionInterface, RedactionMode.InsurerRedacted, "s", this));
                xmlWriter.WriteElementString("RequestStatus", RedactString(RequestStatus, redactionInterface, RedactionMode.InsurerRedacted, this));
                xmlWriter.WriteElementString("Priority", RedactString(Priority, redactionInterface, RedactionMode.InsurerRedacted, this));
                xmlWriter.WriteElementString("NHS", RedactString(NHS, redactionInterface, RedactionMode.InsurerRedacted, this));
                // The three flags skip RedactString and are written the same way in both branches,
                // as bool.ToString ("True" or "False").
                xmlWriter.WriteElementString("InnoculationRisk", InnoculationRisk.ToString());
                xmlWriter.WriteElementString("Fasted", Fasted.ToString());
                xmlWriter.WriteElementString("Pregnant", Pregnant.ToString());
            }

            // Child requests are written even when the header's own fields were left out for full
            // redaction. With an interface, any request it reports through IsCodeRemoved is
            // dropped. Without one, every request is written.
            foreach (TestRequest testRequest in TestRequests.Dictionary().Values)
            {
                if (redactionInterface == null || redactionInterface.IsCodeRemoved(testRequest) == false)
                {
                    testRequest.WriteXml(xmlWriter, redactionInterface);
                }
            }
            xmlWriter.WriteEndElement();
            // Set only after the element is closed, so a write that throws part way leaves
            // Exported unchanged.
            Exported = true;
        }

        /// <summary>Write json overload</summary>
        /// <param name="writer">Json writer to write to</param>
        public override void WriteJson(JsonWriter writer)
        {
            // JSON output has no redaction interface, so every field and every test request is
            // written unfiltered. The "Type" property is written before the base fields.
            writer.WriteStartObject();
            writer.WritePropertyNameValue("Type", "TestRequestHeader");
            base.WriteJson(writer);

            DateForTest.WriteJson("DateForTest", writer);
            LastStatusDate.WriteJson("LastStatusDate", writer);
            RequestStatus.WriteJson("RequestStatus", writer);
            Priority.WriteJson("Priority", writer);
            NHS.WriteJson("NHS", writer);
            writer.WritePropertyNameValue("InnoculationRisk", InnoculationRisk.ToString());
            writer.WritePropertyNameValue("Fasted", Fasted.ToString());
            writer.WritePropertyNameValue("Pregnant", Pregnant.ToString());

            // Always writes the TestRequests array. It is empty when the list has no entries.
            writer.WritePropertyName("TestRequests");
            writer.WriteStartArray();
            foreach (TestRequest testRequest in TestRequests.Dictionary().Values)
            {
                testRequest.WriteJson(writer);
            }
            writer.WriteEndArray();

            writer.WriteEndObject();
            Exported = true;
        }
 
        /// <summary>Write text overload</summary>
        /// <param name="stringBuilder">StringBuilder to write to</param>
        public override void WriteText(StringBuilder stringBuilder)
        {
            // Base values
            base.WriteText(stringBuilder);
            // TestRequestHeader properties
            stringBuilder.AppendLine("DateForTest: " + DateForTest.ToString(ClientDateFormat));
            // Follows the same pattern as the DateForTest line above it: dates use
            // ClientDateFormat, strings use their ToString, and flags print as "True" or "False".
            // The child test requests are not written in text form.
            stringBuilder.AppendLine("LastStatusDate: " + LastStatusDate.ToString(ClientDateFormat));
            stringBuilder.AppendLine("RequestStatus: " + RequestStatus);
            stringBuilder.AppendLine("Priority: " + Priority);
            stringBuilder.AppendLine("NHS: " + NHS);
            stringBuilder.AppendLine("InnoculationRisk: " + InnoculationRisk.ToString());
            stringBuilder.AppendLine("Fasted: " + Fasted.ToString());
            stringBuilder.AppendLine("Pregnant: " + Pregnant.ToString());
        }

        /// <summary>Reflect name to value, with subfield support</summary>
        /// <param name="name">Property name</param>
        /// <returns>Property value, or null</returns>
        public override string GetFieldValue(string name)
        {
            // If the base resolves the name to a non-empty value, that value is returned and this
            // class's own names are never checked.
            string value = base.GetFieldValue(name);
            if (!string.IsNullOrEmpty(value))
                return value;

            // The name is lower-cased before matching, so "DateForTest", "DATEFORTEST" and
            // "datefortest" all reach the same case.
            switch (name.ToLower())
            {
                case "datefortest":
                    {
                        // The dates come back from a parameterless ToString, not ClientDateFormat
                        // as in WriteText, so the two outputs may differ for the same date.
                        return DateForTest.ToString();
                    }
                case "laststatusdate":
                    {
                        return LastStatusDate.ToString();
                    }

                    case "requeststatus":
                    {
                        return RequestStatus.Value;
                    }

                     case "priority":
                    {
                        return Priority.Value;
                    }

                     case "nhs":
                    {
                        return NHS.Value;
                    }

                     case "innoculationrisk":
                    {
                        // The flags are returned as "True" or "False", so they are never empty.
                        return InnoculationRisk.ToString();
                    }

                     case "fasted":
                    {
                        return Fasted.ToString();
                    }

                     case "pregnant":
                    {
                        return Pregnant.ToString();
                    }
            }
            // Any name that neither the base nor this switch knows returns string.Empty.
            return string.Empty;
        }

        /// <summary>Dynamical access to string values</summary>
        /// <param name="name">Attribute name</param>
        /// <returns>Value</returns>
        public override RedactableStringValue GetStringField(string name)
        {
            // A null from the base means it does not know the name. Only then are this class's
            // three string fields tried. Dates are looked up through GetDateField instead.
            var value = base.GetStringField(name);

            if ( value == null)
            {
                switch (name.ToLower())
                {
                    case "requeststatus":
                        return RequestStatus;
                    case "priority":
                        return Priority;
                    case "nhs":
                        return NHS;
                }
            }
            // Returns the base's value if it had one. Otherwise it returns null for a name that
            // none of the cases above matched.
            return value;
        }

        /// <summary>Dynamical access to date values</summary>
        /// <param name="name">Attribute name</param>
        /// <returns>Value</returns>
        public override RedactableDateTimeValue GetDateField(string name)
        {
            // Works the same way as GetStringField, but for the two date values.
            var value = base.GetDateField(name);

            if (value == null)
            {
                switch (name.ToLower())
                {
                    case "datefortest":
                        return DateForTest;
                    case "laststatusdate":
                        return LastStatusDate;
                }
            }
            return value;
        }

        /// <summary>Clear redactions</summary>
        public override void ClearRedactions()
        {
            // The dates are only marked Included again, while the three strings clear their own
            // redactions. The flags have no redaction state to reset.
            base.ClearRedactions();
            DateForTest.Included = true;
            LastStatusDate.Included = true;
            RequestStatus.ClearRedactions();
            Priority.ClearRedactions();
            NHS.ClearRedactions();
        }

        /// <summary>Check for redactions</summary>
        /// <returns>True if redactions present</returns>
        public override bool HasRedactions()
        {
            // Returns true as soon as any of the five values has redactions, without asking the
            // base. The flags and the child test requests are not checked here.
            if (DateForTest.HasRedactions || LastStatusDate.HasRedactions || RequestStatus.HasRedactions || Priority.HasRedactions || NHS.HasRedactions)
                return true;

            return base.HasRedactions();
        }

        /// <summary>Connect dictionaries</summary>
        /// <param name="dicts">List of dictionaries to look up items in dictionaries</param>
        public override void ConnectDictionaries(List<IRedactionDictionary> dicts)
        {
            // Only the three string values are linked to the dictionaries. The two dates and the
            // child test requests are not connected here.
            base.ConnectDictionaries(dicts);
            RequestStatus.ConnectDictionaries(dicts);
            Priority.ConnectDictionaries(dicts);
            NHS.ConnectDictionaries(dicts);
        }
    }
}
