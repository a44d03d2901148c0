using System.Collections.Generic;
using System.Linq;
using System.Xml;
using ExtractCore.Utility;
using Newtonsoft.Json;
using System;

namespace ExtractCore.Utility
{
    /// <summary>
    /// Class containing a value with redactions. The redactions are a list of the areas of text to redact in the patient record.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class RedactableValue<T>
    {
        protected T _value;
        protected List<Redaction> _redactions = new List<Redaction>();
        /// <summary>
        /// Defaults to true. ClearRedactions and FromXml also set it back to true.
        /// </summary>
        public bool Included { get; set; } = true;

        public RedactableValue(T val)
        {
            _value = val;
        }

        /// <summary>
        /// The value to redact.
        /// This value should be set when loading from file.
        /// </summary>
        public T Value
        {
            get { return _value; }
            set
            {
                _value = value;
            }
        }

        /// <summary>
        /// True if the value has any redactions defined.
        /// </summary>
        public bool HasRedactions => _redactions.Any();

        /// <summary>
        /// Writes this redaction to the writer in XML format.
        /// Overrriden by inheriting classes.
        /// </summary>
        /// <param name="tagName"></param>
        /// <param name="writer"></param>
        public virtual void WriteXml(string tagName, XmlWriter writer)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Writes this redaction to the writer in JSON format.
        /// Overrriden by inheriting classes.
        /// </summary>
        /// <param name="tagName"></param>
        /// <param name="writer"></param>
        public virtual void WriteJson(string tagName, JsonWriter writer)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Connects this redactable value with its dictionary when restoring from file.
        /// </summary>
        /// <param name="dict"></param>
        public virtual void ConnectDictionaries(List<IRedactionDictionary> dict)
        {
            foreach (var r in _redactions)
            {
                r.ConnectDictionary(dict);
            }

        }
    }

    /// <summary>
    /// A string that has redactions.
    /// </summary>
    public class RedactableStringValue : RedactableValue<string>
    {
        public RedactableStringValue() : base(string.Empty) { }

        public RedactableStringValue(string val) : base(val) { }

        public override string ToString()
        {
            return _value;
        }

        public void AddRedaction(Redaction redaction)
        {
            _redactions.Add(redaction);
        }

        /// <summary>
        /// Clears out all the redactions.
        /// </summary>
        public void ClearRedactions()
        {
            _redactions.Clear();
            // Clearing also undoes any exclusion of the value.
            Included = true;
        }

        public List<Redaction> Redactions
        {
            get { return _redactions; }
        }

        public override void WriteXml(string tagName, XmlWriter writer)
        {
            writer.WriteStartElement(tagName);
            writer.WriteElementString("Value", Value);
            // Included is written as the text "True" or "False".
            writer.WriteElementString("Included", Included.ToString());

            // Redaction elements are siblings of Value and Included, which is where FromXml looks
            // for them with SelectNodes("Redaction").
            foreach (var r in _redactions)
            {
                r.WriteXml(writer);
            }

            writer.WriteEndElement();
        }

        public override void WriteJson(string tagName, JsonWriter writer)
        {
            writer.WritePropertyName(tagName);
            writer.WriteStartObject();
            writer.WritePropertyNameValue("Value", Value);
            // Included is written as a string, not a JSON boolean. Redactions is always written as
            // an array, even when it is empty.
            writer.WritePropertyNameValue("Included", Included.ToString());

            writer.WritePropertyName("Redactions");
            writer.WriteStartArray();
            foreach (var r in _redactions)
            {
                r.WriteJson(writer);
            }
            writer.WriteEndArray();

            writer.WriteEndObject();
        }

        /// <summary>
        /// Reads a RedactableString from the specified XmlNode element.
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        public static RedactableStringValue FromXml(XmlNode node)
        {
            // A null node gives an empty value that is included and has no redactions.
            var rsv = new RedactableStringValue();
            if (node == null)
            {
                return rsv;
            }

            if (Xml.HasNode(node, "Value"))
            {
                rsv.Value = Xml.GetValue(node, "Value");
                if (Xml.HasNode(node, "Included"))
                {
                    rsv.Included = Xml.GetBool(node, "Included");
                }
                else
                {
                    rsv.Included = true;
                }

                // Only direct Redaction children are read, and any that FromXml returns as null
                // are skipped.
                var nodes = node.SelectNodes("Redaction");

                foreach (XmlNode n in nodes)
                {
                    var r = Redaction.FromXml(n);

                    if (r != null) rsv.AddRedaction(r);
                }
            }
            else
            {
                //readonly value
                rsv.Value = Xml.GetValue(node, ".");
                rsv.Included = true;
            }


            return rsv;
        }
    }

    /// <summary>
    /// A date that has redactions.
    /// </summary>
    public class RedactableDateTimeValue : RedactableValue<DateTime>
    {
        /// <summary>
        /// An empty date time value.
        /// </summary>
        public RedactableDateTimeValue() : base(DateTime.MinValue) { }

        public RedactableDateTimeValue(DateTime val) : base(val) { }

        /// <summary>
        /// Uses the current culture, unlike the "s" form that is written to files.
        /// </summary>
        public override string ToString()
        {
            return _value.ToString();
        }

        public string ToString(string format)
        {
            return _value.ToString(format);
        }

        public string ToShortDateString()
        {
            return _value.ToShortDateString();
        }

        /// <summary>
        /// The date form writes no redactions, only Value and Included.
        /// </summary>
        public override void WriteXml(string tagName, XmlWriter writer)
        {
            writer.WriteStartElement(tagName);
            writer.WriteElementString("Value", Value.ToString("s")); //system sortable format
            writer.WriteElementString("Included", Included.ToString());

            writer.WriteEndElement();
        }

        public override void WriteJson(string tagName, JsonWriter writer)
        {
            writer.WritePropertyName(tagName);
            writer.WriteStartObject();
            writer.WritePropertyNameValue("Value", Value.ToString("s")); //system sortable format
            writer.WritePropertyNameValue("Included", Included.ToString());
            writer.WriteEndObject();
        }

        /// <summary>
        /// Reads a RedactableDate from the specified XmlNode element.
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        public static RedactableDateTimeValue FromXml(XmlNode node)
        {

            // A null node gives DateTime.MinValue, included.
            var rsv = new RedactableDateTimeValue();
            if (node == null)
            {
                return rsv;
            }

            if (Xml.HasNode(node, "Value"))
            {
                rsv.Value = Xml.GetDate(node, "Value", false);
                if (Xml.HasNode(node, "Included"))
                {
                    rsv.Included = Xml.GetBool(node, "Included");
                }
                else
                {
                    rsv.Included = true;
                }
            }
            else
            {
                //readonly value
                rsv.Value = Xml.GetDate(node, ".", false);
                rsv.Included = true;
            }

            return rsv;
        }
    }
}
