// Stand-in for Atalasoft.Imaging.ImageProcessing (Atalasoft DotImage): ImageCommand and
// ResampleCommand, resizing with System.Drawing interpolation.
using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Atalasoft.Imaging.ImageProcessing
{
    public enum ResampleMethod
    {
        Default = 0,
        NearestNeighbor = 1,
        BiLinear = 2,
        BiCubic = 3
    }

    public class ImageResults
    {
        public AtalaImage Image { get; internal set; }
        public bool IsImageSourceImage { get; internal set; }
    }

    public abstract class ImageCommand
    {
        public abstract ImageResults Apply(AtalaImage image);
    }

    public class ResampleCommand : ImageCommand
    {
        private readonly int iWidth;
        private readonly Size iSize;
        private readonly ResampleMethod iMethod;

        /// <summary>Resamples to the given width, keeping the aspect ratio.</summary>
        public ResampleCommand(int width) : this(width, ResampleMethod.Default)
        {
        }

        public ResampleCommand(int width, ResampleMethod method)
        {
            iWidth = width;
            iMethod = method;
        }

        public ResampleCommand(Size size, ResampleMethod method)
        {
            iSize = size;
            iMethod = method;
        }

        public override ImageResults Apply(AtalaImage image)
        {
            Size target = iSize;
            if (target.IsEmpty)
            {
                target = new Size(iWidth, Math.Max(1, (int)Math.Round((double)image.Height * iWidth / image.Width)));
            }
            if (target == image.Size)
            {
                return new ImageResults { Image = image, IsImageSourceImage = true };
            }

            var bitmap = new Bitmap(target.Width, target.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            float scale = (float)target.Width / image.Width;
            bitmap.SetResolution(image.Bitmap.HorizontalResolution * scale, image.Bitmap.VerticalResolution * scale);
            using (var g = Graphics.FromImage(bitmap))
            {
                g.InterpolationMode = iMethod == ResampleMethod.NearestNeighbor ? InterpolationMode.NearestNeighbor
                    : iMethod == ResampleMethod.BiLinear ? InterpolationMode.HighQualityBilinear : InterpolationMode.HighQualityBicubic;
                g.PixelOffsetMode = PixelOffsetMode.HighQuality;
                g.Clear(Color.White);
                g.DrawImage(image.Bitmap, new Rectangle(0, 0, target.Width, target.Height));
            }
            return new ImageResults { Image = new AtalaImage(bitmap, image.PixelFormat), IsImageSourceImage = false };
        }
    }
}
