/*
 * Redacts a patient's record, finds names in it and renders redacted values, using a keyed set of
 * redaction dictionaries. Populate rebuilds that set from the current request's or report's
 * definition, loads each dictionary and then adds the downloaded practice dictionary. Redact walks
 * every journal item through every applicable dictionary: code dictionaries exclude whole items,
 * while free-text dictionaries mark spans in the free text and terms. A second pass then excludes
 * uncoded items whose term matches an item excluded by code. InsurerRedacted later turns an item's
 * values into padding characters or HTML spans. Most methods read the request or report last
 * passed to SetCurrentRequest, so one of them must be set before Populate, Redact or any rendering
 * call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ExtractCore.Patient;
using System.Text.RegularExpressions;
using ExtractCore.Utility;
using System.Windows;
using System.Globalization;
using System.Net;

namespace App
{
    /// <summary>
    /// Holds at most one current source at a time, either a web request or an interactive report.
    /// The dictionary-applicability checks, the manual redaction character and length, and the
    /// patient lookups all read whichever source is set.
    /// </summary>
    public class Redacter : IRedactionInterface
    {
        /// <summary>
        /// Common-names dictionary, loaded once by RefreshNameDictionary and reused afterwards. It
        /// stays null until a load succeeds, so isTokenName and the name scans depend on that call
        /// having run.
        /// </summary>
        private RedactionDictionary iBaseNameDictionary;
        /// <summary>
        /// Set only by Populate and kept outside iRedactionDictionaries. It is passed as the third
        /// argument to every multi-word redaction call in this class.
        /// </summary>
        private RedactionDictionary iUnredactionDictionary;

        /// <summary>
        /// Keys under which Populate registers the user's find-and-redact dictionary, the
        /// unredaction list and the manual-redactions dictionary.
        /// </summary>
        public const string KRequestTempDictKey = "RequestTemp";
        public const string KUnredactionDictKey = "UnredactionDict";
        public const string KManualRedactionKey = "PracticeManual";

        /// <summary>
        /// When true, InsurerRedacted returns HTML: unredacted text is HTML-encoded, and redacted
        /// runs become styled span elements instead of padding characters.
        /// </summary>
        private bool iEnableHtmlRedact = false;

        /// <summary>
        /// Only stored here and returned through IsComplianceMode.
        /// </summary>
        private bool iEnableComplianceMode = false;

        public bool RemoveFullyRedacted { get; set; }
        /// <summary>
        /// Stored by SetIncludeUntickedAttackments and returned by
        /// ShouldIncludeUntickedAttachments.
        /// </summary>
        private bool iIncludeUntickedAttachments = false;

        public bool IsComplianceMode()
        {
            return iEnableComplianceMode;
        }

        /// <summary>
        /// Dictionary name to dictionary. Enumeration order decides which dictionary
        /// DictionaryForTerm returns. Populate clears and refills this map, and
        /// RefreshPracticeDictionary replaces the practice entry in it.
        /// </summary>
        private Dictionary<string, RedactionDictionary> iRedactionDictionaries = new Dictionary<string, RedactionDictionary>();

        /// <summary>
        /// Attachment-viewer highlight tags, cleared and rebuilt with three entries on each
        /// Populate.
        /// </summary>
        List<RedactionHighlight> iRedactionHighlights = new List<RedactionHighlight>();
        /// <summary>
        /// Public and not const, unlike the other keys. InsurerRedacted and
        /// RefreshPracticeDictionary both look the practice dictionary up through this field.
        /// </summary>
        public string KPracticeDictKey = "Practice";
        public const string KDictNameExcluded = "Excluded codes";
        public const string KDictNameSensitive = "Sensitive codes";
        public const string KDictNameThirdParty = "Third party references";
        public const string KDictNamePractice = "Practice dictionary";
        public const string KDictNamePracticePoL = "Practice entries";
        /// <summary>
        /// Ids of the items chosen by SetExcludedItems. IsCodeRemoved answers from this set, so it
        /// stays empty until SetExcludedItems runs.
        /// </summary>
        private HashSet<string> iExcludedItemIds = new HashSet<string>();
        /// <summary>
        /// Only one of these two is non-null at a time after either SetCurrentRequest overload, and
        /// Clear nulls both.
        /// </summary>
        private WebService.Request iCurrentRequest;
        private Reports.InteractiveReport iInteractiveReport;
        /// <summary>
        /// Static, so the unredaction counts are shared by every Redacter instance until
        /// ClearUnredactionCounts empties them.
        /// </summary>
        private static Dictionary<string, int> unredactedItems = new Dictionary<string, int>();

        /// <summary>
        /// One static redactor is shared by all instances. Its RedactionsOccured and
        /// RedactionsMissed flags describe only its most recent Redact call, so callers read them
        /// straight after each call.
        /// </summary>
        private static MultiWordTextRedactor multiWordRedactor = new MultiWordTextRedactor();
        private static readonly Regex alphaRegex = new Regex(@"[^a-zA-Z0-9: -]");
        private static Regex iReadcodeRegex = new Regex(@"\(([A-Za-z0-9.]{1,5})\)");
        private static string[] iTitles = new string[] { "MR", "MRS", "MISS", "MS", "MSTR", "MDM", "DR", "DOCTOR", "PROF", "PROFESSOR" };

        private TextInfo iTextInfo = null;

        public Redacter()
        {
            iTextInfo = CultureInfo.CurrentCulture.TextInfo;
        }

        /// <summary>
        /// Switches to request mode and drops any interactive report, so later lookups fall back
        /// only to this request.
        /// </summary>
        public void SetCurrentRequest(WebService.Request r)
        {
            iCurrentRequest = r;
            iInteractiveReport = null;
        }

        /// <summary>
        /// Switches to report mode and drops any request. Redact, SetExcludedItems and
        /// InsurerRedacted call iCurrentRequest members without a null check, so those need the
        /// request overload instead.
        /// </summary>
        public void SetCurrentRequest(Reports.InteractiveReport r)
        {
            iInteractiveReport = r;
            iCurrentRequest = null;
        }

        public void SetHtmlRedact(bool aEnable)
        {
            iEnableHtmlRedact = aEnable;
        }

        public void SetComplianceMode(bool aComplianceMode)
        {
            iEnableComplianceMode = aComplianceMode;
        }

        public void SetIncludeUntickedAttackments(bool value)
        {
            iIncludeUntickedAttachments = value;
        }

        /// <summary>
        /// The indexer throws KeyNotFoundException if Populate has not yet registered the temp
        /// dictionary.
        /// </summary>
        public RedactionDictionary TempDictionary
        {
            get
            {
                return iRedactionDictionaries[KRequestTempDictKey];
            }
        }

        /// <summary>
        /// A null list empties the temp dictionary. If Populate has not run and the key is absent,
        /// nothing happens.
        /// </summary>
        public void UpdateTempDictionary(IEnumerable<string> list)
        {
            if (list != null)
            {
                // Duplicate entries are dropped here, before the values are copied into the
                // HashSet that replaces the dictionary contents.
                list = list.Distinct();
            }

            if (iRedactionDictionaries.ContainsKey(KRequestTempDictKey))
            {
                if (list == null)
                {
                    iRedactionDictionaries[KRequestTempDictKey].SetContents(new HashSet<string>());
                }
                else
                {
                    iRedactionDictionaries[KRequestTempDictKey].SetContents(new HashSet<string>(list));
                }
            }
        }

        /// <summary>
        /// Does nothing before Populate has created the unredaction dictionary. A null list makes
        /// the HashSet constructor throw ArgumentNullException.
        /// </summary>
        public void UpdateUnredactionDictionary(IEnumerable<string> list)
        {
            if (iUnredactionDictionary == null)
            {
                return;
            }

            iUnredactionDictionary.SetContents(new HashSet<string>(list));
        }

        public RedactionDictionary UnredactionDictionary()
        {
            return iUnredactionDictionary;
        }

        public void ClearUnredactionCounts()
        {
            unredactedItems.Clear();
        }

        /// <summary>
        /// Total number of unredactions across all values, for example "A" added twice and "B" once
        /// gives 3.
        /// </summary>
        public int UnredactionCount
        {
            get
            {
                return unredactedItems.Sum(kv => kv.Value);
            }
        }

        /// <summary>
        /// Counts how many times each exact, case-sensitive value has been unredacted.
        /// </summary>
        public void AddUnredactedItem(string value)
        {
            if (unredactedItems.ContainsKey(value))
            {
                unredactedItems[value]++;
            }
            else
            {
                unredactedItems[value] = 1;
            }
        }

        /// <summary>
        /// Adds the purple "DummyNames" free-text dictionary only once. Later calls leave the first
        /// instance and its contents in place.
        /// </summary>
        public void AddDummyNameDict()
        {
            if (!iRedactionDictionaries.ContainsKey("DummyNames"))
            {
                var dictionary = new RedactionDictionary("DummyNames", "", "Names",
                                                                   RedactionDictionary.RedactionDictionaryType.Freetext, RedactionDictionaryCategory.Names, "iREDACT_NAME",
                                                                   GetManualRedactionChar(), GetManualRedactionLength());

                dictionary.Hidden = false;

                dictionary.RealTag = new WebService.Tag() { ForeColour = System.Drawing.Color.White, BackColour = System.Drawing.Color.Purple };
                dictionary.TagOn = "iREDACT_NAME";
                dictionary.TagOff = "iREDACT_OFF";

                iRedactionDictionaries.Add("DummyNames", dictionary);
            }
        }

        private Dictionary<string, Regex> iRegexCache = new Dictionary<string, Regex>();

        private IEnumerable<string> MatchRegex(string input, string regex)
        {
            try
            {
                var l = new List<string>();
                Regex r = null;
                if (iRegexCache.ContainsKey(regex))
                {
                    r = iRegexCache[regex];
                }
                else
                {
                    r = new Regex(regex);
                    iRegexCache[regex] = r;
                }
                MatchCollection mc = r.Matches(input);
                for (int i = 0; i < mc.Count; i++)
                {
                    for (int j = 1; j < mc[i].Groups.Count; j++)
                    {
                        for (int k = 0; k < mc[i].Groups[j].Captures.Count; k++)
                        {
                            l.Add(mc[i].Groups[j].Captures[k].Value);
                        }
                    }
                }
                return l;
            }
            catch
            {
                return new List<string>();
            }
        }

        /// <summary>
        /// Exposes the live map itself, so callers that change it change the state this class
        /// redacts with. The setter replaces the map without loading anything.
        /// </summary>
        public Dictionary<string, RedactionDictionary> RedactionDictionaries
        {
            get
            {
                return iRedactionDictionaries;
            }
            set
            {
                this.iRedactionDictionaries = value;
            }
        }

        /// <summary>
        /// Tests one code dictionary against one item and, on a match, excludes the whole item
        /// through the static RedactItem and returns true.
        /// </summary>
        public bool CheckRedactionCode(Item aItem, RedactionDictionary aDictionary)
        {
            // Medication items are never matched by code on this clinical system type.
            if (aItem is Medication && Config.ClinicalSystem() == Config.ClinicalSystemType.PCS)
            {
                return false;
            }

            // An entry with TimePeriod below 1 applies to items of any date. Otherwise it applies
            // only to items dated before its ActiveBeforeDate, so an item on or after that date is
            // left in.
            string code = aItem.Code.Value;

            // For SS1 read codes in free text advice fields
            if (Config.ClinicalSystem() == Config.ClinicalSystemType.SystmOne && String.IsNullOrEmpty(code) && aItem.Header.Value == "Comment")
            {
                // On this clinical system branch, comment items that have no code carry codes in
                // their free text. Each parenthesised run of one to five letters, digits or dots,
                // such as "(AB12.)" giving "AB12.", is looked up, and the first one passing the
                // date rule excludes the item.
                string freetext = aItem.FreeText.Value;
                MatchCollection matches = iReadcodeRegex.Matches(freetext);
                for (int i = 0; i < matches.Count; i++)
                {
                    string codeMatch = matches[i].Groups[1].Value;

                    RedactionDictionaryEntry entry1 = aDictionary.ContainsText(codeMatch);
                    if (entry1 != null)
                    {
                        if (entry1.TimePeriod < 1 || aItem.Date.Value < entry1.ActiveBeforeDate)
                        {
                            RedactItem(aItem, aDictionary);
                            return true;
                        }
                    }
                }
                return false;
            }

            else
            {
                // A null result from ContainsText means the code is not in the dictionary, and the
                // item is left untouched.
                RedactionDictionaryEntry entry = aDictionary.ContainsText(code);

                if (entry != null && (entry.TimePeriod < 1 || (aItem.Date.Value < entry.ActiveBeforeDate)))
                {
                    RedactItem(aItem, aDictionary);
                    return true;
                }
                return false;
            }
        }

        // attempt to sensibly redact a request item based on what the request and code dictionaries say
        // this assumes that code is redactable, so only run when this is true.
        public bool RedactItem(Item item)
        {
            Dictionary<RedactionDictionary, HashSet<string>> removalStringsPerDictionary = new Dictionary<RedactionDictionary, HashSet<string>>();

            removalStringsPerDictionary = iRedactionDictionaries.ToDictionary(x => x.Value, x => new HashSet<string>());

            // Items the request marks as additional information or as questions are never
            // processed here. Only their existing redaction state is reported back.
            if (iCurrentRequest != null && iCurrentRequest.IsAdditionalInfo(item))
            {
                return item.HasRedactions();
            }

            if (iCurrentRequest != null && iCurrentRequest.IsQuestion(item))
            {
                return item.HasRedactions();
            }

            // An item that already has redactions is not worked again, which keeps earlier manual
            // or automatic redactions exactly as they are.
            if (item.HasRedactions())
            {
                return true;
            }

            // State rules
            // =====================================
            // If included && not redacted then it passes through unredacted OK
            // However, if "included" by redaction is false then it is effectively "redacted out" and so we should process 
            //           the rules to see if it _should_ be redacted out or just unredacted (ie from the practice dictionary)

            foreach (RedactionDictionary dictionary in iRedactionDictionaries.Values)
            {
                // A dictionary is used when either the current request or the current interactive
                // report declares it applicable. With neither set, nothing is redacted.
                if (!((iCurrentRequest != null && iCurrentRequest.DictionaryApplicable(dictionary))
                    || (iInteractiveReport != null && iInteractiveReport.DictionaryApplicable(dictionary))))
                {
                    continue;
                }

                bool removalDictMatch = false;
                // Do code redactions first
                if (dictionary.IsCodeType)
                {
                    // A match against a code-removal dictionary also unticks attachments below, so
                    // they drop out of the exported bundle as well as being excluded.
                    if (CheckRedactionCode(item, dictionary))
                    {
                        if (dictionary.Type == RedactionDictionary.RedactionDictionaryType.CodeRemoval)
                        {
                            //SCRUB-268 - this affects attachments in the eDSAR bundle. 
                            //AttachmentTicked false is a health rule designed to stop these documents from appearing in the eDSAR document.
                            removalDictMatch = true;
                        }
                    }

                }
                else
                {
                    // Free-text dictionaries mark spans rather than excluding the item. Their
                    // boolean results are not needed, because the return value comes from
                    // HasRedactions afterwards.
                    RedactFreeText(item, dictionary);
                    RedactTerm(item, dictionary);
                    RedactExtraFields(item, dictionary);
                }

                if ((item is Attachment) && removalDictMatch)
                {
                    (item as Attachment).Ticked = false;
                }
            }

            ClearUpExtraFields(item);

            bool redactionsOccured = item.HasRedactions();

            return redactionsOccured;
        }

        /// <summary>
        /// Runs the full two-pass redaction of aRequest. It returns, for each free-text dictionary,
        /// the items it changed, together with the items skipped because they carry manual
        /// redactions.
        /// </summary>
        [LogData("Redacter.Redact")]
        public RedactionResults Redact(WebService.Request aRequest, bool aPracticeOnly = false, bool aClearFirst = false)
        {
            Logger.LogDebug("Started redaction");

            var redactedItems = new Dictionary<RedactionDictionary, HashSet<Item>>();
            var skippedManualItems = new HashSet<Item>();

            // A failed practice-dictionary download is only logged. Redaction continues with
            // whatever practice dictionary is already registered, if any.
            Status s = RefreshPracticeDictionary();

            if (!s.IsSuccess())
            {
                Logger.LogError("Refreshing practice dictionary failed on redaction: " + s.ToXml());
            }

            Logger.LogDebug(string.Format("Starting first loop, {0} items", aRequest.Patient.Journal.Count()));
            Dictionary<RedactionDictionary, HashSet<string>> removalStringsPerDictionary = new Dictionary<RedactionDictionary, HashSet<string>>();

            // One term set per dictionary, filled in the first pass with the terms of items that a
            // dictionary redacted while the item was excluded.
            removalStringsPerDictionary = iRedactionDictionaries.ToDictionary(x => x.Value, x => new HashSet<string>());

            Item redactionEntryItem = new Item();

            // Items that already have redactions are skipped unless aClearFirst is set, in which
            // case they are unredacted and worked again, except those with manual redactions,
            // which are skipped and reported. With aPracticeOnly, only the practice
            // dictionary runs and existing redactions are not cleared.
            foreach (Item item in aRequest.Patient.Journal.Dictionary().Values)
            {
                // Holds item.Included as read after the most recent code-dictionary check for this
                // item, and stays true before any code dictionary has run.
                bool included = true;

                // In practice-only mode existing redactions are kept, and the practice dictionary
                // runs on top of them.
                if (item.HasRedactions() && !aPracticeOnly)
                {
                    if (!aClearFirst)
                    {
                        continue;
                    }

                    // Only the term's redactions are inspected for manual ones. Manual redactions
                    // in other fields do not stop the clearing.
                    bool hasManual = item.Term.Redactions.Where(r => r.IsManual()).Any();

                    if (hasManual)
                    {
                        skippedManualItems.Add(item);
                        continue;
                    }

                    UnredactItem(item);
                }

                foreach (RedactionDictionary dictionary in iRedactionDictionaries.Values)
                {
                    // Applicability comes from the request set through SetCurrentRequest, not from
                    // aRequest, so that request must be set before calling.
                    if (!iCurrentRequest.DictionaryApplicable(dictionary))
                    {
                        continue;
                    }
                    bool removalDictMatch = false;
                    // With aPracticeOnly, only the dictionary named by KPracticeDictKey is
                    // applied, and all others are skipped.
                    if (!aPracticeOnly || dictionary.Name == KPracticeDictKey)
                    {
                        bool redacted;

                        // Do code redactions first
                        if (dictionary.IsCodeType)
                        {
                            redacted = CheckRedactionCode(item, dictionary);
                            // A matched code excludes the item, so its term is collected below for
                            // the second pass.
                            included = item.Included;

                            if (redacted)
                            {
                                if (dictionary.Type == RedactionDictionary.RedactionDictionaryType.CodeRemoval)
                                {
                                    //SCRUB-268 - this affects attachments in the eDSAR bundle. 
                                    //AttachmentTicked false is a health rule designed to stop these documents from appearing in the eDSAR document.
                                    removalDictMatch = true;
                                }
                            }
                        }
                        else
                        {
                            // The non-short-circuit | makes all three redactions run even after an
                            // earlier one has already matched.
                            redacted = RedactFreeText(item, dictionary) | RedactTerm(item, dictionary) | RedactExtraFields(item, dictionary);

                            if (redacted)
                            {
                                if (!redactedItems.ContainsKey(dictionary))
                                {
                                    redactedItems.Add(dictionary, new HashSet<Item>());
                                }

                                // HashSet.Add returns false on a duplicate rather than throwing,
                                // so the same item listed twice is recorded once.
                                try
                                {
                                    redactedItems[dictionary].Add(item);
                                }
                                catch
                                {
                                    // ignored
                                }
                            }
                        }

                        if ((item is Attachment) && removalDictMatch)
                        {
                            (item as Attachment).Ticked = false;
                        }

                        // Collects the term for the second pass. For example, a coded item with
                        // term "Example procedure" that was excluded by code queues that term
                        // under its dictionary.
                        if (redacted && !included)
                        {
                            removalStringsPerDictionary[dictionary].Add(item.Term.Value);
                        }
                    }
                }
                ClearUpExtraFields(item);
            }

            Logger.LogDebug("Starting second loop");
            // The second pass looks only at items with an empty code. Each one whose trimmed term
            // equals a queued term is excluded with that term's dictionary, so "Example procedure
            // " entered as plain text is excluded too.
            foreach (Item item in aRequest.Patient.Journal.Dictionary().Values.Where(x => x.Code.Value.Length < 1))
            {
                foreach (KeyValuePair<RedactionDictionary, HashSet<string>> removalStrings in removalStringsPerDictionary)
                {
                    RedactionDictionary dictionary = removalStrings.Key;

                    foreach (string valueToRemove in removalStrings.Value)
                    {
                        if (item.Term.Value.Trim() == valueToRemove.Trim())
                        {
                            RedactItem(item, dictionary);
                        }
                    }
                }
            }

            return new RedactionResults() { RedactedItems = redactedItems, SkippedManualItems = skippedManualItems };
        }

        /// <summary>
        /// Sets each consultation's inclusion from the location entries of a request dictionary,
        /// where a checked entry means the consultation is excluded. Any null argument makes the
        /// method return without doing anything.
        /// </summary>
        public void ReapplyLocationRedactions(Patient aPatient, WebService.RequestDictionary dictionary, Action<Item, bool> setIncludedFunc)
        {
            if (aPatient == null)
            {
                return;
            }

            if (dictionary == null)
            {
                return;
            }

            if (setIncludedFunc == null)
            {
                return;
            }


            foreach (Consultation consultation in aPatient.Consultations.Dictionary().Values)
            {
                // The entry key is "Location (LocationType)", or just the location when the type
                // is empty. A consultation with neither is skipped.
                string location = string.Format("{0} ({1})", consultation.Location, consultation.LocationType);
                if (String.IsNullOrEmpty(consultation.LocationType.Value))
                {
                    location = consultation.Location.Value;
                }

                if (string.IsNullOrEmpty(location))
                {
                    continue;
                }

                // Only call the closure if this is a location (ie entry value) that has been updated
                // This should stop the app freezing in large applications with many consultations and locations
                if (dictionary.ShouldCheckRequiresUpdate && !dictionary.RequiresUpdate(location))
                {
                    continue;
                }

                // The second argument is the new included state, so a checked entry passes false.
                setIncludedFunc(consultation, !dictionary.GetEntryCheckedState(location));
            }

            // The UI section will not call this back to flip the requiresUpdate bit, we must manually clear it here
            // (Note this assumes that this whole proceedure will happen in a single UI thread! If it is ever brought
            //  off that model then there is a possibility that this could remove the flags that it should)
            foreach (var entry in dictionary.Entries)
            {
                // Every entry's update flag is cleared after the loop, including entries skipped
                // above, so the next call only sees entries changed since this one.
                dictionary.SetRequiresUpdate(entry.Value, false);
            }
        }

        /// <summary>
        /// Applies a user-name dictionary to one item: a checked entry for the item's user hides
        /// that user field. Returns true when a field's inclusion was set.
        /// </summary>
        public bool ApplyUserRedaction(Item i, WebService.RequestDictionary dictionary)
        {
            if (i is Instruction)
            {
                Instruction j = i as Instruction;

                // Instructions are judged by their LastCompletedBy field instead of User, and
                // always report an update.
                if (dictionary.GetEntryCheckedState(j.LastCompletedBy.Value))
                {
                    j.LastCompletedBy.Included = false;
                }
                else
                {
                    j.LastCompletedBy.Included = true;
                }
                return true;
            }

            //here we have something that is not an instruction - just treat as user

            if (String.IsNullOrEmpty(i.User.Value))
            {
                // Items with no user, and fully redacted items other than consultations, are left
                // alone and report no update. This stops a user entry from bringing such fields
                // back into view.
                return false;
            }

            // if item is already redacted then ignore it from becoming unredacted - unless it's a consultation
            if (EntireItemRedacted(i) && !(i is Consultation))
            {
                return false;
            }

            if (dictionary.GetEntryCheckedState(i.User.Value))
            {
                i.User.Included = false;
            }
            else
            {
                i.User.Included = true;
            }

            return true;
        }

        /// <summary>
        /// Returns true if at least one journal item had a user field set, and false for a null
        /// patient or dictionary.
        /// </summary>
        public bool ReapplyUserRedactions(Patient aPatient, WebService.RequestDictionary dictionary)
        {
            if (aPatient == null || dictionary == null)
            {
                return false;
            }
            bool redactionsOccured = false;
            foreach (ExtractCore.Patient.Item i in aPatient.Journal.Dictionary().Values)
            {
                bool updated = ApplyUserRedaction(i, dictionary);

                if (updated)
                {
                    redactionsOccured = updated;
                }
            }
            return redactionsOccured;
        }

        /// <summary>
        /// Chooses the journal items to leave out entirely and stores their ids for IsCodeRemoved.
        /// It needs the current request for the applicability checks.
        /// </summary>
        public void SetExcludedItems(Patient aPatient, bool aAllowUnredacted = true, bool aRemoveFullyRedacted = false)
        {
            // Only code-removal dictionaries can force an exclusion here.
            var forcedExclusionDictionaries = from d in iRedactionDictionaries.Values where d.Type == RedactionDictionary.RedactionDictionaryType.CodeRemoval select d;
            var excludedItems = new HashSet<Item>();

            foreach (Item item in aPatient.Journal.SortedList())
            {
                //ticked attachments are never excluded here
                if (item is Attachment && ((Attachment)item).Ticked)
                {
                    // Ticked attachments are kept even when they are fully redacted or their code
                    // matches.
                    continue;
                }

                var entirelyRedacted = EntireItemRedacted(item);

                // With aRemoveFullyRedacted, any fully redacted item is excluded whatever its
                // code.
                if (aRemoveFullyRedacted && entirelyRedacted)
                {
                    excludedItems.Add(item);
                    continue;
                }

                foreach (RedactionDictionary dictionary in forcedExclusionDictionaries)
                {
                    if (!iCurrentRequest.DictionaryApplicable(dictionary))
                    {
                        continue;
                    }

                    // A matching code excludes the item when unredacted items are not allowed, or
                    // when the item is already fully redacted. With the default aAllowUnredacted
                    // of true, a matching item that still shows text stays in.
                    if (dictionary.ContainsText(item.Code.Value) != null && (!aAllowUnredacted || entirelyRedacted))
                    {
                        excludedItems.Add(item);
                        break;
                    }
                }
            }
            // Replaces the previous id set rather than adding to it.
            iExcludedItemIds = new HashSet<string>(excludedItems.Select(i => i.Id));
        }

        /// <summary>
        /// Looks the token up in upper case in the common-names dictionary, which must already be
        /// loaded.
        /// </summary>
        public bool isTokenName(string token)
        {
            return iBaseNameDictionary.ContainsText(token.ToUpper()) != null;
        }


        /// <summary>
        /// Strips leading and trailing non-alphanumeric characters and upper-cases the result. A
        /// token longer than three characters with no vowel found returns null, so it is dropped
        /// from name scans.
        /// </summary>
        public static string CleanToken(string token)
        {
            string after = token;
            bool hasVowel = false;
            char[] vowels = new char[] { 'a', 'e', 'i', 'o', 'u', 'y' };
            foreach (char c in token)
            {
                if (!Char.IsLetterOrDigit(c))
                {
                    // Trim(c) removes c only from the ends, so inner punctuation such as the
                    // hyphen in "Mary-Jane," survives, and that input gives "MARY-JANE".
                    after = after.Trim(c);
                }
                if (Char.IsLetter(c) && vowels.Contains(c))
                {
                    hasVowel = true;
                }
            }

            // The vowel check compares against lower-case letters only. An all-capitals token such
            // as "JONES" therefore counts no vowel, and being longer than three characters it
            // returns null.
            if (after.Length > 3 && !hasVowel)
            {
                return null;
            }

            return after.ToUpper();
        }


        /// <summary>
        /// Loads the common-names dictionary and registers it under "NicheNames" when the practice
        /// setting allows it, with true as the default. AddNameList later replaces that entry.
        /// </summary>
        public void PopulateNamesDictionary()
        {
            if (Config.Instance.GetBool(Config.CurrentPractice, ConfigKeys.RedactNamesDictionary, true))
            {
                RefreshNameDictionary();
                iRedactionDictionaries["NicheNames"] = iBaseNameDictionary;
            }
        }

        /// <summary>
        /// Returns the words of text found in the common-names dictionary, with upper-case, cleaned
        /// spelling and duplicates kept. A null text gives an empty list.
        /// </summary>
        public List<string> ScanNamesNiche(string text)
        {
            // Loads the dictionary only on the first call. If loading fails, the null checks below
            // let every token through unmatched.
            RefreshNameDictionary();

            List<string> niche = new List<string>();
            if (text == null)
            {
                return niche;
            }
            foreach (string token in text.Split(' '))
            {
                string cleanToken = CleanToken(token);

                if (cleanToken == null)
                {
                    continue;
                }

                // A hyphenated token matches only when its first two parts are both names, for
                // example "MARY-JANE" giving "MARY-JANE". Any parts after the second are ignored.
                if (cleanToken.Contains('-'))
                {
                    var subTokens = cleanToken.Split('-');
                    if (subTokens.Length >= 2)
                    {
                        if (iBaseNameDictionary != null &&
                            iBaseNameDictionary.Contents.ContainsKey(subTokens[0]) &&
                            iBaseNameDictionary.Contents.ContainsKey(subTokens[1]))
                        {
                            niche.Add(subTokens[0] + "-" + subTokens[1]);
                        }
                    }
                    else
                    {
                        if (iBaseNameDictionary != null &&
                            iBaseNameDictionary.Contents.ContainsKey(cleanToken))
                        {
                            niche.Add(cleanToken);
                        }
                    }
                }

                else
                {
                    if (iBaseNameDictionary != null &&
                        iBaseNameDictionary.Contents.ContainsKey(cleanToken))
                    {
                        niche.Add(cleanToken);
                    }
                }
            }
            return niche;
        }

        /// <summary>
        /// Scans the free text of every journal item in sorted order and returns the distinct names
        /// found, or an empty list when the names dictionary cannot be loaded.
        /// </summary>
        public List<string> ScanNamesNiche(WebService.Request request)
        {
            List<string> tokens = new List<string>();

            if (!RefreshNameDictionary())
            {
                return new List<string>();
            }

            foreach (Item item in request.Patient.Journal.SortedList())
            {
                tokens.AddRange(ScanNamesNiche(item.FreeText.Value));
            }

            return tokens.Distinct().ToList();
        }

        /// <summary>
        /// Answers from the id set built by the last SetExcludedItems call.
        /// </summary>
        public bool IsCodeRemoved(Item aItem)
        {
            return iExcludedItemIds.Contains(aItem.Id);
        }

        /// <summary>
        /// Wraps a value in on and off tags separated by spaces, for example "Jo" becomes "
        /// iREDACT_NAME Jo iREDACT_OFF". Null or empty input is returned unchanged.
        /// </summary>
        public static string RedactFieldManual(string original, string aOnTag, string aOffTag = "iREDACT_OFF")
        {
            if (String.IsNullOrEmpty(original))
            {
                return original;
            }

            return " " + aOnTag + " " + original + " " + aOffTag;
        }

        /// <summary>
        /// Excludes the whole item and records the dictionary's Filename. InsurerRedacted later
        /// looks that Filename up to choose the colour and name of the span.
        /// </summary>
        public static void RedactItem(Item aItem, RedactionDictionary dict)
        {
            aItem.Included = false;
            aItem.DictName = dict.Filename;
        }

        /// <summary>
        /// Brings the item back and removes all of its span redactions, manual ones included.
        /// </summary>
        public static void UnredactItem(Item aItem)
        {
            aItem.Included = true;
            aItem.ClearRedactions();
        }

        /// <summary>
        /// Runs every applicable dictionary over the item's free text. Returns true if any of them
        /// redacted something.
        /// </summary>
        public bool RedactFreeText(Item aItem)
        {
            bool Changed = false;

            foreach (RedactionDictionary dictionary in iRedactionDictionaries.Values)
            {
                if ((iCurrentRequest != null && iCurrentRequest.DictionaryApplicable(dictionary))
                  || (iInteractiveReport != null && iInteractiveReport.DictionaryApplicable(dictionary)))
                {
                    Changed |= RedactFreeText(aItem, dictionary);
                }
            }

            return Changed;
        }

        /// <summary>
        /// Only free-text dictionaries act on the FreeText field, and any other type returns false
        /// at once.
        /// </summary>
        public bool RedactFreeText(Item item, RedactionDictionary dictionary)
        {
            if (!dictionary.IsFreetextType)
            {
                return false;
            }

            multiWordRedactor.Redact(dictionary, item.FreeText, iUnredactionDictionary);
            return multiWordRedactor.RedactionsOccured;
        }

        public void ClearUpExtraFields(Item aItem)
        {
        }

        public bool RedactExtraFields(Item aItem, RedactionDictionary aDictionary)
        {
            bool Changed = false;
            return Changed;
        }

        /// <summary>
        /// Unlike RedactFreeText, this overload does not check applicability, so every registered
        /// dictionary is applied to the term.
        /// </summary>
        public bool RedactTerm(Item aItem)
        {
            bool Changed = false;
            foreach (RedactionDictionary dictionary in iRedactionDictionaries.Values)
            {
                Changed |= RedactTerm(aItem, dictionary);
            }

            return Changed;
        }

        /// <summary>
        /// Redacts a plain string using the dictionaries applicable to the current interactive
        /// report, which must be set.
        /// </summary>
        public string ApplyTextRedactions(string text)
        {
            string returned = text;
            var dictList = iRedactionDictionaries.Where(kv => iInteractiveReport.DictionaryApplicable(kv.Value));

            List<RedactionDictionary> liDic = new List<RedactionDictionary>();
            foreach (var dict in dictList)
            {
                liDic.Add(dict.Value);
            }

            // Spans are sorted by start index and then replaced from last to first. A replacement
            // can change the string's length, so going backwards keeps the earlier start indices
            // valid: with spans at 2 and 10, index 10 is rewritten first, and index 2 still points
            // at the same text.
            var redactions = multiWordRedactor.GetRedactions(liDic, text, iUnredactionDictionary).OrderBy(r => r.StartIndex);

            for (int i = redactions.Count() - 1; i >= 0; i--)
            {
                returned = MultiWordTextRedactor.RedactTextAtIndex(returned, redactions.ElementAt(i));
            }

            return returned;
        }

        //This is used in our batch JSON service locator
        public List<RedactionResult> GetRedactions(string text, HashSet<RedactionDictionaryCategory> dictionaryCategories)
        {
            // Uses every registered dictionary whose category is in the requested set, without any
            // request or report applicability check.
            var dictList = iRedactionDictionaries.Where(kv => dictionaryCategories.Contains(kv.Value.Category));
            List<RedactionDictionary> liDic = new List<RedactionDictionary>();
            foreach (var dict in dictList)
            {
                liDic.Add(dict.Value);
            }

            return multiWordRedactor.GetRedactions(liDic, text, iUnredactionDictionary);
        }

        /// <summary>
        /// Returns index pairs from the redactor's basic search over the dictionaries in the chosen
        /// categories. Unlike GetRedactions, the unredaction dictionary is not passed.
        /// </summary>
        [Obsolete]
        public List<KeyValuePair<int, int>> GetTextRedactions(string text, HashSet<RedactionDictionaryCategory> dictionaryCategories)
        {
            var dictList = iRedactionDictionaries.Where(kv => dictionaryCategories.Contains(kv.Value.Category));
            List<RedactionDictionary> liDic = new List<RedactionDictionary>();
            foreach (var dict in dictList)
            {
                liDic.Add(dict.Value);
            }

            return multiWordRedactor.GetBasicRedactions(liDic, text);
        }

        /// <summary>
        /// Redacts the item's Term and then its TermIdTerm with one dictionary, logging any
        /// redactions the redactor reports as missed. FreetextNoTerm dictionaries never touch
        /// terms.
        /// </summary>
        [LogData("RedactTerm")]
        public bool RedactTerm(Item aItem, RedactionDictionary aDictionary)
        {
            if (aDictionary.Type == RedactionDictionary.RedactionDictionaryType.FreetextNoTerm)
            {
                return false;
            }

            bool redacted = false;

            multiWordRedactor.Redact(aDictionary, aItem.Term, iUnredactionDictionary);

            if (multiWordRedactor.RedactionsMissed)
            {
                Logger.LogDebug(string.Format("Redactions missed: {0}", multiWordRedactor.MissedRedactions.Count));

                Logger.LogDebug("Redactions missed for text: " + aItem.Term);
                Logger.LogDebug("Redactions missed: " + string.Join(", ", multiWordRedactor.MissedRedactions.ToArray()));
            }

            multiWordRedactor.Redact(aDictionary, aItem.TermIdTerm, iUnredactionDictionary);

            if (multiWordRedactor.RedactionsMissed)
            {
                Logger.LogDebug("Redactions missed for text: " + aItem.TermIdTerm);
                Logger.LogDebug("Redactions missed: " + string.Join(", ", multiWordRedactor.MissedRedactions.ToArray()));
            }
            if (multiWordRedactor.RedactionsOccured)
            {
                redacted = true;
            }

            return redacted;
        }

        /// <summary>
        /// True only when the whole text equals the patient's first name, ignoring case. Without a
        /// request it reads the interactive report's patient, which must then be set.
        /// </summary>
        public bool ContainsPatientFirstName(String aText)
        {
            if (iCurrentRequest != null)
            {
                return String.Equals(iCurrentRequest.Patient.Firstname.Value, aText, StringComparison.InvariantCultureIgnoreCase);
            }
            else
            {
                return String.Equals(iInteractiveReport.Patient.Firstname.Value, aText, StringComparison.InvariantCultureIgnoreCase);
            }
        }

        public bool ContainsPatientLastName(String aText)
        {
            if (iCurrentRequest != null)
            {
                return String.Equals(iCurrentRequest.Patient.Surname.Value, aText, StringComparison.InvariantCultureIgnoreCase);
            }
            else
            {
                return String.Equals(iInteractiveReport.Patient.Surname.Value, aText, StringComparison.InvariantCultureIgnoreCase);
            }
        }

        /// <summary>
        /// Returns the first dictionary, in map order, that contains the text, or null when none
        /// does.
        /// </summary>
        public RedactionDictionary DictionaryForTerm(String aText)
        {
            return iRedactionDictionaries.Values.Where(dict => dict.ContainsText(aText) != null).FirstOrDefault();
        }

        public bool EntireItemRedacted(Item aItem)
        {
            return EntireItemRedactedStatic(aItem);
        }

        // These are all AFTER redaction we are checking for redacted items.

        public static bool EntireItemRedactedStatic(Item aItem, bool manualOnly = false)
        {
            return aItem.FullyRedacted();
        }

        /// <summary>
        /// Start is inclusive and end exclusive. Where redactions overlap, the first one in the
        /// sequence wins.
        /// </summary>
        private Redaction IsIndexInsideRedaction(IEnumerable<Redaction> redactions, int i)
        {
            foreach (Redaction redaction in redactions)
            {
                if (i >= redaction.GetStartIndex() && i < redaction.GetEndIndex())
                {
                    return redaction;
                }
            }
            return null;
        }

        /// <summary>
        /// One run of consecutive characters that share the same redaction, or that share having
        /// none.
        /// </summary>
        private class RedactionPart
        {
            public string Value;
            public Redaction Redaction;
        }

        /// <summary>
        /// Renders a string value for output. A wholly excluded item, or an item in an excluded
        /// consultation, is replaced as a whole. Otherwise each redacted run is replaced on its
        /// own, and unredacted text passes through, HTML-encoded in HTML mode.
        /// </summary>
        public string InsurerRedacted(RedactableStringValue highlighted, Item item)
        {
            if (item != null)
            {
                if (!item.Included)
                {
                    if (iEnableHtmlRedact)
                    {
                        RedactionDictionary dictionary = null;

                        // The practice and manual markers both map to the practice dictionary. Any
                        // other name is matched against dictionary Filenames, with the practice
                        // dictionary as fallback, which throws if Populate has not registered it.
                        if (item.DictName == "Practice" || item.DictName == KManualRedactionKey)
                        {
                            dictionary = iRedactionDictionaries[KPracticeDictKey];
                        }
                        else
                        {
                            dictionary = iRedactionDictionaries.Values.Where(d => d.Filename == item.DictName).FirstOrDefault();
                            if (dictionary == null)
                            {
                                dictionary = iRedactionDictionaries[KPracticeDictKey];
                            }
                        }

                        return GetRedactedPaddedString(dictionary, highlighted.Value);
                    }

                    return GetPaddedString(GetManualRedactionChar(), GetManualRedactionLength(), highlighted.Value.Length);
                }

                // Needs the current request's patient to find the enclosing consultation.
                Consultation parentConsultation = item.FindParent(iCurrentRequest.Patient);

                if (parentConsultation != null && !parentConsultation.Included)
                {
                    if (iEnableHtmlRedact)
                    {
                        RedactionDictionary dictionary = null;
                        if (item.DictName == "Practice" || item.DictName == KManualRedactionKey)
                        {
                            dictionary = iRedactionDictionaries[KPracticeDictKey];
                        }
                        else
                        {
                            dictionary = iRedactionDictionaries.Values.Where(d => d.Filename == item.DictName).FirstOrDefault();
                            if (dictionary == null)
                            {
                                dictionary = iRedactionDictionaries[KPracticeDictKey];
                            }
                        }

                        return GetRedactedPaddedString(dictionary, highlighted.Value);
                    }

                    return GetPaddedString(GetManualRedactionChar(), GetManualRedactionLength(), highlighted.Value.Length);

                }
            }

            if (!highlighted.HasRedactions)
            {
                if (iEnableHtmlRedact)
                {
                    return WebUtility.HtmlEncode(highlighted.Value);
                }
                return highlighted.Value;
            }

            // The value is split into runs. For "Call John now" with one redaction covering
            // indices 5 to 8, the runs are "Call " with none, "John" with the redaction, and "
            // now" with none.
            var redactions = highlighted.Redactions;
            List<RedactionPart> redactionParts = new List<RedactionPart>();
            Redaction currentRedaction = null;

            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < highlighted.Value.Length; i++)
            {
                Redaction redaction = IsIndexInsideRedaction(redactions, i);
                // When index 0 is already redacted, the first run added is an empty string with no
                // redaction, and it appends nothing.
                if (redaction != currentRedaction)
                {
                    redactionParts.Add(new RedactionPart { Value = sb.ToString(), Redaction = currentRedaction });
                    currentRedaction = redaction;
                    sb.Clear();
                    sb.Append(highlighted.Value[i]);
                }
                else
                {
                    sb.Append(highlighted.Value[i]);
                }
            }
            //Add onto the end of the stringbuilder
            if (sb.Length > 0)
            {
                redactionParts.Add(new RedactionPart { Value = sb.ToString(), Redaction = currentRedaction });
            }

            StringBuilder redactionBuilder = new StringBuilder();
            string manualRedactionChar = GetManualRedactionChar();
            int manualRedactionLength = GetManualRedactionLength();

            // Without HTML, manual redactions and those without a dictionary use the request's
            // manual character and length. Dictionary redactions use the dictionary's own
            // character, with either its fixed length or the redaction's own length.
            foreach (RedactionPart part in redactionParts)
            {
                if (part.Redaction == null)
                {
                    redactionBuilder.Append(iEnableHtmlRedact ? WebUtility.HtmlEncode(part.Value) : part.Value);
                }
                else if (iEnableHtmlRedact)
                {
                    redactionBuilder.Append(GetRedactedWithSpan(part, iRedactionDictionaries.Values.ToList()));
                }
                else
                {
                    if (part.Redaction.IsManual() || part.Redaction.Dictionary == null)
                    {
                        redactionBuilder.Append(GetPaddedString(manualRedactionChar, manualRedactionLength, part.Value.Length));
                    }
                    else
                    {
                        IRedactionDictionary dictionary = part.Redaction.GetRedactionDictionary();

                        if (dictionary.FixedRedactionLengthRedaction())
                        {
                            redactionBuilder.Append(GetPaddedString(dictionary.GetRedactionChar(), dictionary.GetRedactionLength(), part.Value.Length));
                        }
                        else
                        {
                            redactionBuilder.Append(GetPaddedString(dictionary.GetRedactionChar(), part.Redaction.GetLength(), part.Value.Length));
                        }
                    }
                }
            }
            return redactionBuilder.ToString();
        }

        /// <summary>
        /// Rebuilds the "NicheNames" dictionary from the names that also appear in niche, replacing
        /// any existing entry. Lookups are exact, so only upper-case names match. Any exception
        /// leaves the previous dictionary in place.
        /// </summary>
        public void AddNameList(List<string> names, List<String> niche)
        {
            try
            {
                int length = 0;

                // A length of 0 means each redaction keeps the length of the text it replaces.
                if (iCurrentRequest != null && iCurrentRequest.Definition != null)
                {
                    length = iCurrentRequest.Definition.BuiltinDictionaryOverrideLength;
                }

                var dictionary = new RedactionDictionary("NicheNames", "", "Names",
                                                                         RedactionDictionary.RedactionDictionaryType.Freetext, RedactionDictionaryCategory.Names, "iREDACT_NAME",
                                                                         GetManualRedactionChar(), length);


                dictionary.RealTag = new WebService.Tag() { ForeColour = System.Drawing.Color.White, BackColour = System.Drawing.Color.Purple };
                dictionary.TagOn = "iREDACT_NAME";
                dictionary.TagOff = "iREDACT_OFF";


                dictionary.Hidden = false;

                // A name that is in niche but already in the dictionary is not added twice.
                foreach (string s in names)
                {
                    var entry = new RedactionDictionaryEntry(s);

                    //SCRUB - ALL names here are uppercase, so the contains of the dictionary works in uppercase right now anyway - (ie you cant add a name with lowercase characters as they wont match)
                    if (niche.Contains(s) && !dictionary.Contents.ContainsKey(entry.Value))
                    {
                        dictionary.Contents.Add(entry.Value, entry);
                    }
                }

                if (iRedactionDictionaries.ContainsKey("NicheNames"))
                {
                    iRedactionDictionaries["NicheNames"] = dictionary;
                }
                else
                {
                    iRedactionDictionaries.Add("NicheNames", dictionary);
                }
            }
            catch { }
        }

        private bool IsTitle(string word)
        {
            return iTitles.Contains(word.ToUpper());
        }

        private bool IsProperNoun(string word)
        {
            if (word == null)
            {
                return false;
            }

            word = word.Trim().Replace("'\"-", "");
            if (word.Length < 1)
            {
                return false;
            }

            bool firstCapital = false;
            if (Char.IsUpper(word[0]))
            {
                firstCapital = true;
            }

            bool lowercase = true;
            for (int i = 1; i < word.Length; i++)
            {
                if (!Char.IsLower(word[i]))
                {
                    lowercase = false;
                }
            }

            return (firstCapital && lowercase);
        }

        public void ClearNameList()
        {
            iRedactionDictionaries.Remove("Names");
        }

        /// <summary>
        /// Uses the request's definition first, then the report's, and otherwise 0, which
        /// GetPaddedString treats as "same length as the original".
        /// </summary>
        private int GetManualRedactionLength()
        {
            int length = 0;

            if (iCurrentRequest != null && iCurrentRequest.Definition != null)
            {
                length = iCurrentRequest.Definition.BuiltinDictionaryOverrideLength;
            }
            else if (iInteractiveReport != null && iInteractiveReport.Definition != null)
            {
                length = iInteractiveReport.Definition.BuiltinDictionaryOverrideLength;
            }

            return length;
        }

        /// <summary>
        /// Falls back to "*" when neither a request nor a report with a definition is set.
        /// </summary>
        private string GetManualRedactionChar()
        {
            string redactionChar = "*";

            if (iCurrentRequest != null && iCurrentRequest.Definition != null)
            {
                redactionChar = iCurrentRequest.Definition.ManualRedactionCharacter;
            }
            else if (iInteractiveReport != null && iInteractiveReport.Definition != null)
            {
                redactionChar = iInteractiveReport.Definition.ManualRedactionCharacter;
            }

            return redactionChar;
        }

        /// <summary>
        /// Returns true at once when the names dictionary is already loaded. On failure the field
        /// stays null, so the next call tries the load again.
        /// </summary>
        public bool RefreshNameDictionary()
        {
            if (iBaseNameDictionary != null)
            {
                return true;
            }
            try
            {
                var dictionary = new RedactionDictionary("Names", "names.txt", "Common Names",
                                                                   RedactionDictionary.RedactionDictionaryType.Freetext, RedactionDictionaryCategory.Names, "iREDACT_3REL",
                                                                    GetManualRedactionChar(), GetManualRedactionLength());
                dictionary.RealTag = new WebService.Tag() { ForeColour = System.Drawing.Color.Black, BackColour = System.Drawing.Color.Yellow };
                dictionary.TagOn = "iREDACT_3REL";
                dictionary.TagOff = "iREDACT_OFF";
                dictionary.Hidden = true;

                // Populate loads the entries from names.txt. The dictionary is stored only after
                // that succeeds, so a failed load never leaves a half-built dictionary behind.
                dictionary.Populate(false, false);
                iBaseNameDictionary = dictionary;
                return true;
            }
            catch (Exception e)
            {
                RLog.Log("Exception downloading name dictionary.");
                RLog.Log(e.ToString());
                return false;
            }
        }

        public void Clear()
        {
            iCurrentRequest = null;
            iInteractiveReport = null;
        }

        /// <summary>
        /// Downloads the current practice's dictionary and registers its distinct entry values
        /// under KPracticeDictKey, replacing any earlier one. On a failed download it returns that
        /// status and leaves the registered dictionary unchanged.
        /// </summary>
        [LogData("RefreshPracticeDictionary")]
        public Status RefreshPracticeDictionary()
        {
            HashSet<string> hs = new HashSet<string>();
            Logger.LogDebug("Downloading");
            Status s = MainDlg.CurrentPracticeDictionary().GetDictionary(out Dictionary<string, WebService.RequestDictionaryEntry> d, false);

            if (!s.IsSuccess())
            {
                return s;
            }

            Logger.LogDebug("Prepping contents");
            // Only entry values are kept. Entries with equal values collapse into one.
            foreach (KeyValuePair<string, WebService.RequestDictionaryEntry> kv in d)
            {
                if (!hs.Contains(kv.Value.Value))
                {
                    hs.Add(kv.Value.Value);
                }
            }

            Logger.LogDebug("Setting name");
            WebService.ReportDefinition definition = null;
            if (iCurrentRequest != null)
            {
                definition = iCurrentRequest.Definition;
            }
            else if (iInteractiveReport != null)
            {
                definition = iInteractiveReport.Definition;
            }
            string Name = KDictNamePractice;
            // Plan-of-life style reports label the dictionary "Practice entries" instead of
            // "Practice dictionary". Only the display name changes.
            if (definition != null && definition.IsPolReport)
            {
                Name = KDictNamePracticePoL;
            }

            Logger.LogDebug("Setting override name");
            int length = 0;
            // Uses the definition of the request or report, if any. Only a positive override length
            // is used; anything else leaves 0, meaning the original length.
            if (definition != null && definition.BuiltinDictionaryOverrideLength > 0)
            {
                length = definition.BuiltinDictionaryOverrideLength;
            }

            Logger.LogDebug("Creating dictionary");
            RedactionDictionary dictionary = new RedactionDictionary(KPracticeDictKey,
                                                                                "",
                                                                                Name,
                                                                                RedactionDictionary.RedactionDictionaryType.Freetext, RedactionDictionaryCategory.PracticeDictionary, "iREDACT_DICT_GREEN",
                                                                                GetManualRedactionChar(),
                                                                                length
                                                                                );

            Logger.LogDebug("Setting actual contents");
            dictionary.SetContents(hs);
            dictionary.TagOff = "iREDACT_OFF";
            //HTML REDACTION ONLY
            dictionary.RealTag = new WebService.Tag() { BackColour = System.Drawing.Color.FromArgb(00, 129, 00), ForeColour = System.Drawing.Color.White };

            //Replace the value of the practice dictionary.  
            Logger.LogDebug("Registering dictionary with redacter");
            // Remove followed by Add replaces the dictionary while keeping the same map object, so
            // holders of that map, such as StringToXamlConverter, see the new one.
            if (iRedactionDictionaries.ContainsKey(KPracticeDictKey))
            {
                iRedactionDictionaries.Remove(KPracticeDictKey);
            }
            iRedactionDictionaries.Add(KPracticeDictKey, dictionary);

            Logger.LogDebug("Success");
            return Status.SuccessStatus();
        }

        /// <summary>
        /// Rebuilds all dictionaries for the current request or report, whose definition must be
        /// present. The built-in or overriding dictionaries come first, then manual, temp and
        /// unredaction dictionaries, highlights, loading of every dictionary and finally the
        /// practice dictionary.
        /// </summary>
        [LogData("Redacter.Populate")]
        public Status Populate()
        {
            WebService.ReportDefinition d = null;
            if (iCurrentRequest != null)
            {
                d = iCurrentRequest.Definition;
            }
            else if (iInteractiveReport != null)
            {
                d = iInteractiveReport.Definition;
            }

            // Clears first, so a failed Populate leaves only the dictionaries added before the
            // failure.
            iRedactionDictionaries.Clear();

            // Without overrides, three built-in dictionaries are used: two code dictionaries that
            // exclude whole items, marked with "+" and "#", and one free-text relationships
            // dictionary marked with "*".
            if (!d.RedactionsOverridden)
            {
                //Unlike the other (custom) dictionaries, the practice dictionary only is populated when we have requests definition available
                RedactionDictionary exclusionsDictionary = new RedactionDictionary("Exclusions",
                                                                           "exclusions.txt",
                                                                            KDictNameExcluded,
                                                                           RedactionDictionary.RedactionDictionaryType.Code, RedactionDictionaryCategory.Sensitive, "iREDACT_EXCL", "+", 0);

                exclusionsDictionary.RealTag = new WebService.Tag() { ForeColour = System.Drawing.Color.White, BackColour = System.Drawing.Color.Red };
                exclusionsDictionary.TagOn = "iREDACT_EXCL";
                exclusionsDictionary.TagOff = "iREDACT_OFF";
                exclusionsDictionary.Hidden = false;


                RedactionDictionary thirdPartyExclusionsDictionary = new RedactionDictionary("ThirdPartyCodes",
                                                                             "3rdPartyCodes.txt",
                                                                              KDictNameSensitive,
                                                                             RedactionDictionary.RedactionDictionaryType.Code, RedactionDictionaryCategory.Sensitive, "iREDACT_3RC", "#", 0);


                thirdPartyExclusionsDictionary.RealTag = new WebService.Tag() { ForeColour = System.Drawing.Color.Black, BackColour = System.Drawing.Color.Orange };
                thirdPartyExclusionsDictionary.TagOn = "iREDACT_3RC";
                thirdPartyExclusionsDictionary.TagOff = "iREDACT_OFF";
                thirdPartyExclusionsDictionary.Hidden = false;

                RedactionDictionary thirdPartiesDictionary = new RedactionDictionary("Relationships",
                                                                         "relationships.txt",
                                                                          KDictNameThirdParty,
                                                                         RedactionDictionary.RedactionDictionaryType.Freetext, RedactionDictionaryCategory.ThirdParty, "iREDACT_3REL", "*", 0);

                thirdPartiesDictionary.RealTag = new WebService.Tag() { ForeColour = System.Drawing.Color.Black, BackColour = System.Drawing.Color.Yellow };
                thirdPartiesDictionary.TagOn = "iREDACT_3REL";
                thirdPartiesDictionary.TagOff = "iREDACT_OFF";
                thirdPartiesDictionary.Hidden = false;


                iRedactionDictionaries.Add("Exclusions", exclusionsDictionary);
                iRedactionDictionaries.Add("ThirdPartyCodes", thirdPartyExclusionsDictionary);
                iRedactionDictionaries.Add("Relationships", thirdPartiesDictionary);
            }
            else
            {

                try
                {
                    // Override dictionaries are keyed by Name. Two with the same name make
                    // ToDictionary throw, which is turned into an error status with an empty map.
                    iRedactionDictionaries = d.Dictionaries
                        .ToDictionary(x => x.Name, x => x);
                }
                catch (ArgumentException e)
                {
                    iRedactionDictionaries = new Dictionary<string, RedactionDictionary>();

                    return new Status(e)
                          .AddDetail("Multiple dictionaries with the same name or filename");
                }
            }

            // The manual dictionary starts empty and hidden and uses the definition's manual
            // character and length.
            RedactionDictionary manualRedactionsDictionary = new RedactionDictionary(KManualRedactionKey,
                                                                                    "",
                                                                                    "Manual Redactions",
                                                                                    RedactionDictionary.RedactionDictionaryType.Freetext, RedactionDictionaryCategory.PracticeManual, "iREDACT_GREEN", d.ManualRedactionCharacter, d.ManualRedactionLength);
            manualRedactionsDictionary.Empty = true;
            manualRedactionsDictionary.Hidden = true;
            manualRedactionsDictionary.TagOff = "iREDACT_OFF";
            manualRedactionsDictionary.RealTag = new WebService.Tag() { BackColour = System.Drawing.ColorTranslator.FromHtml(IGPRConfig.GetInstance().ManualRedactionAttachmentColour), ForeColour = System.Drawing.Color.White };

            iRedactionDictionaries.Add(manualRedactionsDictionary.Name, manualRedactionsDictionary);

            //This dictionary is manually added on the client by the user.  It takes precedence over every other dictionary,
            //and although it is assigned the same purple colouring, it does not appear in the exclusions summary in the status bar.
            String tempDictName = d.IsScreeningReport ? "Find and Mark" : "Find and Redact";
            // Screening reports call this dictionary "Find and Mark"; other definitions call it
            // "Find and Redact". UpdateTempDictionary fills it later.
            RedactionDictionary tempDictionary = new RedactionDictionary(KRequestTempDictKey,
                                                                         "",
                                                                         tempDictName,
                                                                         RedactionDictionary.RedactionDictionaryType.Freetext, RedactionDictionaryCategory.PracticeManual, "iREDACT_TEMP", d.ManualRedactionCharacter, d.ManualRedactionLength);

            RedactionDictionary excludeFromRedactDictionary = new RedactionDictionary(KUnredactionDictKey,
                                                                                      "",
                                                                                      "Unredaction List",
                                                                                      RedactionDictionary.RedactionDictionaryType.Freetext, RedactionDictionaryCategory.PracticeManual, "iREDACT_NO_USE", d.ManualRedactionCharacter, d.ManualRedactionLength);
            // The unredaction dictionary is stored only in its own field and never added to the
            // map, so it is not looped over as a redaction dictionary.
            iUnredactionDictionary = excludeFromRedactDictionary;

            tempDictionary.Empty = true;
            tempDictionary.Hidden = false;
            tempDictionary.TagOff = "iREDACT_OFF";
            tempDictionary.RealTag = new WebService.Tag() { BackColour = System.Drawing.Color.Green, ForeColour = System.Drawing.Color.White };

            iRedactionDictionaries.Add(tempDictionary.Name, tempDictionary);

            // Attachment Highlight stuff - used in the attachment viewer. Not sure whether to abstract this to the
            // record attachment viewing code so as this class is kept as pure redaction as possible
            iRedactionHighlights.Clear();

            // Three fixed attachment highlights: green, orange and red.
            iRedactionHighlights.Add(new RedactionHighlight()
            {
                Tag = "iREDACT_ATTACH_GREEN",
                RealTag = new WebService.Tag() { ForeColour = System.Drawing.Color.White, BackColour = System.Drawing.Color.Green }
            });
            iRedactionHighlights.Add(new RedactionHighlight()
            {
                Tag = "iREDACT_ATTACH_ORANGE",
                RealTag = new WebService.Tag() { ForeColour = System.Drawing.Color.Black, BackColour = System.Drawing.Color.Orange }
            });
            iRedactionHighlights.Add(new RedactionHighlight()
            {
                Tag = "iREDACT_ATTACH_RED",
                RealTag = new WebService.Tag() { ForeColour = System.Drawing.Color.White, BackColour = System.Drawing.Color.Red }
            });

            //This is a link between the xaml text logic for preset tokens and the redaction dictionaries
            StringToXamlConverter.RedactionDictionaries = iRedactionDictionaries;
            // The converter holds the same map object assigned just above, so the practice
            // dictionary added later by RefreshPracticeDictionary is visible through it. A later
            // Populate that assigns a new map through the override branch updates it here again.
            StringToXamlConverter.CustomTags = d.CustomTags;

            //So this populates the online dicts, and returns the output as a status message...
            foreach (RedactionDictionary dictionary in iRedactionDictionaries.Values)
            {
                // Stops at the first dictionary that fails to load, returning its status before
                // the practice dictionary is refreshed.
                var status = dictionary.Populate(false, false);
                if (!status.IsSuccess())
                {
                    return status;
                }
            }

            Status s = RefreshPracticeDictionary();
            if (!s.IsSuccess())
            {
                return s;
            }


            return new Status(Status.Results.Success, Status.Codes.Success);
        }

        public bool ShouldIncludeUntickedAttachments()
        {
            return iIncludeUntickedAttachments;
        }

        /// <summary>
        /// Repeats str len times. A len of 0 uses the original length, so "*" with 0 and 4 gives
        /// "****", while a len of 6 gives "******" whatever the original was.
        /// </summary>
        private static string GetPaddedString(string str, int len, int origLen)
        {
            if (len == 0)
            {
                len = origLen;
            }

            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < len; i++)
            {
                sb.Append(str);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Wraps a whole excluded value in a redaction span styled with the dictionary's tag
        /// colours. The name falls back to "manual" when there is no dictionary, and data-who and
        /// data-when are left empty.
        /// </summary>
        private static string GetRedactedPaddedString(IRedactionDictionary dictionary, string value)
        {
            string name = "manual";
            string style = "";

            if (dictionary != null)
            {
                name = dictionary.GetName();
                var redactTag = dictionary.GetTag() as WebService.Tag;
                if (redactTag != null)
                {
                    style = redactTag.ToCssStyle();
                }
            }

            return string.Format("<span class='redaction redaction-{0}' style='{1}' data-who='{3}' data-when='{4}'>{2}</span>", WebUtility.HtmlEncode(name), style, WebUtility.HtmlEncode(value), "", "");
        }

        /// <summary>
        /// Builds the span for one redacted run, filling data-who and data-when from the redaction.
        /// Convert.ToString turns a null into an empty string, and all inserted values are
        /// HTML-encoded except the CSS style.
        /// </summary>
        private static string GetRedactedWithSpan(RedactionPart part, List<RedactionDictionary> dictionaries)
        {
            string name = "manual";
            string style = "";
            if (part.Redaction.Dictionary != null)
            {
                name = part.Redaction.Dictionary.GetName();
                var redactTag = part.Redaction.Dictionary.GetTag() as WebService.Tag;
                if (redactTag != null)
                {
                    style = redactTag.ToCssStyle();
                }
            }
            return string.Format("<span class='redaction redaction-{0}' style='{1}' data-who='{3}' data-when='{4}'>{2}</span>",
                WebUtility.HtmlEncode(name),
                style,
                WebUtility.HtmlEncode(part.Value),
                WebUtility.HtmlEncode(Convert.ToString(part.Redaction.Who)),
                WebUtility.HtmlEncode(Convert.ToString(part.Redaction.When)));
        }

        /// <summary>
        /// An excluded item shows padding the length of the number's text, for example 123 with
        /// length 0 gives "***". A field that is not included gives an empty string.
        /// </summary>
        public string InsurerRedacted(RedactableIntValue highlighted, Item item)
        {
            if (item != null)
            {
                if (!item.Included)
                {
                    return GetPaddedString(GetManualRedactionChar(), GetManualRedactionLength(), highlighted.Value.ToString().Length);
                }
            }

            if (highlighted.Included)
            {
                return highlighted.ToString();
            }

            return string.Empty;
        }

        /// <summary>
        /// Dates use the sortable "s" format, which is always 19 characters long, so a wholly
        /// excluded item with length 0 gets 19 padding characters.
        /// </summary>
        public string InsurerRedacted(RedactableDateTimeValue highlighted, Item item)
        {
            if (item != null)
            {
                if (!item.Included)
                {
                    return GetPaddedString(GetManualRedactionChar(), GetManualRedactionLength(), highlighted.Value.ToString("s").Length);
                }
            }

            if (highlighted.Included)
            {
                return highlighted.ToString("s");
            }

            return string.Empty;
        }

        public string ForceInsurerRedaction(RedactableStringValue normal, Item item)
        {
            return string.Empty;
        }

        public string ForceInsurerRedaction(RedactableIntValue normal, Item item)
        {
            return string.Empty;
        }

        public string ForceInsurerRedaction(RedactableDateTimeValue normal, Item item)
        {
            return string.Empty;
        }

        public string ForceInsurerRedaction(bool normal, Item item)
        {
            return string.Empty;
        }
    }
}
