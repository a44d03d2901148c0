using App.WebService;
using ExtractCore;
using ExtractCore.Utility;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml;

namespace App
{
    /// <summary>
    /// A list of codes or free text terms that are redacted when found in a record.
    /// </summary>
    public class RedactionDictionary : IRedactionDictionary
    {
        public enum RedactionDictionaryType
        {
            Code,

            CodeRemoval,

            Freetext,

            FreetextNoTerm
        }

        private string name;
        private string iFriendlyName;
        private string iFilename;
        private RedactionDictionaryType iType;
        private RedactionDictionaryCategory iCategory;
        private string iTag;
        private string iTagOn;
        private string iTagOff;
        private int iRedactionLength;
        private string iRedactionChar;
        private bool hidden;
        private bool iEmpty;
        private string ialtUrl;

        /// <summary>
        /// The primary dictionary for the redaction dictionary
        /// </summary>
        public Dictionary<string, RedactionDictionaryEntry> Contents { get; set; }

        public bool Empty
        {
            get
            {
                return iEmpty;
            }
            set
            {
                iEmpty = value;
            }
        }

        public string Name
        {
            get
            {
                return name;
            }
        }

        public string FriendlyName
        {
            get
            {
                return iFriendlyName;
            }
        }

        public string Tag
        {
            get
            {
                return iTag;
            }
        }

        public Tag RealTag { get; set; }

        public string RedactionChar
        {
            get
            {
                return iRedactionChar;
            }
        }

        public string Filename
        {
            get
            {
                return iFilename;
            }
        }

        public RedactionDictionaryType Type
        {
            get
            {
                return iType;
            }
            set
            {
                iType = value;
            }
        }

        public RedactionDictionaryCategory Category
        {
            get
            {
                return iCategory;
            }
            set
            {
                iCategory = value;
            }
        }

        /// <summary>
        /// Get the tag that when highlighted will disable this redaction
        /// </summary>
        /// <value>
        /// The tag on.
        /// </value>
        public string TagOn
        {
            get
            {
                // With no explicit value, the on tag is derived from Tag. For example,
                // "iREDACT_HIV" gives "iREDACT_HIV_ON".
                return iTagOn == null ? Tag + "_ON" : iTagOn;
            }
            set
            {
                iTagOn = value;
            }
        }

        /// <summary>
        /// Get the tag that when highlighted will enable this redaction
        /// </summary>
        /// <value>
        /// The tag off.
        /// </value>
        public string TagOff
        {
            get
            {
                return iTagOff == null ? Tag + "_OFF" : iTagOff;
            }
            set
            {
                iTagOff = value;
            }
        }

        /// <summary>
        /// The length of the span when performing fixed length redactions, if you would like the redactions
        /// to be determined by the redaction character repeating, this value should be set to 0;
        /// </summary>
        /// <value>
        /// The length of the redaction.
        /// </value>
        public int RedactionLength
        {
            get
            {
                return iRedactionLength;
            }
            set
            {
                iRedactionLength = value;
            }
        }

        /// <summary>
        /// A flag to indicate whether or not this code should be visible in the management studio
        /// </summary>
        /// <value>
        /// <c>true</c> if hidden; otherwise, <c>false</c>.
        /// </value>
        public bool Hidden
        {
            get
            {
                return hidden;
            }
            set
            {
                hidden = value;
            }
        }

        /// <summary>
        /// Gets the alt URL.
        /// </summary>
        /// <value>
        /// The alt URL.
        /// </value>
        public string AltUrl
        {
            get
            {
                return ialtUrl;
            }
            set
            {
                ialtUrl = value;
            }
        }

        /// <summary>
        /// Determines whether this instance is code type.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is code type; otherwise, <c>false</c>.
        /// </value>
        public bool IsCodeType
        {
            get
            {
                return Type == RedactionDictionaryType.Code || Type == RedactionDictionaryType.CodeRemoval;
            }
        }

        /// <summary>
        /// Determines whether this instance is freetext.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is freetext; otherwise, <c>false</c>.
        /// </value>
        public bool IsFreetextType
        {
            get
            {
                return Type == RedactionDictionaryType.Freetext || Type == RedactionDictionaryType.FreetextNoTerm;
            }
        }

        /// <summary>
        /// Sets the contents.
        /// </summary>
        /// <param name="aContents">A contents.</param>
        public void SetContents(HashSet<string> aContents)
        {
            // Items that become the same key are kept once, and the first one wins. This
            // happens with "X" and "!X", since the leading '!' is stripped, or when a free-text
            // list differs only by case.
            Contents.Clear();
            foreach (string item in aContents)
            {
                RedactionDictionaryEntry entry = new RedactionDictionaryEntry(item);
                if (Contents.ContainsKey(entry.Value) == false)
                {
                    Contents.Add(entry.Value, entry);
                }
            }
        }

        /// <summary>
        /// Converts a string to a dictionary type.
        /// </summary>
        /// <param name="aType">Type of a.</param>
        /// <returns></returns>
        public static RedactionDictionaryType TypeFromString(string aType)
        {
            if (string.Equals("code", aType, StringComparison.InvariantCultureIgnoreCase))
            {
                return RedactionDictionaryType.Code;
            }
            if (string.Equals("coderemoval", aType, StringComparison.InvariantCultureIgnoreCase))
            {
                return RedactionDictionaryType.CodeRemoval;
            }
            if (string.Equals("freetext", aType, StringComparison.InvariantCultureIgnoreCase))
            {
                return RedactionDictionaryType.Freetext;
            }
            if (string.Equals("freetextnoterm", aType, StringComparison.InvariantCultureIgnoreCase))
            {
                return RedactionDictionaryType.FreetextNoTerm;
            }
            // Any unrecognised or null type string is treated as Code, so a misspelt type gives
            // prefix matching rather than an error.
            return RedactionDictionaryType.Code;
        }

        public static RedactionDictionaryCategory CategoryFromString(string category)
        {
            if (string.Equals("sensitive", category, StringComparison.InvariantCultureIgnoreCase))
            {
                return RedactionDictionaryCategory.Sensitive;
            }
            else if (string.Equals("thirdparty", category, StringComparison.InvariantCultureIgnoreCase))
            {
                return RedactionDictionaryCategory.ThirdParty;
            }
            else if (string.Equals("relationships", category, StringComparison.InvariantCultureIgnoreCase))
            {
                // "relationships" maps to ThirdParty as well, so both category strings give the
                // same category.
                return RedactionDictionaryCategory.ThirdParty;
            }
            else if (string.Equals("names", category, StringComparison.InvariantCultureIgnoreCase))
            {
                return RedactionDictionaryCategory.Names;
            }
            else if (string.Equals("practicedictionary", category, StringComparison.InvariantCultureIgnoreCase))
            {
                return RedactionDictionaryCategory.PracticeDictionary;
            }
            else
            {
                // Any other value, including null, falls through to PracticeManual.
                return RedactionDictionaryCategory.PracticeManual;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RedactionDictionary" /> class.
        /// </summary>
        /// <param name="aName">A name.</param>
        /// <param name="aFilename">A filename.</param>
        /// <param name="aFriendlyName">A friendly name.</param>
        /// <param name="aType">Type of a.</param>
        /// <param name="category"></param>
        /// <param name="aTagName">Name of a tag.</param>
        /// <param name="aRedactionChar">A redaction char.</param>
        /// <param name="aRedactionLength">Length or redaction after removal tag, 0 means random infinite length (default behavior)</param>
        public RedactionDictionary(string aName, string aFilename, string aFriendlyName, RedactionDictionaryType aType,
            RedactionDictionaryCategory category, string aTagName, string aRedactionChar, int aRedactionLength = 0)
        {
            name = aName;
            iFriendlyName = aFriendlyName;
            iFilename = aFilename;
            iType = aType;
            iCategory = category;
            // Free-text lists compare keys ignoring case, so "Smith" and "SMITH" share one key;
            // code lists keep keys case-sensitive.
            Contents = IsFreetextType ? new Dictionary<string, RedactionDictionaryEntry>(StringComparer.InvariantCultureIgnoreCase) : new Dictionary<string, RedactionDictionaryEntry>();
            // Throws if aTagName is null. The trimmed tag is what Populate checks for the
            // "iREDACT_" prefix.
            iTag = aTagName.Trim();
            iRedactionLength = aRedactionLength;

            // An empty character string falls back to "*". A null value throws here rather than
            // falling back.
            if (aRedactionChar.Length >= 1)
            {
                iRedactionChar = aRedactionChar;
            }
            else
            {
                iRedactionChar = "*";
            }
        }

        /// <summary>
        /// Determines whether the specified entry contains entry.
        /// </summary>
        /// <param name="entry">The entry.</param>
        /// <returns>
        ///   <c>true</c> if the specified entry contains entry; otherwise, <c>false</c>.
        /// </returns>
        public bool ContainsEntry(string entry)
        {
            // This is a linear scan using current-culture, case-insensitive comparison. It works
            // for either key comparer, but it can report a match that Contents.ContainsKey would
            // not report for a code list.
            foreach (var item in Contents)
            {
                if (item.Key.Equals(entry, StringComparison.CurrentCultureIgnoreCase))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Populates the specified a force.
        /// </summary>
        /// <param name="aForce">if set to <c>true</c> [a force].</param>
        /// <returns></returns>
        public Status Populate(bool aForce = false, bool aCaseInsensitive = false)
        {
            // Practice dictionaries are never downloaded here and always report success, whatever
            // their tag or contents.
            if (Category == RedactionDictionaryCategory.PracticeDictionary)
            {
                return Status.SuccessStatus();
            }
            // This check is ordinal and case-sensitive, so "ireDACT_X" fails. It runs before the
            // populated check, so even a loaded dictionary with a bad tag returns an error.
            if (Tag.StartsWith("iREDACT_") == false)
            {
                return new Status(Status.Results.Error, Status.Codes.Error).AddDetail("Invalid tag for redaction, tags must begin with 'iREDACT'").AddDetail("Tag contents: " + Tag);
            }
            if (!aForce && Contents.Count > 0)
            {
                // Assumes that we are not forcing and that the dictionary is populated
                return Status.SuccessStatus();
            }

            // A dictionary flagged Empty is never fetched, and it still reports success.
            if (iEmpty)
            {
                return Status.SuccessStatus();
            }

            var url = GetUrl();
            GZipWebClient client = new GZipWebClient();
            var response = "";
            var isXml = false;

            // Check to see if alt list url has content
            if (string.IsNullOrEmpty(ialtUrl) == false)
            {
                try
                {
                    response = client.DownloadString(ialtUrl);
                    // The format is chosen by the alternate address's extension alone. The check
                    // is case-sensitive, so ".XML" is parsed as plain lines.
                    isXml = ialtUrl.EndsWith(".xml");
                }
                catch (WebException ex)
                {
                    RLog.Debug("Failed to download alt url: " + ialtUrl);
                    RLog.Debug(ex.Message);
                }
            }

            // An alternate download that returns an empty body is also treated as a failure and
            // triggers the fallback.
            if (string.IsNullOrEmpty(response) == true)
            {
                try
                {
                    if (DemoPracticeService.UsingDemoService)
                    {
                        // In demo mode the list is read from
                        // DemoBaseDirectory\Remote\Lists\<filename>, and the server is never
                        // contacted.
                        response = System.IO.File.ReadAllText(Path.Combine(DemoPracticeService.DemoBaseDirectory, "Remote", "Lists", iFilename));
                        isXml = iFilename.EndsWith(".xml");
                    }
                    else
                    {
                        try
                        {
                            // The XML form is tried first at "<url>.xml". Only a WebException
                            // moves on to the bare address. For "meds.txt" that means trying
                            // "…/Lists/meds.txt.xml" and then "…/Lists/meds.txt".
                            response = client.DownloadString(url + ".xml");
                            isXml = true;
                        }
                        catch (WebException)
                        {
                            isXml = url.EndsWith(".xml");
                            response = client.DownloadString(url);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any failure in the demo read or in the second download ends here. The status
                    // carries the server address even when the demo path was the one that failed.
                    RLog.Log("Failed to download list.");
                    RLog.Log(ex.ToString());
                    var returnVal = new StatusApp(Status.Results.Failure, StatusApp.Codes.Redactor_Failure_UnableToDownload).Wrap(new Status[] { new Status(ex) });
                    returnVal.Details.Add(url);
                    return returnVal;
                }
            }


            if (isXml == true)
            {
                try
                {
                    // Deserialize object
                    var result = ExtractCore.Utility.Xml.ParseDocument(response, "");
                    // Contents is cleared only after parsing succeeds, so a parse error leaves the
                    // previous entries in place.
                    Contents.Clear();
                    foreach (XmlNode item in result.SelectNodes("//Redaction"))
                    {
                        RedactionDictionaryEntry entry = new RedactionDictionaryEntry(ExtractCore.Utility.Xml.GetValue(item, "Code"),
                                                                                      ExtractCore.Utility.Xml.GetInt(item, "TimePeriod"));
                        // Duplicate codes are skipped, so the first occurrence's TimePeriod wins.
                        if (Contents.ContainsKey(entry.Value) == false)
                        {
                            Contents.Add(entry.Value, entry);
                        }
                    }
                    // XML entries ignore aCaseInsensitive and are stored exactly as given.
                    return new Status(Status.Results.Success, Status.Codes.Success);
                }
                catch (ExtractException ex)
                {
                    return new Status(ex);
                }
            }
            else
            {
                // Splitting on "\n" first leaves a trailing '\r' on CRLF lines, and that '\r'
                // becomes part of the stored entry. Blank lines are dropped, but whitespace-only
                // lines are kept.
                var separators = new string[] { "\n", "\r\n" };
                foreach (var item in response.Split(separators, StringSplitOptions.RemoveEmptyEntries))
                {
                    // Plain-text lists are not cleared first, so a forced re-populate merges the
                    // new entries into the old ones.
                    var entry = new RedactionDictionaryEntry(aCaseInsensitive ? item.ToUpperInvariant() : item);
                    if (Contents.ContainsKey(entry.Value) == false)
                    {
                        Contents.Add(entry.Value, entry);
                    }
                }
                return new Status(Status.Results.Success, Status.Codes.Success);
            }
        }

        /// <summary>
        /// Gets the URL.
        /// </summary>
        /// <returns></returns>
        public string GetUrl()
        {
            // With no TripServer setting this yields "/Lists/<filename>", which is a relative
            // address.
            var result = Config.Instance.GetString(Config.CurrentPractice, ConfigKeys.TripServer, "").TrimEnd('/') + "/" + "Lists/" + iFilename;
            return result;
        }

        /// <summary>
        /// Finds the entry that matches the text.
        /// </summary>
        /// <param name="aText">A text.</param>
        /// <returns></returns>
        public RedactionDictionaryEntry ContainsText(string aText)
        {
            // Null or empty text never matches.
            if (string.IsNullOrEmpty(aText))
            {
                return null;
            }

            if (IsFreetextType)
            {
                // Free-text lookup needs the whole text to equal a key, ignoring case. It is not a
                // substring search.
                if (Contents.TryGetValue(aText, out RedactionDictionaryEntry entry))
                {
                    return entry;
                }
            } //end freetext type
            else
            {
                // Code lookup scans the entries in dictionary order and returns the first hit. A
                // '!' entry needs an exact, case-sensitive match; any other entry matches as a
                // culture-sensitive prefix, so "F10" matches text "F10.1".
                RedactionDictionaryEntry entry = Contents.Values.Where((e) =>
                {
                    if (e.ExactMatch)
                    {
                        return aText == e.Value;
                    }

                    return aText.StartsWith(e.Value);
                }).FirstOrDefault();

                if (entry != null)
                {
                    return entry;
                }
            }//end code type

            return null;
        }

        /// <summary>
        /// Convert the Redaction Dictionary to a string that can be read.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String" /> that represents this instance.
        /// </returns>
        public string ToString()
        {
            // This method does not override object.ToString, because it has no override modifier.
            // It only runs when called through a RedactionDictionary reference.
            return string.Format("{0} - {1} - {2} - {3} Entires", FriendlyName, Filename, Type, Contents.Count);
        }

        #region IRedactionDictionary Interface

        /// <summary>
        /// Gets the redaction char.
        /// </summary>
        /// <returns></returns>
        public string GetRedactionChar()
        {
            return iRedactionChar;
        }

        /// <summary>
        /// Gets the length of the redaction.
        /// </summary>
        /// <returns></returns>
        public int GetRedactionLength()
        {
            return iRedactionLength;
        }

        /// <summary>
        /// Determines whether [is fixed length redaction].
        /// </summary>
        /// <returns></returns>
        public bool FixedRedactionLengthRedaction()
        {
            // Zero or a negative length means the redaction repeats the character instead of using
            // a fixed span.
            return iRedactionLength > 0;
        }

        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <returns></returns>
        public string GetName()
        {
            return Name;
        }

        /// <summary>
        /// Gets the filename.
        /// </summary>
        /// <returns></returns>
        public string GetFilename()
        {
            return Filename;
        }

        public object GetTag()
        {
            // This returns RealTag, not the string Tag. RedactionParser casts the result to Tag
            // and reads its style from it.
            return RealTag;
        }

        #endregion IRedactionDictionary Interface
    }
}
