// Stands in for Atalasoft.PdfDoc.PdfDocument (Atalasoft DotPdf): Combine hands the page work on to PDFsharp.
using System.IO;
using PdfSharp.Pdf.IO;

namespace Atalasoft.PdfDoc
{
    public class PdfDocument
    {
        public static void Combine(Stream output, params Stream[] inputs)
        {
            using (PdfSharp.Pdf.PdfDocument lResult = new PdfSharp.Pdf.PdfDocument())
            {
                foreach (Stream lInput in inputs)
                {
                    lInput.Position = 0;
                    using (PdfSharp.Pdf.PdfDocument lSource = PdfReader.Open(lInput, PdfDocumentOpenMode.Import))
                    {
                        foreach (PdfSharp.Pdf.PdfPage lPage in lSource.Pages)
                        {
                            lResult.AddPage(lPage);
                        }
                    }
                }
                lResult.Save(output, false);
            }
        }
    }
}
