// Stands in for Syncfusion.Pdf.Graphics.PdfTextElement (Syncfusion Essential PDF): text drawn in black.
using System.Drawing;

namespace Syncfusion.Pdf.Graphics
{
    public class PdfTextElement
    {
        private readonly string iText;
        private readonly PdfFont iFont;

        public PdfTextElement(string text, PdfFont font)
        {
            iText = text;
            iFont = font;
        }

        public PdfStringFormat StringFormat { get; set; }

        public void Draw(PdfGraphics graphics, PointF location)
        {
            graphics.DrawString(iText, iFont, PdfBrushes.Black, location, StringFormat);
        }
    }
}
