// Stands in for Syncfusion.Pdf.Graphics.PdfGraphics (Syncfusion Essential PDF): drawing on a page through
// PDFsharp's XGraphics; origin top left, points as units.
using System.Drawing;
using PdfSharp.Drawing;

namespace Syncfusion.Pdf.Graphics
{
    public class PdfGraphics
    {
        private readonly XGraphics iGraphics;
        private float iAlpha = 1f;

        internal PdfGraphics(XGraphics graphics)
        {
            iGraphics = graphics;
        }

        public void SetTransparency(float alpha)
        {
            iAlpha = alpha;
        }

        public void TranslateTransform(float offsetX, float offsetY)
        {
            iGraphics.TranslateTransform(offsetX, offsetY);
        }

        public void RotateTransform(float angle)
        {
            iGraphics.RotateTransform(angle);
        }

        /// <summary>
        /// Draws the text with its top at point.Y, each line of it below the one before; each line centred on
        /// point.X when the format says Center.
        /// </summary>
        public void DrawString(string s, PdfFont font, PdfBrush brush, PointF point, PdfStringFormat format)
        {
            XColor lColor = XColor.FromArgb((int)(iAlpha * 255), brush.iColor);
            double lY = point.Y;
            foreach (string lLine in s.Split('\n'))
            {
                double lX = point.X;
                if (format != null && format.Alignment == PdfTextAlignment.Center)
                    lX -= iGraphics.MeasureString(lLine, font.iFont).Width / 2;
                iGraphics.DrawString(lLine, font.iFont, new XSolidBrush(lColor), lX, lY, XStringFormats.TopLeft);
                lY += font.iFont.GetHeight();
            }
        }

        internal void Close()
        {
            iGraphics.Dispose();
        }
    }
}
