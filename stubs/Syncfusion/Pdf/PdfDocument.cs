// Stands in for Syncfusion.Pdf.PdfDocument (Syncfusion Essential PDF): a new document, backed by PDFsharp.
using System.IO;
using Syncfusion.Pdf.Parsing;

namespace Syncfusion.Pdf
{
    public class PdfDocument : PdfDocumentBase
    {
        public PdfDocument()
        {
            iDocument = new PdfSharp.Pdf.PdfDocument();
        }

        public void ImportPage(PdfLoadedDocument ldDoc, int pageIndex)
        {
            iDocument.AddPage(ldDoc.ImportDocument.Pages[pageIndex]);
        }

        public void Save(Stream stream)
        {
            iDocument.Save(stream, false);
        }
    }
}
