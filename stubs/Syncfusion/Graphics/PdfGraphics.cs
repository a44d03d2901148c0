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
        /// Draws the text with its top at point.Y; centred on point.X when the format says Center.
        /// </summary>
        public void DrawString(string s, PdfFont font, PdfBrush brush, PointF point, PdfStringFormat format)
        {
            double lX = point.X;
            if (format != null && format.Alignment == PdfTextAlignment.Center)
                lX -= iGraphics.MeasureString(s, font.iFont).Width / 2;
            XColor lColor = XColor.FromArgb((int)(iAlpha * 255), brush.iColor);
            iGraphics.DrawString(s, font.iFont, new XSolidBrush(lColor), lX, point.Y, XStringFormats.TopLeft);
        }

        internal void Close()
        {
            iGraphics.Dispose();
        }
    }
}
