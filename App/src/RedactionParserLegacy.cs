using System.Collections.Generic;
using System.Linq;

namespace App
{
    /// <summary>
    /// Reads the legacy inline redaction format: space-separated words with tags, for example
    /// "seen by iREDACT_3REL_ON mr smith iREDACT_OFF today" (see Redacter.RedactFieldManual).
    /// A token starting "iREDACT_" opens a span, "iREDACT_OFF" or another "iREDACT_..._OFF" token
    /// closes it. Indices are into the tag-free text, words joined with single spaces.
    /// </summary>
    public class RedactionParserLegacy
    {
        private const string KTagPrefix = "iREDACT_";
        private const string KOffSuffix = "_OFF";

        public List<RedactionTag> Redactions { get; private set; } = new List<RedactionTag>();

        /// <summary>True when the spans cover every word of the text.</summary>
        public bool CompletelyRedacted { get; private set; }

        public void Load(string aTaggedText)
        {
            Redactions = new List<RedactionTag>();
            var words = new List<string>();
            var covered = new List<bool>();
            int length = 0;
            RedactionTag open = null;
            var openWords = new List<string>();

            foreach (string token in (aTaggedText ?? string.Empty).Split(new[] { ' ', '\t', '\r', '\n' }, System.StringSplitOptions.RemoveEmptyEntries))
            {
                if (token.StartsWith(KTagPrefix))
                {
                    bool off = token.EndsWith(KOffSuffix);
                    if (open != null)
                    {
                        Close(open, openWords, length, off ? token : null);
                        open = null;
                    }
                    if (!off)
                    {
                        open = new RedactionTag() { TagOn = token, StartIndex = length == 0 ? 0 : length + 1 };
                        openWords.Clear();
                    }
                    continue;
                }

                if (words.Count > 0)
                {
                    length++;
                }
                words.Add(token);
                covered.Add(open != null);
                length += token.Length;
                if (open != null)
                {
                    openWords.Add(token);
                }
            }

            if (open != null)
            {
                Close(open, openWords, length, null);
            }

            CompletelyRedacted = words.Count > 0 && covered.All(c => c);
        }

        private void Close(RedactionTag aTag, List<string> aWords, int aLength, string aTagOff)
        {
            if (aWords.Count == 0)
            {
                aTag.StartIndex = aLength;
            }
            aTag.EndIndex = aLength;
            aTag.TagOff = aTagOff ?? "iREDACT_OFF";
            aTag.Text = string.Join(" ", aWords);
            Redactions.Add(aTag);
        }
    }
}
