/*
 * Extension methods that inspect and adjust a Patient's records. They scan test results for
 * numeric read codes that lack units or a range, and reset exported flags across the journal,
 * consultations and care-plan instructions. They also report, count or pick attachments by
 * download status, tick state, failure reason, filename ending or document id prefix.
 * RemoveExternalDocmanFiles walks the journal, the attachment list, consultation items and problem
 * items, and removes each value that is an Attachment with one of two filename endings; the
 * generic IsDocmanPlaceholder and RemoveDocmanAttachments helpers do that work.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ExtractCore.Patient;
using ExtractCore.Utility;

namespace App
{
    public static class PatientExtensionMethods
    {
        /// <summary>
        /// Returns true at the first read code in any test result that PossibleMissingNumerics
        /// flags. A patient with no test results, or results with no codes, gives false.
        /// </summary>
        public static bool PossibleMissingNumerics(this Patient aPatient)
        {
            foreach (TestResult lTR in aPatient.TestResults.Dictionary().Values)
            {
                foreach (ReadCode lReadCode in lTR.Results.Dictionary().Values)
                {
                    if (lReadCode.PossibleMissingNumerics())
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Start is inclusive and end exclusive: for a redaction spanning 5 to 9, indexes 5 to 8
        /// match and 9 does not. Returns null when nothing covers the index, and the first match in
        /// Redactions order when several overlap.
        /// </summary>
        public static Redaction RedactionFromIndex(this RedactableStringValue field, int index)
        {
            return field.Redactions.Where(r => index >= r.GetStartIndex() && index < r.GetEndIndex()).FirstOrDefault();
        }

        /// <summary>
        /// Only consultation items are checked for CarePlan instructions; journal items have just
        /// their own Exported flag reset.
        /// </summary>
        public static void ClearExportedStates(this Patient aPatient)
        {
            foreach (Item lItem in aPatient.Journal.Dictionary().Values)
            {
                lItem.Exported = false;
            }

            foreach (Consultation lConsultation in aPatient.Consultations.Dictionary().Values)
            {
                lConsultation.Exported = false;
                foreach (Item lItem in lConsultation.Items.Dictionary().Values)
                {
                    lItem.Exported = false;

                    var lCarePlan = lItem as CarePlan;

                    if (lCarePlan != null)
                    {
                        foreach (Instruction lInstruction in lCarePlan.Instructions.Dictionary().Values)
                        {
                            lInstruction.Exported = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A code is flagged when units are null or empty, or when both minimum and maximum are.
        /// Units "mmol/L" with only a minimum of 3 is not flagged; a 3 to 7 range with no units is
        /// flagged.
        /// </summary>
        public static bool PossibleMissingNumerics(this ReadCode aReadCode)
        {
            return string.IsNullOrEmpty(aReadCode.NumericUnits.Value) ||
                (string.IsNullOrEmpty(aReadCode.NumericMinimum.Value) && string.IsNullOrEmpty(aReadCode.NumericMaximum.Value));
        }

        /// <summary>
        /// A null patient gives false rather than throwing; otherwise true if any attachment has a
        /// non-empty FailureReason.
        /// </summary>
        public static bool HasFailedAttachments(this Patient aPatient)
        {
            if (aPatient == null) { return false; }
            return aPatient.Attachments.Dictionary().Any(a => !String.IsNullOrEmpty(a.Value.FailureReason));
        }

        /// <summary>
        /// Only attachments whose status is anything other than NotDownloaded are checked. The
        /// ending match ignores case, so lower-case filenames match too.
        /// </summary>
        public static bool HasXxxAttachments(this Patient aPatient)
        {
            foreach (var lAttachment in aPatient.Attachments.Dictionary().Values.Where(a => a.DownloadStatus != AttachmentDownloadStatus.NotDownloaded))
            {
                if (lAttachment.Filename.Value.EndsWith(".XXX", StringComparison.InvariantCultureIgnoreCase) ||
                    lAttachment.Filename.Value.EndsWith(".XXX.TIF", StringComparison.InvariantCultureIgnoreCase)
                    )
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns true at the first attachment whose document id begins with the literal prefix;
        /// the match is case-sensitive.
        /// </summary>
        public static bool HasHadDocmanImport(this Patient aPatient)
        {
            foreach (Attachment a in aPatient.Attachments.Dictionary().Values)
            {
                if (a.DocumentId.StartsWith("Docman."))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Generic so it can take values from any dictionary. Values that are not an Attachment
        /// return false. Attachments match the same two endings as HasXxxAttachments, but without
        /// its download-status filter.
        /// </summary>
        private static bool IsDocmanPlaceholder<T>(T aItem)
        {
            var lAttachment = aItem as Attachment;
            if (lAttachment == null) return false;

            if (lAttachment.Filename.Value.EndsWith(".XXX", StringComparison.InvariantCultureIgnoreCase) ||
                    lAttachment.Filename.Value.EndsWith(".XXX.TIF", StringComparison.InvariantCultureIgnoreCase)
                )
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Keys are collected first and removed in a second pass, because removing from a
        /// Dictionary while enumerating it throws InvalidOperationException.
        /// </summary>
        private static void RemoveDocmanAttachments<T>(Dictionary<string, T> aDictionary)
        {
            var lToRemove = new List<string>();

            foreach (var kvp in aDictionary)
            {
                if (IsDocmanPlaceholder(kvp.Value))
                {
                    lToRemove.Add(kvp.Key);
                };
            }

            foreach (var k in lToRemove)
            {
                aDictionary.Remove(k);
            }
        }
        /// <summary>
        /// Each collection is cleaned separately, so an attachment listed in several of them is
        /// removed from each one.
        /// </summary>
        public static void RemoveExternalDocmanFiles(this Patient aPatient)
        {
            RemoveDocmanAttachments(aPatient.Journal.Dictionary());
            RemoveDocmanAttachments(aPatient.Attachments.Dictionary());

            foreach (Consultation lConsultation in aPatient.Consultations.Dictionary().Values)
            {
                RemoveDocmanAttachments(lConsultation.Items.Dictionary());
            }

            foreach (Problem lProblem in aPatient.Problems.Dictionary().Values)
            {
                RemoveDocmanAttachments(lProblem.Items.Dictionary());
            }
        }

        /// <summary>
        /// Counts ticked attachments that were downloaded, including those downloaded but failed in
        /// processing.
        /// </summary>
        public static int IncludedAttachmentCt(this Patient aPatient)
        {
            return aPatient.Attachments.Dictionary().Where(a => (a.Value.DownloadStatus == AttachmentDownloadStatus.Downloaded || a.Value.DownloadStatus == AttachmentDownloadStatus.DownloadedButFailedProcessing) && a.Value.Ticked).Count();
        }

        /// <summary>
        /// Sums ticked pages over the same attachments IncludedAttachmentCt counts; two such
        /// attachments with 3 and 4 ticked pages give 7.
        /// </summary>
        public static int IncludedPageCt(this Patient patient)
        {
            return patient.Attachments.Dictionary().Where(a => (a.Value.DownloadStatus == AttachmentDownloadStatus.Downloaded || a.Value.DownloadStatus == AttachmentDownloadStatus.DownloadedButFailedProcessing) && a.Value.Ticked).Sum(a => a.Value.TickedPages().Count);
        }

        /// <summary>
        /// Uses the order SortedList returns and gives null when none is downloaded. The query is
        /// enumerated twice, once by Count and once by First.
        /// </summary>
        public static Attachment FirstDownloadedAttachment(this Patient patient)
        {
            var lList = patient.Attachments.SortedList().Where(a => a.DownloadStatus == AttachmentDownloadStatus.Downloaded || a.DownloadStatus == AttachmentDownloadStatus.DownloadedButFailedProcessing);

            if (lList.Count() > 0)
            {
                return lList.First();
            }
            return null;
        }
    }
}
