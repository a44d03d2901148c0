using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace App.CustomControls
{
    /// <summary>
    /// An owner-drawn button with rounded corners: a filled and stroked rounded rectangle with an
    /// optional image and the text. As a tickbox each click flips CurrentState, and with
    /// UseOffColour the "off" state draws with the Off colours and image.
    /// </summary>
    public class SuperRoundedButton : UserControl
    {
        public enum ButtonTextHorAlign
        {
            Default,
            Left,
            Center,
            Right
        }

        public enum ButtonTextVertAlign
        {
            Default,
            Top,
            Middle,
            Bottom
        }

        public enum ButtonImageAlign
        {
            Default,
            Left,
            Right
        }

        public Color FillColor { get; set; } = Color.FromArgb(42, 110, 187);
        public Color StrokeColor { get; set; } = Color.White;
        public int StrokeWidth { get; set; } = 1;
        public int Radius { get; set; } = 20;
        public Color OffFillColor { get; set; } = Color.Empty;
        public Color OffForeColor { get; set; } = Color.Empty;
        public Image OffImage { get; set; }
        public bool UseOffColour { get; set; }
        public bool CurrentState { get; set; }
        public bool IsTickbox { get; set; }

        /// <summary>
        /// A tickbox still flips CurrentState on click but keeps its "on" look.
        /// </summary>
        public bool DisableTickboxEffects { get; set; }

        /// <summary>
        /// Draws the button grey while it is disabled.
        /// </summary>
        public bool GreyOnDisabed { get; set; }

        /// <summary>
        /// Smooths the outline and text; off by default.
        /// </summary>
        public bool SpecialRendering { get; set; }

        public Image Image { get; set; }
        public int ImageLeftMargin { get; set; }
        public int TextLeftMargin { get; set; }
        public ButtonTextHorAlign TextHorAlign { get; set; }
        public ButtonTextVertAlign TextVertAlign { get; set; }
        public ButtonImageAlign ImageAlign { get; set; }

        [Browsable(true), EditorBrowsable(EditorBrowsableState.Always), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public override string Text
        {
            get { return base.Text; }
            set { base.Text = value; Invalidate(); }
        }

        public SuperRoundedButton()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.UserPaint | ControlStyles.SupportsTransparentBackColor, true);
            Cursor = Cursors.Hand;
        }

        bool ShowsOff => UseOffColour && !CurrentState && !(IsTickbox && DisableTickboxEffects);

        protected override void OnClick(EventArgs e)
        {
            if (IsTickbox)
            {
                CurrentState = !CurrentState;
                Invalidate();
            }
            base.OnClick(e);
        }

        protected override void OnEnabledChanged(EventArgs e)
        {
            base.OnEnabledChanged(e);
            Invalidate();
        }

        /// <summary>
        /// With AutoSize the width fits the text and image plus the rounded ends.
        /// </summary>
        public override Size GetPreferredSize(Size proposedSize)
        {
            var text = TextRenderer.MeasureText(Text ?? "", Font);
            var imageWidth = Image != null ? Image.Width + ImageLeftMargin + 4 : 0;
            return new Size(Math.Max(text.Width + imageWidth + TextLeftMargin + Radius, Width), Height);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            var g = e.Graphics;
            if (SpecialRendering)
            {
                g.SmoothingMode = SmoothingMode.AntiAlias;
                g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
            }

            var fill = ShowsOff && OffFillColor != Color.Empty ? OffFillColor : FillColor;
            var fore = ShowsOff && OffForeColor != Color.Empty ? OffForeColor : ForeColor;
            var image = ShowsOff && OffImage != null ? OffImage : Image;
            if (!Enabled && GreyOnDisabed)
            {
                fill = Color.LightGray;
                fore = Color.Gray;
            }

            var half = StrokeWidth / 2f;
            var rect = new RectangleF(half, half, Width - 1 - StrokeWidth, Height - 1 - StrokeWidth);
            var d = Math.Max(1, Math.Min(Radius * 2, (int)Math.Min(rect.Width, rect.Height)));
            using (var path = new GraphicsPath())
            {
                path.AddArc(rect.X, rect.Y, d, d, 180, 90);
                path.AddArc(rect.Right - d, rect.Y, d, d, 270, 90);
                path.AddArc(rect.Right - d, rect.Bottom - d, d, d, 0, 90);
                path.AddArc(rect.X, rect.Bottom - d, d, d, 90, 90);
                path.CloseFigure();
                using (var brush = new SolidBrush(fill))
                {
                    g.FillPath(brush, path);
                }
                if (StrokeWidth > 0)
                {
                    using (var pen = new Pen(StrokeColor, StrokeWidth))
                    {
                        g.DrawPath(pen, path);
                    }
                }
            }

            var textArea = new Rectangle(d / 2 + TextLeftMargin, 0, Width - d - TextLeftMargin, Height);
            if (image != null)
            {
                var y = (Height - image.Height) / 2;
                if (ImageAlign == ButtonImageAlign.Right)
                {
                    g.DrawImage(image, Width - d / 2 - ImageLeftMargin - image.Width, y, image.Width, image.Height);
                    textArea.Width -= image.Width + ImageLeftMargin;
                }
                else
                {
                    g.DrawImage(image, d / 2 + ImageLeftMargin, y, image.Width, image.Height);
                    textArea.X += image.Width + ImageLeftMargin;
                    textArea.Width -= image.Width + ImageLeftMargin;
                }
            }

            var flags = TextFormatFlags.SingleLine | TextFormatFlags.EndEllipsis;
            flags |= TextHorAlign == ButtonTextHorAlign.Left ? TextFormatFlags.Left : TextHorAlign == ButtonTextHorAlign.Right ? TextFormatFlags.Right : TextFormatFlags.HorizontalCenter;
            flags |= TextVertAlign == ButtonTextVertAlign.Top ? TextFormatFlags.Top : TextVertAlign == ButtonTextVertAlign.Bottom ? TextFormatFlags.Bottom : TextFormatFlags.VerticalCenter;
            TextRenderer.DrawText(g, Text, Font, textArea, fore, flags);
        }
    }
}
