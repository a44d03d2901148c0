// Stand-in for Atalasoft.Imaging.Drawing (Atalasoft DotImage): drawing text and rectangles on an
// AtalaImage with System.Drawing.
using System;
using System.Drawing;

namespace Atalasoft.Imaging.Drawing
{
    public abstract class Fill
    {
        internal abstract Brush CreateBrush();
    }

    public class SolidFill : Fill
    {
        public Color Color { get; set; }

        public SolidFill(Color color)
        {
            Color = color;
        }

        internal override Brush CreateBrush()
        {
            return new SolidBrush(Color);
        }
    }

    public class AtalaPen
    {
        public Color Color { get; set; }
        public int Width { get; set; }

        public AtalaPen(Color color, int width)
        {
            Color = color;
            Width = width;
        }
    }

    public class Canvas
    {
        private readonly AtalaImage iImage;

        public Canvas(AtalaImage image)
        {
            iImage = image;
        }

        /// <summary>Draws text with its top-left at the point; returns the size it took.</summary>
        public Size DrawText(string text, Point point, Font font, Fill fill)
        {
            using (var g = Graphics.FromImage(iImage.Bitmap))
            using (var brush = fill.CreateBrush())
            {
                SizeF size = g.MeasureString(text, font);
                g.DrawString(text, font, brush, point);
                return new Size((int)Math.Ceiling(size.Width), (int)Math.Ceiling(size.Height));
            }
        }

        public void DrawRectangle(Rectangle rect, AtalaPen pen)
        {
            DrawRectangle(rect, pen, null);
        }

        public void DrawRectangle(Rectangle rect, AtalaPen pen, Fill fill)
        {
            using (var g = Graphics.FromImage(iImage.Bitmap))
            {
                if (fill != null)
                {
                    using (var brush = fill.CreateBrush())
                    {
                        g.FillRectangle(brush, rect);
                    }
                }
                if (pen != null)
                {
                    using (var p = new Pen(pen.Color, pen.Width))
                    {
                        g.DrawRectangle(p, rect);
                    }
                }
            }
        }
    }
}
