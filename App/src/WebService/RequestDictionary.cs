/*
 * Keeps a named set of request entries keyed by their text, each with a checked flag and an
 * optional requires-update flag. It saves the set to XML or JSON and rebuilds it from XML. Callers
 * add, update, remove and query entries by value. Requires-update flags change only when the
 * dictionary was built with checking turned on. Entry values are escaped before they are written,
 * and Inflate decodes entities in the values it reads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using Newtonsoft.Json;
using ExtractCore;
using ExtractCore.Utility;
using System.Security;
using System.Web;

namespace App.WebService
{
    public class RequestDictionaryEntry : IExportable
    {
        public string Value = string.Empty;
        /// <summary>
        /// New entries start checked; Inflate overwrites this with the stored flag.
        /// </summary>
        public bool Checked = true;
        
        // If not set, this means that it has not been reviewed by the user.
        // If true, the request showed up in the last list we have retrieved from CM
        // If false, the request did not show up in the last list we have retrieved from CM
        public bool? RequiresUpdate = null;

        public void WriteText(StringBuilder stringBuilder)
        {
            stringBuilder.AppendLine(String.Format("Value: {0}, Checked: {1}", Value, Checked));
        }

        public void WriteXml(XmlWriter xmlWriter, IRedactionInterface redactionInterface)
        {
            xmlWriter.WriteStartElement("Entry");
            xmlWriter.WriteElementString("Value", SecurityElement.Escape(Value));
            xmlWriter.WriteElementString("Checked", Checked.ToString());
            // The RequiresUpdate element is written only when the flag has been set, and Inflate
            // sets the flag only when that element exists, so an unreviewed entry stays null
            // through a round trip.
            if (RequiresUpdate != null)
            {
                xmlWriter.WriteElementString("RequiresUpdate", RequiresUpdate.ToString());
            }
            xmlWriter.WriteEndElement();
        }

        public static RequestDictionaryEntry Inflate(XmlNode node)
        {
            RequestDictionaryEntry rde = new RequestDictionaryEntry();

            // We notably need to decode the XML entities, as some report names might contain
            // them.
            rde.Value = System.Web.HttpUtility.HtmlDecode(Xml.GetValue(node, "Value"));

            rde.Checked = Xml.GetBool(node, "Checked");
            if (Xml.HasNode(node, "RequiresUpdate"))
            {
                rde.RequiresUpdate = Xml.GetBool(node, "RequiresUpdate");
            }

            return rde;
        }

        public void WriteJson(Newtonsoft.Json.JsonWriter jsonWriter)
        {
            jsonWriter.WriteStartObject();
            // JSON gets the same escaped text as XML, so A&B appears as A&amp;B in the output.
            jsonWriter.WritePropertyNameValue("Value", SecurityElement.Escape(Value));
            jsonWriter.WritePropertyNameValue("Checked", Checked);
            if (RequiresUpdate != null)
            {
                jsonWriter.WritePropertyNameValue("RequiresUpdate", RequiresUpdate);
            }
            jsonWriter.WriteEndObject();
        }
    }

    public class RequestDictionary : IExportable
    {
        /// <summary>
        /// When false, SetRequiresUpdate does nothing; Inflate always creates dictionaries with it
        /// false.
        /// </summary>
        private bool _checkRequiresUpdate = false;
        /// <summary>
        /// Keyed by entry value, so each value appears at most once; a null value as key throws
        /// from these dictionary calls.
        /// </summary>
        protected Dictionary<string, RequestDictionaryEntry> _entries =
            new Dictionary<string, RequestDictionaryEntry>();
        private string _name = "RequestDictionary";

        /// <summary>
        /// A null or empty name keeps the default element name RequestDictionary.
        /// </summary>
        public RequestDictionary(string name = "", bool checkRequiresUpdate = false)
        {
            if (!string.IsNullOrEmpty(name))
            {
                _name = name;
            }
            _checkRequiresUpdate = checkRequiresUpdate;
        }

        public bool ShouldCheckRequiresUpdate
        {
            get
            {
                return _checkRequiresUpdate;
            }
        }

        /// <summary>
        /// Returns true only for a present entry whose flag is explicitly true; missing entries and
        /// null flags both give false.
        /// </summary>
        public bool RequiresUpdate(string value)
        {
            if (!_entries.ContainsKey(value))
                return false;
            return (_entries[value].RequiresUpdate == true);
        }

        public void WriteText(StringBuilder stringBuilder)
        {
            stringBuilder.AppendLine(String.Format("Entry ct: {0}", _entries.Count));
        }

        /// <summary>
        /// For an existing value only Checked changes, and its RequiresUpdate flag is left as it
        /// was; a new value starts with a null flag.
        /// </summary>
        public void AddOrUpdateEntry(string value, bool isChecked)
        {
            if (_entries.ContainsKey(value))
                _entries[value].Checked = isChecked;
            else
                _entries.Add(value, new RequestDictionaryEntry()
                {
                    Value = value,
                    Checked = isChecked
                });
        }

        /// <summary>
        /// Removing a value that is not present does nothing.
        /// </summary>
        public void RemoveEntry(string value)
        {
            if (_entries.ContainsKey(value))
                _entries.Remove(value);
        }

        /// <summary>
        /// Ignores unknown values, and ignores every call on a dictionary built without checking.
        /// </summary>
        public void SetRequiresUpdate(string value, bool doUpdate)
        {
            if (!_checkRequiresUpdate)
            {
                return;
            }
            
            if (_entries.ContainsKey(value))
            {
                 _entries[value].RequiresUpdate = doUpdate;
            }
        }

        /// <summary>
        /// A value that is not in the dictionary reports as unchecked.
        /// </summary>
        public bool GetEntryCheckedState(string value)
        {
            if (!_entries.ContainsKey(value))
                return false;

            return _entries[value].Checked;
        }

        public IEnumerable<RequestDictionaryEntry> Entries
        {
            get
            {
                return _entries.Values;
            }
        }

        /// <summary>
        /// When a redaction interface is given nothing at all is written, so the dictionary appears
        /// only in unredacted XML; the entries themselves are always written without one.
        /// </summary>
        public void WriteXml(XmlWriter xmlWriter, IRedactionInterface redactionInterface)
        {
            if (redactionInterface != null)
                return;

            xmlWriter.WriteStartElement(_name);

            foreach (RequestDictionaryEntry entry in _entries.Values)
                entry.WriteXml(xmlWriter, null);

            xmlWriter.WriteEndElement();

        }

        /// <summary>
        /// Returns an empty string when a redaction interface is given, because WriteXml then
        /// writes nothing; the XML declaration is left out so the fragment can be embedded.
        /// </summary>
        public string ToXml(IRedactionInterface redactionInterface)
        {
            StringBuilder stringBuilder = new StringBuilder();
            XmlWriter xmlWriter = XmlWriter.Create(stringBuilder, new XmlWriterSettings() { OmitXmlDeclaration = true });
            WriteXml(xmlWriter, redactionInterface);
            xmlWriter.Close();

            return stringBuilder.ToString();
        }
        
        public string ToJson()
        {
            StringBuilder stringBuilder = new StringBuilder();
            using (StringWriter stringWriter = new StringWriter(stringBuilder))
            {
                using (JsonWriter jsonWriter = new JsonTextWriter(stringWriter))
                {
                    WriteJson(jsonWriter);
                }
            }
            return stringBuilder.ToString();
        }

        /// <summary>
        /// The element name becomes the dictionary name, so the dictionary is written back under
        /// the same element. Two entries with the same decoded value make Dictionary.Add throw
        /// ArgumentException.
        /// </summary>
        public static RequestDictionary Inflate(XmlNode node)
        {
            RequestDictionary rd =
                new RequestDictionary(node.Name, false);
            foreach (XmlNode child in node.SelectNodes("Entry"))
            {
                RequestDictionaryEntry entry = RequestDictionaryEntry.Inflate(child);
                rd._entries.Add(entry.Value, entry);
            }
            return rd;
        }

        public void WriteJson(Newtonsoft.Json.JsonWriter jsonWriter)
        {
            jsonWriter.WriteStartObject();
            jsonWriter.WritePropertyNameValue("Name", _name);
            jsonWriter.WritePropertyName("Entries");
            jsonWriter.WriteStartArray();
            foreach (var entry in _entries.Values)
            {
                entry.WriteJson(jsonWriter);
            }
            jsonWriter.WriteEndArray();
            jsonWriter.WriteEndObject();
        }
    }
}
