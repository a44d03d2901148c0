/*
 * Records one redacted span of text by start and end index, along with who made it, when, whether
 * it is on, and the dictionary that produced it (none for manual ones). It writes itself as an XML
 * element or a JSON object. FromXml reads a redaction back but restores only the dictionary's
 * name. ConnectDictionary must then be called with the loaded dictionaries to relink the
 * Dictionary object, as RedactableValue.ConnectDictionaries does for each of its redactions.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using ExtractCore.Utility;
using Newtonsoft.Json;

namespace ExtractCore.Utility
{
    public class Redaction
    {
        #region public accessors

        public int StartIndex { get; set; }
        public int EndIndex { get; set; }
        /// <summary>
        /// Derived, not stored: a redaction from 5 to 12 has Length 7, and changing either index
        /// changes it.
        /// </summary>
        public int Length => EndIndex - StartIndex;
        public IRedactionDictionary Dictionary { get; set; }
        public bool Enabled { get; set; }
        public bool Manual { get; set; }
        public DateTime When { get; set; }
        public string Who { get; set; }
        /// <summary>
        /// Holds the dictionary name read by FromXml until ConnectDictionary finds the matching
        /// dictionary object.
        /// </summary>
        private string _dictionaryName { get; set; }

        #endregion

        #region Constructors

        //Create a new Redaction
        public Redaction(int startIndex, int endIndex, string user, IRedactionDictionary dictionary)
        {
            Enabled = true;
            StartIndex = startIndex;
            EndIndex = endIndex;
            When = DateTime.Now;
            Dictionary = dictionary;
            // A new redaction counts as manual exactly when it has no dictionary; Enabled starts
            // true and When is the local creation time.
            if (dictionary == null)
            {
                Manual = true;
            }
            Who = user;
        }

        //Restore a Redaction from an xml element
        private Redaction(int startIndex, int endIndex, string dictName, string user, DateTime when, bool enabled)
        {
            Enabled = enabled;
            StartIndex = startIndex;
            EndIndex = endIndex;
            // Only the name is kept; Dictionary stays null until ConnectDictionary runs, and
            // Manual stays false for FromXml to set afterwards.
            _dictionaryName = dictName;
            Who = user;
            When = when;
        }

        #endregion

        #region accessors

        // Returns a bool indicating whether the Redaction is applied or not
        public bool GetEnabled()
        {
            return Enabled;
        }

        // Returns the index of the last character of a Redaction
        public int GetEndIndex()
        {
            return EndIndex;
        }

        // Returns the number of characters in a Redaction
        public int GetLength()
        {
            return Length;
        }

        // Returns a boolean indicating whether the Redaction was created manually
        public bool IsManual()
        {
            return Manual;
        }

        // Returns the character used to redact this redaction eg 'X'
        public string GetRedactionCharacter()
        {
            // Dictionary must be set: manual redactions and restored ones not yet connected have
            // none.
            return Dictionary.GetRedactionChar();
        }

        // Returns the RedactionDictionary containing this Redaction
        public IRedactionDictionary GetRedactionDictionary()
        {
            return Dictionary;
        }

        // Returns the index of the first character of the Redaction
        public int GetStartIndex()
        {
            return StartIndex;
        }

        #endregion

        #region XML Output

        public string WriteJson(StringBuilder builder)
        {
            return string.Empty;
        }

        /*
        * Create a Json representation of a Redaction
        */
        public void WriteJson(JsonWriter writer)
        {
            writer.WriteStartObject();

            writer.WritePropertyNameValue("StartIndex", StartIndex);
            writer.WritePropertyNameValue("EndIndex", EndIndex);
            // Manual is written as a JSON boolean, while On is written as the string "True" or
            // "False".
            writer.WritePropertyNameValue("Manual", Manual);
            writer.WritePropertyNameValue("On", Enabled.ToString());
            // A redaction without a dictionary writes an empty Dict name, so after reloading it
            // matches no dictionary by name unless one has that empty name.
            writer.WritePropertyNameValue("Dict", Dictionary == null ? string.Empty : Dictionary.GetName());
            writer.WritePropertyNameValue("Who", Who);
            // When uses the sortable "s" pattern, which carries no time zone.
            writer.WritePropertyNameValue("When", When.ToString("s"));

            writer.WriteEndObject();
        }

        public string WriteXml(StringBuilder builder)
        {
            return string.Empty;
        }

        /*
        * Create an Xml representation of a Redaction
        */
        public void WriteXml(XmlWriter writer)
        {
            // Writes the capitalised attribute names that the second branch of FromXml reads back,
            // so renaming either side stops redactions from reloading.
            writer.WriteStartElement("Redaction");

            writer.WriteAttributeString("StartIndex", StartIndex.ToString());
            writer.WriteAttributeString("EndIndex", EndIndex.ToString());
            writer.WriteAttributeString("Manual", Manual.ToString());
            writer.WriteAttributeString("On", Enabled.ToString());
            writer.WriteAttributeString("Dict", Dictionary == null ? string.Empty : Dictionary.GetName());
            writer.WriteAttributeString("Who", Who);
            writer.WriteAttributeString("When", When.ToString("s"));

            writer.WriteEndElement();
        }

        #endregion

        #region Xml Input

        public void ConnectDictionary(List<IRedactionDictionary> dictionaries)
        {
            foreach (var d in dictionaries)
            {
                // Names are compared exactly; the first match wins, and with no match Dictionary
                // keeps its current value.
                if (d.GetName() == _dictionaryName)
                {
                    Dictionary = d;
                    break;
                }
            }
        }

        public static Redaction FromXml(XmlNode n)
        {
            // A null node gives null, which RedactableStringValue.FromXml skips instead of adding.
            if (n == null)
                return null;

            // Support for redactions saved with .NET
            if (Xml.HasAttribute(n, "start"))
            {
                // A lowercase start attribute selects the layout with lowercase names (start, end,
                // manual, on, dict, who, when). Otherwise the capitalised names written by
                // WriteXml are read.
                int startNet = Xml.TryGetAttributeInt(n, "start");
                int endNet = Xml.TryGetAttributeInt(n, "end");
                bool manual = Xml.TryGetAttributeBool(n, "manual");
                bool enabled = Xml.TryGetAttributeBool(n, "on");
                string dictionaryNet = Xml.TryGetAttributeValue(n, "dict");
                string userNet = Xml.TryGetAttributeValue(n, "who");
                DateTime dateNet = Xml.TryGetAttributeDate(n, "when");
                var redactionNet = new Redaction(startNet, endNet, dictionaryNet, userNet, dateNet, enabled);
                // Manual is set after construction because the restoring constructor does not take
                // it.
                redactionNet.Manual = manual;
                return redactionNet;
            }

            int start = Xml.TryGetAttributeInt(n, "StartIndex");
            int end = Xml.TryGetAttributeInt(n, "EndIndex");
            bool isManual = Xml.TryGetAttributeBool(n, "Manual");
            bool isEnabled = Xml.TryGetAttributeBool(n, "On");
            string dictionary = Xml.TryGetAttributeValue(n, "Dict");
            string user = Xml.TryGetAttributeValue(n, "Who");
            DateTime date = Xml.TryGetAttributeDate(n, "When");
            // The dictionary is restored only as a name, so the caller must run ConnectDictionary
            // before GetRedactionCharacter can work.
            var redaction = new Redaction(start, end, dictionary, user, date, isEnabled);
            redaction.Manual = isManual;
            return redaction;
        }

        #endregion
    }
}
