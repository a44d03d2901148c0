// Stand-in for Atalasoft.Imaging.AtalaImage and its pixel formats (Atalasoft DotImage).
// An image is a 32-bpp System.Drawing bitmap that keeps the declared pixel format; the pixels
// are quantised to that format (1-bit threshold, 4/8-bit grey, 24-bit colour) when it changes,
// and encoders write the declared depth.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using Atalasoft.Imaging.Codec;

namespace Atalasoft.Imaging
{
    public enum PixelFormat
    {
        Pixel1bppIndexed,
        Pixel4bppIndexed,
        Pixel8bppIndexed,
        Pixel8bppGrayscale,
        Pixel24bppBgr,
        Pixel32bppBgra
    }

    public class Palette
    {
        private readonly Color[] iEntries;

        internal Palette(int size)
        {
            iEntries = new Color[size];
            for (int i = 0; i < size; i++)
            {
                int v = size == 1 ? 0 : i * 255 / (size - 1);
                iEntries[i] = Color.FromArgb(v, v, v);
            }
        }

        public void SetEntry(int index, Color color)
        {
            iEntries[index] = color;
        }

        public Color GetEntry(int index)
        {
            return iEntries[index];
        }

        public int Colors => iEntries.Length;
    }

    public class AtalaImage : IDisposable
    {
        internal Bitmap Bitmap { get; private set; }
        public PixelFormat PixelFormat { get; private set; }
        public Palette Palette { get; private set; }

        public AtalaImage(Stream stream) : this(stream, 0)
        {
        }

        public AtalaImage(Stream stream, int frame)
        {
            ImageDecoder decoder = RegisteredDecoders.GetDecoder(stream);
            if (decoder == null)
            {
                throw new ImageLoadException("No registered decoder can read this image");
            }
            AtalaImage read = decoder.Read(stream, frame, null);
            Take(read.Bitmap, read.PixelFormat);
        }

        public AtalaImage(int width, int height, PixelFormat pixelFormat)
        {
            var bitmap = new Bitmap(width, height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            using (var g = Graphics.FromImage(bitmap))
            {
                g.Clear(Color.White);
            }
            Take(bitmap, pixelFormat);
        }

        // Takes ownership of a bitmap; its pixels are copied into a 32-bpp bitmap.
        internal AtalaImage(Bitmap bitmap, PixelFormat pixelFormat)
        {
            Take(bitmap, pixelFormat);
        }

        private void Take(Bitmap source, PixelFormat pixelFormat)
        {
            if (source.PixelFormat == System.Drawing.Imaging.PixelFormat.Format32bppArgb)
            {
                Bitmap = source;
            }
            else
            {
                Bitmap = new Bitmap(source.Width, source.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                Bitmap.SetResolution(source.HorizontalResolution, source.VerticalResolution);
                using (var g = Graphics.FromImage(Bitmap))
                {
                    g.Clear(Color.White);
                    g.DrawImage(source, new Rectangle(0, 0, source.Width, source.Height));
                }
                source.Dispose();
            }
            PixelFormat = pixelFormat;
            Palette = new Palette(PaletteSize(pixelFormat));
        }

        public int Width => Bitmap.Width;
        public int Height => Bitmap.Height;
        public Size Size => Bitmap.Size;

        public int ColorDepth => DepthOf(PixelFormat);

        internal static int DepthOf(PixelFormat format)
        {
            switch (format)
            {
                case PixelFormat.Pixel1bppIndexed: return 1;
                case PixelFormat.Pixel4bppIndexed: return 4;
                case PixelFormat.Pixel8bppIndexed:
                case PixelFormat.Pixel8bppGrayscale: return 8;
                case PixelFormat.Pixel32bppBgra: return 32;
                default: return 24;
            }
        }

        private static int PaletteSize(PixelFormat format)
        {
            switch (format)
            {
                case PixelFormat.Pixel1bppIndexed: return 2;
                case PixelFormat.Pixel4bppIndexed: return 16;
                case PixelFormat.Pixel8bppIndexed:
                case PixelFormat.Pixel8bppGrayscale: return 256;
                default: return 0;
            }
        }

        public void Save(Stream stream, ImageEncoder encoder, object progress = null)
        {
            encoder.Save(stream, this, progress);
        }

        public void FillRectangle(Rectangle rect, Color color)
        {
            using (var g = Graphics.FromImage(Bitmap))
            using (var brush = new SolidBrush(color))
            {
                g.FillRectangle(brush, rect);
            }
        }

        public AtalaImage Clone()
        {
            var copy = new AtalaImage((Bitmap)Bitmap.Clone(), PixelFormat);
            for (int i = 0; i < Palette.Colors; i++)
            {
                copy.Palette.SetEntry(i, Palette.GetEntry(i));
            }
            return copy;
        }

        public void Dispose()
        {
            Bitmap?.Dispose();
        }

        // Reads the 32-bpp pixels as ARGB ints (row-major).
        internal int[] GetPixels()
        {
            var data = Bitmap.LockBits(new Rectangle(0, 0, Width, Height), ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            try
            {
                var pixels = new int[Width * Height];
                for (int y = 0; y < Height; y++)
                {
                    Marshal.Copy(data.Scan0 + y * data.Stride, pixels, y * Width, Width);
                }
                return pixels;
            }
            finally
            {
                Bitmap.UnlockBits(data);
            }
        }

        internal void SetPixels(int[] pixels)
        {
            var data = Bitmap.LockBits(new Rectangle(0, 0, Width, Height), ImageLockMode.WriteOnly, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            try
            {
                for (int y = 0; y < Height; y++)
                {
                    Marshal.Copy(pixels, y * Width, data.Scan0 + y * data.Stride, Width);
                }
            }
            finally
            {
                Bitmap.UnlockBits(data);
            }
        }

        // Luminance of an ARGB pixel composited over white.
        internal static int Luminance(int argb)
        {
            int a = (argb >> 24) & 0xff, r = (argb >> 16) & 0xff, g = (argb >> 8) & 0xff, b = argb & 0xff;
            r = (r * a + 255 * (255 - a)) / 255;
            g = (g * a + 255 * (255 - a)) / 255;
            b = (b * a + 255 * (255 - a)) / 255;
            return (r * 299 + g * 587 + b * 114) / 1000;
        }
    }

    /// <summary>Changes an image's pixel format, quantising its pixels.</summary>
    public class AtalaPixelFormatChanger
    {
        public AtalaImage ChangePixelFormat(AtalaImage image, PixelFormat pixelFormat)
        {
            var result = new AtalaImage((Bitmap)image.Bitmap.Clone(), pixelFormat);
            int[] pixels = result.GetPixels();
            for (int i = 0; i < pixels.Length; i++)
            {
                pixels[i] = Quantise(pixels[i], pixelFormat);
            }
            result.SetPixels(pixels);
            return result;
        }

        internal static int Quantise(int argb, PixelFormat format)
        {
            int v;
            switch (format)
            {
                case PixelFormat.Pixel1bppIndexed:
                    v = AtalaImage.Luminance(argb) < 128 ? 0 : 255;
                    break;
                case PixelFormat.Pixel4bppIndexed:
                    v = (AtalaImage.Luminance(argb) >> 4) * 17;
                    break;
                case PixelFormat.Pixel8bppIndexed:
                case PixelFormat.Pixel8bppGrayscale:
                    v = AtalaImage.Luminance(argb);
                    break;
                case PixelFormat.Pixel32bppBgra:
                    return argb;
                default:
                    {
                        int a = (argb >> 24) & 0xff;
                        if (a == 255)
                        {
                            return argb;
                        }
                        int r = (((argb >> 16) & 0xff) * a + 255 * (255 - a)) / 255;
                        int g = (((argb >> 8) & 0xff) * a + 255 * (255 - a)) / 255;
                        int b = ((argb & 0xff) * a + 255 * (255 - a)) / 255;
                        return unchecked((int)0xff000000) | (r << 16) | (g << 8) | b;
                    }
            }
            return unchecked((int)0xff000000) | (v << 16) | (v << 8) | v;
        }
    }

    public class IncompatiblePixelFormatException : Exception
    {
        public IncompatiblePixelFormatException(string message) : base(message)
        {
        }
    }

    public class ImageLoadException : Exception
    {
        public ImageLoadException(string message) : base(message)
        {
        }

        public ImageLoadException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}
