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
     /// <summary>Test result class. Custom class to support pathology test (requests / results)Test result text</summary>
    public class TestResult : Item
    {
        /// <summary>Result indicator</summary>
        protected RedactableStringValue _resultIndicator = new RedactableStringValue();

        /// <summary>Result indicator</summary>
        public RedactableStringValue ResultIndicator
        {
            get { return _resultIndicator; }
        }

        /// <summary>Follow up required flag</summary>
        protected RedactableStringValue _followUp = new RedactableStringValue();

        /// <summary>Follow up required flag</summary>
        public RedactableStringValue FollowUp
        {
            get { return _followUp; }
        }

        /// <summary>Read code results for this test. For a list of the original format see ResultIds.</summary>
        protected ItemList<ReadCode> _results = new ItemList<ReadCode>();

        /// <summary>Read code results for this test. For a list of the original format see ResultIds.</summary>
        public ItemList<ReadCode> Results
        {
            get { return _results; }
        }

        /// <summary>List of ResultIds in original form. In PM the resultIds are 1,2,3 repeated per even. In other systems they may just be unique identifiers.</summary>
        protected List<string> _resultIds = new List<string>();

        /// <summary>List of ResultIds in original form. In PM the resultIds are 1,2,3 repeated per even. In other systems they may just be unique identifiers.</summary>
        public List<string> ResultIds
        {
            get { return _resultIds; }
        }

        /// <summary>Patient type string</summary>
        /// <returns>Patient type string</returns>
        public override string TypeString()
        {
            return "Test Result";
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
            if (!String.IsNullOrEmpty(ResultIndicator.Value))
            {
                sb.Append(" - ");
                sb.Append(ResultIndicator);
            }
            return sb.ToString();
        }

        /// <summary>Write xml overload</summary>
        /// <param name="xmlWriter">File to write to</param>
        /// <param name="redactionInterface">Reference to redaction dictionary if redacting this item</param>
        public override void WriteXml(XmlWriter xmlWriter, IRedactionInterface redactionInterface)
        {
            // Base output is nested inside the TestResult element, followed by this class's fields
            // and then the code ids.
            xmlWriter.WriteStartElement("TestResult");
            base.WriteXml(xmlWriter, redactionInterface);

            // Unlike TestRequestHeader, a full redaction does not skip the fields; both fields
            // still pass through RedactString.
            if (redactionInterface == null)
            {
                ResultIndicator.WriteXml("ResultIndicator", xmlWriter);
                FollowUp.WriteXml("FollowUp", xmlWriter);
            }
            else
            {
                xmlWriter.WriteElementString("ResultIndicator", RedactString(ResultIndicator, redactionInterface, RedactionMode.InsurerRedacted, this));
                xmlWriter.WriteElementString("FollowUp", RedactString(FollowUp, redactionInterface, RedactionMode.InsurerRedacted, this));
            }

            // Only each read code's Id is written, as a repeated ReadCodeId element, not the full
            // code item.
            foreach (ReadCode readCode in Results.Dictionary().Values)
            {
                // A code the redaction interface reports as removed leaves out its id; without
                // redaction every id is written.
                if (redactionInterface == null || redactionInterface.IsCodeRemoved(readCode) == false)
                {
                    xmlWriter.WriteElementString("ReadCodeId", readCode.Id);
                }
            }
            xmlWriter.WriteEndElement();
            Exported = true;
        }

        /// <summary>Write json overload</summary>
        /// <param name="writer">Json writer to write to</param>
        public override void WriteJson(JsonWriter writer)
        {
            writer.WriteStartObject();
            writer.WritePropertyNameValue("Type", "TestResult");
            base.WriteJson(writer);

            // TestResult properties
            ResultIndicator.WriteJson("ResultIndicator", writer);
            // JSON writes neither Results nor ResultIds.
            FollowUp.WriteJson("FollowUp", writer);

            writer.WriteEndObject();
            Exported = true;
        }
 
        /// <summary>Write text overload</summary>
        /// <param name="stringBuilder">StringBuilder to write to</param>
        public override void WriteText(StringBuilder stringBuilder)
        {
            // Base values
            base.WriteText(stringBuilder);
            // TestResult properties
            stringBuilder.AppendLine("ResultIndicator: " + ResultIndicator);
            stringBuilder.AppendLine("FollowUp: " + FollowUp);
        }

        /// <summary>Reflect name to value, with subfield support</summary>
        /// <param name="name">Property name</param>
        /// <returns>Property value, or null</returns>
        public override string GetFieldValue(string name)
        {
            // Base fields take priority; only an empty base result reaches the switch below.
            string value = base.GetFieldValue(name);
            if (!string.IsNullOrEmpty(value))
                return value;

            switch (name.ToLower())
            {
                case "resultindicator":
                    {
                        // This uses ToString() on the value, where TestRequestHeader returns
                        // .Value for its string fields.
                        return ResultIndicator.ToString();
                    }
                case "followup":
                    {
                         return FollowUp.ToString();
                    }
            }
            // An unknown name gives an empty string rather than null.
            return string.Empty;
        }
        
        /// <summary>Clear redactions</summary>
        public override void ClearRedactions()
        {
            base.ClearRedactions();
            ResultIndicator.ClearRedactions();
            FollowUp.ClearRedactions();
        }

        /// <summary>Check for redactions</summary>
        /// <returns>True if redactions present</returns>
        public override bool HasRedactions()
        {
            // Any redacted field here is enough; the base is checked only when neither is
            // redacted.
            if (ResultIndicator.HasRedactions || FollowUp.HasRedactions)
                return true;

            return base.HasRedactions();
        }

        /// <summary>Connect dictionaries</summary>
        /// <param name="dicts">List of dictionaries to look up items in dictionaries</param>
        public override void ConnectDictionaries(List<IRedactionDictionary> dicts)
        {
            base.ConnectDictionaries(dicts);
            ResultIndicator.ConnectDictionaries(dicts);
            FollowUp.ConnectDictionaries(dicts);
        }
    }
}
