/*
 * Carries the choices for building a report, such as the date range, patient, target width and bit
 * depth, dictionary categories and an optional writeback entry, and writes part of them to JSON.
 */
using App.PracticeV2;
using ExtractCore.Patient;
using ExtractCore.Utility;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace App.WebService
{
    public class CreateReportOptions
    {
        public bool IncludeAttachments = false;
        /// <summary>
        /// These stay at DateTime.MinValue until set, and that value is then what WriteJson emits.
        /// </summary>
        public DateTime StartDate, EndDate;
        public Patient SelectedPatient;
        public int TargetWidth;
        public int TargetBitDepth;
        public HashSet<RedactionDictionaryCategory> DictionaryCategories = new HashSet<RedactionDictionaryCategory>();
        public bool DoWriteback = false;
        public string WritebackCode = string.Empty, WritebackTerm = string.Empty, WritebackFreeText = string.Empty;

        /// <summary>
        /// Writes only the attachment flag, the two dates and the categories; the patient, target
        /// values and writeback fields are not written to JSON. Dates use DateTime.ToString, so
        /// their text follows the current culture, and each category is written as its ToString
        /// text.
        /// </summary>
        public void WriteJson(JsonWriter writer)
        {
            writer.WriteStartObject();
            writer.WritePropertyNameValue("IncludeAttachments", IncludeAttachments);
            writer.WritePropertyNameValue("StartDate", StartDate.ToString());
            writer.WritePropertyNameValue("EndDate", EndDate.ToString());
            writer.WritePropertyName("DictionaryCategories");
            writer.WriteStartArray();
            foreach (var x in DictionaryCategories)
            {
                writer.WriteValue(x.ToString());
            }
            writer.WriteEndArray();
            writer.WriteEndObject();
        }
    }
}
