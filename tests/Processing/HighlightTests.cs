using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using App;
using App.Niche;
using App.Reports;
using ExtractCore.Patient;
using ExtractCore.Patient.Extract;
using Xunit;

namespace Tests.Processing
{
    /// <summary>
    /// Highlighting dictionary words on an OCR'd attachment page (Ocr.HighlightAttachmentAndSave).
    /// Ocr.OcrAttachment reads MainDlg and so does not load under Mono; the page's words and boxes
    /// are made here as OcrAttachment would store them.
    /// </summary>
    public class HighlightTests
    {
        [Fact]
        public void DictionaryWordsOnAPageGetBoxesAndPatientNamesAreLeftUnlessAsked()
        {
            // The practice server is not reachable here, so its settings stay at their defaults.
            IGPRConfig.GetInstance("http://127.0.0.1:9");
            if (TripThread.OrgDetails.CurrentUser == null)
            {
                typeof(OrganizationDetails).GetProperty("CurrentUser").SetValue(TripThread.OrgDetails, new UserExtract());
            }

            var section = new OcrSection(10, 20, 600, 40);
            int x = 12;
            foreach (var word in "Seen with his wife Mary Smith today".Split(' '))
            {
                section.Contents.Add(new OcrWord(word, x, 22, word.Length * 10, 14));
                x += word.Length * 10 + 8;
            }
            var page = new OcrPage(0);
            page.Sections.Add(section);
            var ocr = new OcrData();
            ocr.Pages.Add(0, page);
            var attachment = new Attachment();
            attachment.SetTag("OcrData", ocr);
            attachment.SetPageCount(1);

            var patient = new PatientExtract("1");
            patient.Firstname.Value = "Mary";
            patient.Surname.Value = "Smith";
            var relations = new RedactionDictionary("3rel", "3rel.txt", "3rel", RedactionDictionary.RedactionDictionaryType.Freetext, RedactionDictionaryCategory.ThirdParty, "iREDACT_3REL", "#");
            relations.SetContents(new HashSet<string> { "wife", "smith" });
            relations.RealTag = new App.WebService.Tag { BackColour = Color.Yellow };
            var redacter = new Redacter();
            redacter.SetCurrentRequest(new InteractiveReport(patient));
            redacter.RedactionDictionaries = new Dictionary<string, RedactionDictionary> { { "3rel", relations } };

            Dictionary<int, OcrPageResults> results = null;
            Ocr.HighlightAttachmentAndSave(null, attachment, ref results, new HashSet<RedactionDictionaryCategory> { RedactionDictionaryCategory.ThirdParty }, redacter, false, true);

            // "wife" (146,22 40x14) is boxed, grown by 2 px each side; "Smith" is the patient's name.
            var box = ((AnnotationData)attachment.GetTag("redaction_data")).Pages.Single().Annotations.Single();
            Assert.Equal(new[] { 144, 20, 44, 18 }, new[] { box.X, box.Y, box.Width, box.Height });
            Assert.Equal("wife", box.Word);
            Assert.Equal("3rel.txt", box.DictName);
            Assert.Equal(PatientNameStatus.FullMatch, results[0].NameMatch);
            Assert.Equal(1, results[0].DictionaryCounts[relations]);
            Assert.Contains("Word=\"wife\"", attachment.RedactionXml);
        }
    }
}
