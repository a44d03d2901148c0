using Atalasoft.Ocr;
using Atalasoft.Ocr.Tesseract;
using ExtractCore.Utility;
using System.Collections.Generic;

namespace App
{
    /// <summary>
    /// Per-page scan outcome: patient-name match status and hit counts for each dictionary.
    /// </summary>
    public class OcrPageResults
    {
        public PatientNameStatus NameMatch;

        public Dictionary<RedactionDictionary, int> DictionaryCounts = new Dictionary<RedactionDictionary, int>();

        /// <summary>
        /// This flag indicates whether the page should be included in the redacted report. 
        /// </summary>
        public bool PageIncluded = true;
    }


}
