/*
 * Represents a referral item with six redactable text fields (recipient, type, sender, reason,
 * status and outcome) and a read-only incoming flag, layered on the shared Item fields. Every
 * writer emits the base content first and then these fields. In XML, each value either writes
 * itself or, when a redaction interface is supplied, passes through RedactString in
 * insurer-redacted mode. Field lookups check the base Item first and fall back to this class's
 * fields by lower-cased name. The redaction helpers forward to the base and then to each of the
 * six values.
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
    /// A referral entry from the patient's record
    /// </summary>
    public class Referral : Item
    {
        /// <summary>
        /// All six text fields start as empty values and are exposed without setters, so the
        /// properties always return these same objects unless a subclass reassigns the protected
        /// fields.
        /// </summary>
        protected RedactableStringValue _recipient = new RedactableStringValue();
        protected RedactableStringValue _type = new RedactableStringValue();
        protected RedactableStringValue _sender = new RedactableStringValue();
        protected RedactableStringValue _reason = new RedactableStringValue();
        protected RedactableStringValue _referralStatus = new RedactableStringValue();
        protected RedactableStringValue _outcome = new RedactableStringValue();
        // As we are not attempting to define if this is an incoming or outgoing referral
        // what we really mean here is whether a3rd party has initiated this:
        protected bool _incoming;
        public RedactableStringValue Recipient { get { return _recipient; } }
        public RedactableStringValue Type { get { return _type; } }
        public RedactableStringValue Sender { get { return _sender; } }
        public RedactableStringValue Reason { get { return _reason; } }
        public RedactableStringValue ReferralStatus { get { return _referralStatus; } }
        public RedactableStringValue Outcome { get { return _outcome; } }
        /// <summary>
        /// There is no setter and the field is protected, so only this class or a subclass can set
        /// the flag; it defaults to false.
        /// </summary>
        public bool Incoming { get { return _incoming;} }

        public override string TypeString()
        {
            return "Referral";
        }

        public override string ToShortString()
        {
            StringBuilder read_string = new StringBuilder();
            // The date comes first, then the non-empty parts in this order: User, Term, FreeText,
            // Reason, Sender, each after " - ". For example, Term "Cardiology" and Reason "chest
            // pain", with no user, free text or sender, give "<date> - Cardiology - chest pain".
            // Recipient, status and outcome are not part of the summary.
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
            if (!String.IsNullOrEmpty(Reason.Value))
            {
                read_string.Append(" - ");
                read_string.Append(Reason);
            }
            if (!String.IsNullOrEmpty(Sender.Value))
            {
                read_string.Append(" - ");
                read_string.Append(Sender);
            }
            return read_string.ToString();
        }

        public override void WriteXml(XmlWriter writer, IRedactionInterface redactionInterface)
        {
            writer.WriteStartElement("Referral");
            base.WriteXml(writer, redactionInterface);
            // Incoming is written as "True" or "False" before the branch, so this method never
            // passes it through redaction.
            writer.WriteElementString("Incoming", Incoming.ToString());
            if (redactionInterface == null)
            {
                Recipient.WriteXml("Recipient", writer);
                Type.WriteXml("Type", writer);
                Sender.WriteXml("Sender", writer);
                Reason.WriteXml("Reason", writer);
                ReferralStatus.WriteXml("ReferralStatus", writer);
                Outcome.WriteXml("Outcome", writer);
            }
            else
            {
                // Each field uses the same insurer-redacted mode and keeps the element name used
                // in the unredacted branch, so both outputs share one shape.
                writer.WriteElementString("Recipient", RedactString(Recipient, redactionInterface, RedactionMode.InsurerRedacted, this));
                writer.WriteElementString("Type", RedactString(Type, redactionInterface, RedactionMode.InsurerRedacted, this));
                writer.WriteElementString("Sender", RedactString(Sender, redactionInterface, RedactionMode.InsurerRedacted, this));
                writer.WriteElementString("Reason", RedactString(Reason, redactionInterface, RedactionMode.InsurerRedacted, this));
                writer.WriteElementString("ReferralStatus", RedactString(ReferralStatus, redactionInterface, RedactionMode.InsurerRedacted, this));
                writer.WriteElementString("Outcome", RedactString(Outcome, redactionInterface, RedactionMode.InsurerRedacted, this));
            }
            writer.WriteEndElement();
            Exported = true;
        }

        public override void WriteJson(JsonWriter writer)
        {
            writer.WriteStartObject();
            writer.WritePropertyNameValue("Type", "Referral");
            base.WriteJson(writer);
            // Incoming is written as a JSON boolean, not as the string form used in the XML and
            // text output.
            writer.WritePropertyNameValue("Incoming", Incoming);
            Recipient.WriteJson("Recipient", writer);
            // The property is named "ReferralType" because a second "Type" property would collide
            // with the item discriminator written above.
            Type.WriteJson("ReferralType", writer);
            Sender.WriteJson("Sender", writer);
            Reason.WriteJson("Reason", writer);
            ReferralStatus.WriteJson("ReferralStatus", writer);
            Outcome.WriteJson("Outcome", writer);
            writer.WriteEndObject();
            Exported = true;
        }

        public override void WriteText(StringBuilder stringBuilder)
        {
            base.WriteText(stringBuilder);
            stringBuilder.AppendLine("Incoming: " + Incoming.ToString());
            stringBuilder.AppendLine("Recipient: " + Recipient?.ToString());
            stringBuilder.AppendLine("Type: " + Type?.ToString());
            stringBuilder.AppendLine("Sender: " + Sender?.ToString());
            stringBuilder.AppendLine("Reason: " + Reason?.ToString());
            stringBuilder.AppendLine("ReferralStatus: " + ReferralStatus?.ToString());
            stringBuilder.AppendLine("Outcome: " + Outcome?.ToString());
        }

        public override string GetFieldValue(string name)
        {
            // A non-empty base value is returned unchanged. Otherwise the name is lower-cased and
            // matched here, so "Sender" and "SENDER" both return the sender. The type field
            // answers to "type" here, whereas GetStringField uses "referraltype". Unmatched names
            // return string.Empty.
            string ret = base.GetFieldValue(name);
            if (string.IsNullOrEmpty(ret))
            {
                switch (name.ToLower())
                {
                    case "incoming":
                        return Incoming.ToString();
                    case "recipient":
                        return Recipient.Value;
                    case "type":
                        return Type.Value;
                    case "sender":
                        return Sender.Value;
                    case "reason":
                        return Reason.Value;
                    case "referralstatus":
                        return ReferralStatus.Value;
                    case "outcome":
                        return Outcome.Value;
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
            // Returns the base object when the base recognises the name; otherwise it returns one
            // of the six fields by lower-cased name, or null. The type field answers to
            // "referraltype" here, the same name as its JSON property. Incoming is a bool and has
            // no entry.
            RedactableStringValue ret = base.GetStringField(name);
            if (ret == null)
            {
                switch (name.ToLower())
                {
                    case "recipient":
                        return Recipient;
                    case "referraltype":
                        return Type;
                    case "sender":
                        return Sender;
                    case "reason":
                        return Reason;
                    case "referralstatus":
                        return ReferralStatus;
                    case "outcome":
                        return Outcome;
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
            Recipient.ClearRedactions();
            Type.ClearRedactions();
            Sender.ClearRedactions();
            Reason.ClearRedactions();
            ReferralStatus.ClearRedactions();
            Outcome.ClearRedactions();
        }

        public override bool HasRedactions()
        {
            // Stops at the first value with redactions, checking the six fields in declaration
            // order before the base Item.
            return Recipient.HasRedactions
                || Type.HasRedactions
                || Sender.HasRedactions
                || Reason.HasRedactions
                || ReferralStatus.HasRedactions
                || Outcome.HasRedactions
                || base.HasRedactions();
        }

        public override void ConnectDictionaries(List<IRedactionDictionary> dicts)
        {
            // Gives the same dictionary list to the base and to each of the six text fields.
            base.ConnectDictionaries(dicts);
            Recipient.ConnectDictionaries(dicts);
            Type.ConnectDictionaries(dicts);
            Sender.ConnectDictionaries(dicts);
            Reason.ConnectDictionaries(dicts);
            ReferralStatus.ConnectDictionaries(dicts);
            Outcome.ConnectDictionaries(dicts);
        }
    }
}
