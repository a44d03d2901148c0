// Stands in for Syncfusion.Pdf.PdfDocumentBase (Syncfusion Essential PDF); the PDF work is done by PDFsharp.
using System.IO;
using PdfSharp.Pdf.IO;

namespace Syncfusion.Pdf
{
    public abstract class PdfDocumentBase
    {
        internal PdfSharp.Pdf.PdfDocument iDocument;

        /// <summary>
        /// Appends every page of each PDF stream to dest.
        /// </summary>
        public static void Merge(PdfDocumentBase dest, params object[] sourceDocuments)
        {
            foreach (Stream lSource in sourceDocuments)
            {
                lSource.Position = 0;
                using (PdfSharp.Pdf.PdfDocument lImport = PdfReader.Open(lSource, PdfDocumentOpenMode.Import))
                {
                    foreach (PdfSharp.Pdf.PdfPage lPage in lImport.Pages)
                        dest.iDocument.AddPage(lPage);
                }
            }
        }
    }
}
