// Stands in for Syncfusion.Pdf.Graphics.PdfFont (Syncfusion Essential PDF): a PDFsharp font.
using PdfSharp.Drawing;

namespace Syncfusion.Pdf.Graphics
{
    public abstract class PdfFont
    {
        internal XFont iFont;
    }
}
