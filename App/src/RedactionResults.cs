/*
 * Groups redacted items under the RedactionDictionary that matched them, alongside a set of
 * skipped manual items.
 */
using System.Collections.Generic;
using ExtractCore.Utility;
using ExtractCore;
using ExtractCore.Patient;
using System.ServiceModel;

namespace App
{
    public class RedactionResults
    {
        public Dictionary<RedactionDictionary, HashSet<Item>> RedactedItems { get; set; }
        public HashSet<Item> SkippedManualItems { get; set; }
    }
}
