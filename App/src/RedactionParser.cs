using System;
using System.Linq;
using System.Net;
using App.WebService;
using ExtractCore.Utility;

namespace App
{
    public class RedactionParser
    {
        public RedactableStringValue Value { get; set; }

        private Redacter RedactionEngine { get; set; }

        public bool ComplianceMode { get; set; } = false;

        public bool CompletelyRedacted
        {
            get
            {
                // A value that is not included counts as fully redacted even when it has no
                // redaction spans.
                if (Value.Included == false)
                {
                    return true;
                }

                if (!Value.Redactions.Any())
                {
                    return false;
                }

                // For complex redaction, we need to ensure the total count is the length of the text block
                if (Value.Redactions.Count == 1 && Value.Redactions[0].GetLength() == Value.Value.Length)
                {
                    return true;
                }

                // Overlapping spans count each character once: the text is fully redacted only when
                // every character lies inside a span.
                if (Enumerable.Range(0, Value.Value.Length).All(i => Value.Redactions.Any(r => r.GetStartIndex() <= i && i < r.GetEndIndex())))
                {
                    return true;
                }

                return false;
            }
        }

        public bool IsEmpty
        {
            get
            {
                return string.IsNullOrEmpty(Value.Value);
            }
        }

        public RedactionParser(RedactableStringValue field, Redacter redacter)
        {
            this.Value = field;
            this.RedactionEngine = redacter;
        }

        /// <summary>
        /// Gets the redacted value format.
        /// </summary>
        /// <returns></returns>
        public string GetRedactedValueFormat()
        {
            if (Value == null)
            {
                throw new ArgumentException("Invalid value in redactionparser");
            }

            return "{0}";
        }

        /// <summary>
        /// Inserts the redaction markup into the text.
        /// </summary>
        /// <returns></returns>
        public string GetRedactedMarkup()
        {
            if (Value == null)
            {
                throw new ArgumentException("Invalid value in redactionparser");
            }

            if (string.IsNullOrEmpty(Value.Value))
            {
                return string.Empty; //Can not do anything to a null string
            }

            if (!Value.Redactions.Any())
            {
                return WebUtility.HtmlEncode(Value.Value); //No redactions
            }

            // Spans are inserted from the end of the text towards the start. Each insertion then
            // leaves earlier indices unchanged; working forwards would shift every later index.
            var orderedRedactions = Value.Redactions.OrderBy((r) => r.GetEndIndex()).Reverse();
            var result = Value.Value; //Clone the value so we do not modify the original value
            // The text from here on already holds its markup. A span that overlaps it is cut
            // short, so that spans never nest; one that lies wholly inside it is dropped.
            var markedFrom = result.Length;

            foreach (var redaction in orderedRedactions)
            {
                var endIndex = Math.Min(redaction.GetEndIndex(), markedFrom);
                if (redaction.GetStartIndex() >= endIndex)
                {
                    continue;
                }

                // The text is HTML-encoded piece by piece, each piece just before markup goes in
                // ahead of it. The closing tag goes in before the opening tag.
                result = EncodeRange(result, endIndex, markedFrom);
                result = result.Insert(endIndex, @"</span>");
                result = EncodeRange(result, redaction.GetStartIndex(), endIndex);
                markedFrom = redaction.GetStartIndex();
                var dictionary = redaction.GetRedactionDictionary();

                if (dictionary == null)
                {
                    // Spans with no dictionary get the fixed green class.
                    result = result.Insert(redaction.GetStartIndex(), @"<span class=""iREDACT_GREEN"">");
                }
                else
                {
                    var entry = dictionary.GetTag() as Tag;

                    // This assumes GetTag returns a Tag. Any other object, or null, makes entry
                    // null and throws here.
                    result = result.Insert(redaction.GetStartIndex(), @"<span style=""" + entry.ToCssStyle() + @""">");
                }
            }

            return EncodeRange(result, 0, markedFrom);
        }

        private static string EncodeRange(string text, int start, int end)
        {
            return text.Substring(0, start) + WebUtility.HtmlEncode(text.Substring(start, end - start)) + text.Substring(end);
        }
    }
}
