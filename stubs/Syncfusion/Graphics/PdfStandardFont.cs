// Stands in for Syncfusion.Pdf.Graphics.PdfStandardFont and PdfFontFamily (Syncfusion Essential PDF): one of
// the standard PDF font families, resolved by PDFsharp (DejaVu Sans where the platform has no such font).
using PdfSharp.Drawing;
using StandIn.Fonts;

namespace Syncfusion.Pdf.Graphics
{
    public enum PdfFontFamily
    {
        Helvetica
    }

    public class PdfStandardFont : PdfFont
    {
        public PdfStandardFont(PdfFontFamily fontFamily, float size)
        {
            DejaVuFontResolver.Register();
            iFont = new XFont(fontFamily.ToString(), size);
        }
    }
}
