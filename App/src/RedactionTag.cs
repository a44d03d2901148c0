/*
 * Holds a tagged text span, with its start and end indexes and its on and off tags, and finds the
 * redaction dictionary it belongs to.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace App
{
    public class RedactionTag
    {
        public int StartIndex { get; set; }

        public int EndIndex { get; set; }

        public string TagOn { get; set; }

        public string TagOff { get; set; }

        public string Text { get; set; }

        /// <summary>
        /// Converts the redaction tag to a redaction dictionary
        /// </summary>
        /// <returns></returns>
        public RedactionDictionary GetDictionary(IEnumerable<RedactionDictionary> dictionaries)
        {
            // Only TagOn is compared, including a dictionary's default of its Tag plus "_ON". The
            // first match wins, or null if none matches.
            return dictionaries.Where((d) => d.TagOn == this.TagOn).FirstOrDefault();
        }

        public new string ToString()
        {
            return $"Text: {Text}, Start Index: {StartIndex}, End Index: {EndIndex}, TagOn: {TagOn}";
        }
    }
}
