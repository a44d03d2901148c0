/*
 * Finds where dictionary terms occur in a text and records each occurrence as a span, in one of
 * three forms: Redaction objects added to a RedactableStringValue (Redact), RedactionResult
 * entries (GetRedactions), or start/end pairs (GetBasicRedactions). All three run the same scan.
 * Each stores the input as originalValue, walks every dictionary's entries hyphenated-first and
 * then longest-first, and repeatedly takes the first regex match whose start is not already
 * covered by a recorded span. A term whose text appears in the input but gains no new span is
 * added to MissedRedactions. Results live in fields, so each call overwrites the previous call's
 * results.
 */
using ExtractCore.Utility;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using static App.TripThread;
namespace App
{
    /// <summary>
    /// Discovers redactions and shows whether they occur and if they've been missed.
    /// </summary>
    public class MultiWordTextRedactor
    {
        List<string> redactions = new List<string>();
        List<string> missedRedactions = new List<string>();
        /// <summary>
        /// The text that every regex and substring check runs against; it is replaced at the start
        /// of each scan.
        /// </summary>
        private RedactableStringValue originalValue;
        /// <summary>
        /// Spans from GetBasicRedactions as (start, exclusive end) pairs; the scan also reads them
        /// so that later terms skip starts already covered.
        /// </summary>
        List<KeyValuePair<int, int>> indexRedactions = new List<KeyValuePair<int, int>>();
        /// <summary>
        /// Spans from GetRedactions; the scan reads them the same way to skip covered starts.
        /// </summary>
        List<RedactionResult> redactionRedactions = new List<RedactionResult>();

        public List<string> Redactions
        {
            get { return redactions; }
        }
        public List<string> MissedRedactions
        {
            get { return missedRedactions; }
        }
        public RedactableStringValue OriginalValue
        {
            get { return originalValue; }
        }
        public bool RedactionsOccured
        {
            get { return redactions.Count > 0; }
        }
        public bool RedactionsMissed
        {
            get { return missedRedactions.Count > 0; }
        }
        /// <summary>
        /// Redacts all words that are in the redaction dictionaries from the field value.
        /// </summary>
        public void Redact(RedactionDictionary dictionary, RedactableStringValue inputText, RedactionDictionary unredactionDictionary)
        {
            // Wraps the single dictionary in a list and runs the full scan with skipNames left
            // false.
            List<RedactionDictionary> dicts = new List<RedactionDictionary>();
            dicts.Add(dictionary);
            Redact(dicts, inputText, unredactionDictionary);
        }

        /// <summary>
        /// For each term in each given dictionary, redact all instances of that term within inputValue.
        /// </summary>
        public void Redact(IEnumerable<RedactionDictionary> dictionaries, RedactableStringValue inputValue, RedactionDictionary unredactionDictionary, bool skipNames = false)
        {
            // Spans are added to inputValue itself through AddRedaction, and inputValue is also
            // stored as originalValue, so the inside-redaction check sees each new span. The loop
            // depends on AddRedaction making the span appear in Redactions; otherwise the same
            // match would be found again. A value not marked Included is left untouched, and no
            // missed terms are reported for it.
            redactions.Clear();
            missedRedactions.Clear();
            originalValue = inputValue;
            if (!inputValue.Included)
                return;
            foreach (RedactionDictionary dictionary in dictionaries)
            {
                if (!skipNames || dictionary.Category != RedactionDictionaryCategory.Names)
                {
                    // The sort key puts hyphenated terms first, then longer terms before shorter
                    // ones, so longer spans are claimed before terms nested inside them. For
                    // example, '10-ship' scores 1000-7-1000 = -7, 'shipment' scores 992 and 'ship'
                    // scores 996, giving the order 10-ship, shipment, ship.
                    foreach (RedactionDictionaryEntry entry in dictionary.Contents.Values.OrderBy(i => 1000 - i.Value.Length - (i.Value.Contains('-') ? 1000 : 0)))
                    {
                        string redactedTerm = entry.Value;
                        bool redactionOccured = false;

                        while (true)
                        {
                            // The query is deferred, so Any and First each re-run the regex over
                            // the whole text. Matches come from the unchanged originalValue and
                            // only starts outside existing spans count, so each pass records the
                            // leftmost uncovered match and the loop ends when none remain.
                            IEnumerable<int> redactIndexes = WholeWordMatchIndexes(entry.CompiledValue).Where(
                                                             index => !IsIndexInsideRedaction(index));
                            if (!redactIndexes.Any())
                                break;

                            // Only the match's start position is used; the span's end comes from
                            // the length of the term's text, not the length the regex matched.
                            RedactTermAtIndex(inputValue, redactIndexes.First(), redactedTerm, dictionary);
                            redactionOccured = true;
                        }
                        // Presence is tested as a case-insensitive plain substring, not with the
                        // regex, so a term also counts as missed when its text lies inside a span
                        // already claimed. For example, after 'shipment' is redacted, 'ship' finds
                        // no uncovered match, yet its text is present, so 'ship' is listed as
                        // missed.
                        if (TokenPresentInOriginalString(redactedTerm) && !redactionOccured)
                        {
                            missedRedactions.Add(redactedTerm);
                        }
                    }
                }

            }

        }

        /// <summary>
        /// Runs the same scan as Redact but collects RedactionResult entries and leaves the text
        /// unchanged. There is no Included check. A null input returns an empty list and keeps the
        /// originalValue from the previous call.
        /// </summary>
        public List<RedactionResult> GetRedactions(IEnumerable<RedactionDictionary> dictionaries, string inputText, RedactionDictionary unredactionDictionary, bool skipNames = false)
        {
            redactions.Clear();
            missedRedactions.Clear();
            redactionRedactions = new List<RedactionResult>();

            if (inputText == null)
                return redactionRedactions;
            originalValue = new RedactableStringValue(inputText);
            // old refers to the same list object that the loop fills. The field is later rebound
            // to a sorted copy, but the caller still gets the entries in the order they were
            // found.
            List<RedactionResult> old = redactionRedactions;

            foreach (RedactionDictionary dictionary in dictionaries)
            {
                if (!skipNames || dictionary.Category != RedactionDictionaryCategory.Names)
                {
                    foreach (RedactionDictionaryEntry entry in dictionary.Contents.Values.OrderBy(i => 1000 - i.Value.Length - (i.Value.Contains('-') ? 1000 : 0)))
                    {
                        string redactedTerm = entry.Value;
                        bool redactionOccured = false;

                        while (true)
                        {
                            IEnumerable<int> redactIndexes = WholeWordMatchIndexes(entry.CompiledValue).Where(
                                                             index => !IsIndexInsideRedactionResult(index));
                            if (!redactIndexes.Any())
                                break;

                            redactionRedactions.Add(
                                new RedactionResult()
                                {
                                    Dictionary = dictionary,
                                    StartIndex = redactIndexes.First(),
                                    EndIndex = redactIndexes.First() + redactedTerm.Length
                                });

                            redactionOccured = true;
                        }
                        if (TokenPresentInOriginalString(redactedTerm) && !redactionOccured)
                        {
                            missedRedactions.Add(redactedTerm);
                        }
                    }
                }

            }
            redactionRedactions = redactionRedactions.OrderBy(a => a.StartIndex).ToList();
            //Return old to avoid ordering issues 
            return old;
        }
        /// <summary>
        /// Runs the same scan and returns bare (start, exclusive end) pairs sorted by start; the
        /// returned list is the object held in indexRedactions at that moment.
        /// </summary>
        public List<KeyValuePair<int, int>> GetBasicRedactions(IEnumerable<RedactionDictionary> dictionaries, string inputText, bool skipNames = false)
        {
            redactions.Clear();
            missedRedactions.Clear();
            indexRedactions = new List<KeyValuePair<int, int>>();
            originalValue = new RedactableStringValue(inputText);
            foreach (RedactionDictionary dictionary in dictionaries)
            {
                if (!skipNames || dictionary.Category != RedactionDictionaryCategory.Names)
                {
                    foreach (RedactionDictionaryEntry entry in dictionary.Contents.Values.OrderBy(i => 1000 - i.Value.Length - (i.Value.Contains('-') ? 1000 : 0)))
                    {
                        string redactedTerm = entry.Value;
                        bool redactionOccured = false;

                        while (true)
                        {
                            IEnumerable<int> redactIndexes = WholeWordMatchIndexes(entry.CompiledValue).Where(
                                                             index => !IsIndexInsideRedactionIndexes(index));
                            if (!redactIndexes.Any())
                                break;

                            indexRedactions.Add(new KeyValuePair<int, int>(redactIndexes.First(), redactIndexes.First() + redactedTerm.Length));

                            redactionOccured = true;
                        }
                        if (TokenPresentInOriginalString(redactedTerm) && !redactionOccured)
                        {
                            missedRedactions.Add(redactedTerm);
                        }
                    }
                }

            }
            indexRedactions = indexRedactions.OrderBy(a => a.Key).ToList();
            return indexRedactions;
        }

        private bool TokenPresentInOriginalString(string redactedTerm)
        {
            return originalValue.Value.IndexOf(redactedTerm, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>
        /// Replaces input[StartIndex, EndIndex) with RedactionLength copies of the first character
        /// of the dictionary's RedactionChar, so the output length can differ from the input. For
        /// example, 'call John now' with StartIndex 5, EndIndex 9, length 3 and '*' gives 'call ***
        /// now'. The indexes are positions in input, so when applying several results to one
        /// string, work from the highest StartIndex down once lengths can change.
        /// </summary>
        public static string RedactTextAtIndex(string input, RedactionResult result)
        {
            var strValue = input;

            var front = strValue.Substring(0, result.StartIndex);
            var back = strValue.Substring(result.EndIndex);
            return String.Format("{0}{1}{2}", front, "".PadRight(result.Dictionary.RedactionLength, result.Dictionary.RedactionChar[0]), back);
        }

        /// <summary>
        /// Records the span with the current user's name and the source dictionary; its end is the
        /// start plus the term's length.
        /// </summary>
        private void RedactTermAtIndex(RedactableStringValue value, int index, string redactedTerm, RedactionDictionary dictionary)
        {
            value.AddRedaction(new Redaction(index, index + redactedTerm.Length, OrgDetails.CurrentUser.Username, dictionary));
        }

        private bool IsIndexInsideRedactionResult(int index)
        {
            foreach (var rr in redactionRedactions)
            {
                if (index >= rr.StartIndex && index < rr.EndIndex)
                    return true;
            }
            return false;
        }

        private bool IsIndexInsideRedactionIndexes(int index)
        {
            foreach (var kvp in indexRedactions)
            {
                if (index >= kvp.Key && index < kvp.Value)
                    return true;
            }
            return false;
        }

        private bool IsIndexInsideRedaction(int index)
        {
            // Here the end index counts as inside a span (<=), while the RedactionResult and pair
            // checks use <.
            foreach (Redaction redaction in originalValue.Redactions)
            {
                if (index >= redaction.GetStartIndex()
                    && index <= redaction.GetEndIndex())
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Finds the indexes at which the redaction regex matches against the stored original value.
        /// <para>Note if the redaction is a regex that will match things like 10-ship that will match 10-shipment unless you specify boundaries around it e.g. ^10-shipment$ or \s10-shipment\s</para>
        /// <para>the latter version requires spaces at the ends so won't match 10-shipment at the start of a string</para>
        /// </summary>
        IEnumerable<int> WholeWordMatchIndexes(Regex redactionRegex)
        {
            // Returns the start position of each match in originalValue; Regex.Matches resumes
            // after each match, so overlapping occurrences are not reported.
            return redactionRegex.Matches(originalValue.Value).Cast<Match>().Select(x => x.Index);
        }

        IEnumerable<int> WholeWordMatchIndexes(Regex redactionRegex, RedactableStringValue field)
        {
            // Same as the overload above, but searches the given field's value instead of
            // originalValue.
            return redactionRegex.Matches(field.Value).Cast<Match>().Select(x => x.Index);
        }
    }

    /// <summary>
    /// A span found by GetRedactions, with StartIndex inclusive and EndIndex exclusive, plus the
    /// dictionary that supplies the replacement character and length.
    /// </summary>
    public class RedactionResult
    {
        public RedactionDictionary Dictionary;
        public int StartIndex;
        public int EndIndex;
    }
}
