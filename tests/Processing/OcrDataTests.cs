using System.Linq;
using App;
using App.Niche;
using ExtractCore.Patient;
using Xunit;

namespace Tests.Processing
{
    /// <summary>OCR words and redaction boxes survive packing into the attachment and back.</summary>
    public class OcrDataTests
    {
        [Fact]
        public void OcrAndRedactionDataRoundTripThroughTheAttachment()
        {
            var ocr = new OcrData();
            var page = new OcrPage(0);
            var section = new OcrSection(10, 20, 300, 40);
            section.Contents.Add(new OcrWord("Mary", 12, 22, 40, 14));
            section.Contents.Add(new OcrWord("Smith", 60, 22, 50, 14));
            section.Contents.Add(new OcrWord("A&E", 120, 22, 30, 14));
            page.Sections.Add(section);
            ocr.Pages.Add(0, page);
            ocr.Pages.Add(1, new OcrPage(1));

            var redactions = new AnnotationData();
            var annotations = new AnnotationPage { Index = 0 };
            annotations.Annotations.Add(new AnnotationRect(10, 20, 104, 18, 90f) { DictName = "3rel.txt", Who = "OCR", Opacity = 0.5f });
            redactions.Pages.Add(annotations);

            var attachment = new Attachment();
            attachment.SetTag("OcrData", ocr);
            attachment.DeflateOcrData(false);
            attachment.SetTag("redaction_data", redactions);
            attachment.PackRedactionXml();

            attachment.SetTag("OcrData", null);
            attachment.SetTag("redaction_data", null);
            attachment.InflateOcrData();
            attachment.InflateRedactionData();

            var ocrBack = (OcrData)attachment.GetTag("OcrData");
            Assert.Equal(new[] { 0, 1 }, ocrBack.Pages.Keys.OrderBy(k => k));
            var words = ocrBack.Pages[0].AllWords();
            Assert.Equal(new[] { "Mary", "Smith", "A&E" }, words.Select(w => w.Text));
            Assert.Equal(new[] { 60, 22, 50, 14 }, new[] { words[1].X, words[1].Y, words[1].Width, words[1].Height });
            Assert.Empty(ocrBack.Pages[1].AllWords());

            var redactionsBack = (AnnotationData)attachment.GetTag("redaction_data");
            var rect = redactionsBack.Pages.Single().Annotations.Single();
            Assert.Equal(new[] { 10, 20, 104, 18 }, new[] { rect.X, rect.Y, rect.Width, rect.Height });
            Assert.Equal("3rel.txt", rect.DictName);
            Assert.Equal(new[] { 0.5f, 90f }, new[] { rect.Opacity, rect.Rotation });
        }
    }
}
