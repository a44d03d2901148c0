using System;
using System.Linq;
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

                // This sums every span length. Overlapping spans can add up to the text length
                // without covering all of it.
                var total = Value.Redactions.GetRange(0, Value.Redactions.Count).Sum(r => r.GetLength());
                if (total == Value.Value.Length)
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
                return Value.Value; //No redactions
            }

            // Spans are inserted from the end of the text towards the start. Each insertion then
            // leaves earlier indices unchanged; working forwards would shift every later index.
            var orderedRedactions = Value.Redactions.OrderBy((r) => r.GetEndIndex()).Reverse();
            var result = Value.Value; //Clone the value so we do not modify the original value

            foreach (var redaction in orderedRedactions)
            {
                // The closing tag goes in before the opening tag. For spans sharing an end index,
                // the later span's markup lands inside earlier ones.
                result = result.Insert(redaction.GetEndIndex(), @"</span>");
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

            return result;
        }
    }
}
