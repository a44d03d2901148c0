// Stands in for Syncfusion.Pdf.Graphics.PdfBrush and PdfBrushes (Syncfusion Essential PDF): a solid colour.
using PdfSharp.Drawing;

namespace Syncfusion.Pdf.Graphics
{
    public class PdfBrush
    {
        internal readonly XColor iColor;

        internal PdfBrush(XColor color)
        {
            iColor = color;
        }
    }

    public static class PdfBrushes
    {
        public static PdfBrush Black => new PdfBrush(XColors.Black);
    }
}
