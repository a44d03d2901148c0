// Stands in for Syncfusion.Pdf.PdfPageBase (Syncfusion Essential PDF): a page of a PDFsharp document.
using System.Drawing;
using PdfSharp.Drawing;
using Syncfusion.Pdf.Graphics;

namespace Syncfusion.Pdf
{
    public class PdfPageBase
    {
        private readonly PdfSharp.Pdf.PdfPage iPage;
        private PdfGraphics iGraphics;

        internal PdfPageBase(PdfSharp.Pdf.PdfPage page)
        {
            iPage = page;
        }

        public SizeF Size => new SizeF((float)iPage.Width.Point, (float)iPage.Height.Point);

        /// <summary>
        /// Drawing on top of the page's content; one graphics per page, kept until the document is saved.
        /// </summary>
        public PdfGraphics Graphics
        {
            get
            {
                if (iGraphics == null)
                    iGraphics = new PdfGraphics(XGraphics.FromPdfPage(iPage, XGraphicsPdfPageOptions.Append));
                return iGraphics;
            }
        }

        internal void CloseGraphics()
        {
            iGraphics?.Close();
            iGraphics = null;
        }
    }
}
