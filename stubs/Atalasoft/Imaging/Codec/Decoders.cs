// Stand-in for the Atalasoft.Imaging.Codec decoder registry and the raster decoders (Atalasoft DotImage).
// PNG, JPEG and BMP are read with System.Drawing, TIFF with LibTiff.NET (see TiffCodec.cs).
// TGA is not read. PDF is in Pdf/PdfDecoder.cs, RTF in Office/OfficeDecoder.cs.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using Atalasoft.Imaging.ImageProcessing.Document;

namespace Atalasoft.Imaging.Codec
{
    public class ImageInfo
    {
        public int FrameCount { get; internal set; }
    }

    public abstract class ImageDecoder
    {
        /// <summary>True when the header bytes are of this decoder's format.</summary>
        public abstract bool IsValidFormat(byte[] header);

        public abstract ImageInfo GetImageInfo(Stream stream);

        public abstract AtalaImage Read(Stream stream, int frameIndex, object progress);

        public virtual int GetFrameCount(Stream stream)
        {
            return GetImageInfo(stream).FrameCount;
        }

        /// <summary>Reads the rest of the stream from its position, leaving the position where it was.</summary>
        internal static byte[] ReadAll(Stream stream)
        {
            long start = stream.CanSeek ? stream.Position : 0;
            var ms = new MemoryStream();
            stream.CopyTo(ms);
            if (stream.CanSeek)
            {
                stream.Seek(start, SeekOrigin.Begin);
            }
            return ms.ToArray();
        }

        internal static bool StartsWith(byte[] data, params byte[] magic)
        {
            if (data == null || data.Length < magic.Length)
            {
                return false;
            }
            for (int i = 0; i < magic.Length; i++)
            {
                if (data[i] != magic[i])
                {
                    return false;
                }
            }
            return true;
        }
    }

    public class DecoderCollection : List<ImageDecoder>
    {
    }

    public static class RegisteredDecoders
    {
        private const int KHeaderSize = 64;

        public static DecoderCollection Decoders { get; } = new DecoderCollection
        {
            new JpegDecoder(),
            new PngDecoder(),
            new BmpDecoder(),
            new TiffDecoder()
        };

        public static ImageDecoder GetDecoder(Stream stream)
        {
            byte[] header = new byte[KHeaderSize];
            long start = stream.Position;
            int read = 0, n;
            while (read < header.Length && (n = stream.Read(header, read, header.Length - read)) > 0)
            {
                read += n;
            }
            stream.Seek(start, SeekOrigin.Begin);
            if (read < header.Length)
            {
                Array.Resize(ref header, read);
            }
            foreach (ImageDecoder decoder in Decoders)
            {
                if (decoder.IsValidFormat(header))
                {
                    return decoder;
                }
            }
            return null;
        }

        public static ImageInfo GetImageInfo(Stream stream)
        {
            ImageDecoder decoder = GetDecoder(stream);
            if (decoder == null)
            {
                throw new ImageLoadException("No registered decoder can read this image");
            }
            return decoder.GetImageInfo(stream);
        }
    }

    /// <summary>Single-frame formats that System.Drawing reads.</summary>
    public abstract class GdiDecoder : ImageDecoder
    {
        public override ImageInfo GetImageInfo(Stream stream)
        {
            using (var image = Load(stream))
            {
                return new ImageInfo { FrameCount = 1 };
            }
        }

        public override AtalaImage Read(Stream stream, int frameIndex, object progress)
        {
            if (frameIndex != 0)
            {
                throw new ArgumentOutOfRangeException(nameof(frameIndex));
            }
            return Load(stream);
        }

        private static AtalaImage Load(Stream stream)
        {
            using (var ms = new MemoryStream(ReadAll(stream)))
            using (var bitmap = new Bitmap(ms))
            {
                PixelFormat format;
                switch (bitmap.PixelFormat)
                {
                    case System.Drawing.Imaging.PixelFormat.Format1bppIndexed:
                        format = PixelFormat.Pixel1bppIndexed;
                        break;
                    case System.Drawing.Imaging.PixelFormat.Format4bppIndexed:
                        format = PixelFormat.Pixel4bppIndexed;
                        break;
                    case System.Drawing.Imaging.PixelFormat.Format8bppIndexed:
                        format = PixelFormat.Pixel8bppIndexed;
                        break;
                    default:
                        format = PixelFormat.Pixel24bppBgr;
                        break;
                }
                var copy = new Bitmap(bitmap.Width, bitmap.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                copy.SetResolution(bitmap.HorizontalResolution, bitmap.VerticalResolution);
                using (var g = Graphics.FromImage(copy))
                {
                    g.Clear(Color.White);
                    g.DrawImage(bitmap, new Rectangle(0, 0, bitmap.Width, bitmap.Height));
                }
                return new AtalaImage(copy, format);
            }
        }
    }

    public class PngDecoder : GdiDecoder
    {
        public override bool IsValidFormat(byte[] header)
        {
            return StartsWith(header, 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A);
        }
    }

    public class JpegDecoder : GdiDecoder
    {
        public override bool IsValidFormat(byte[] header)
        {
            return StartsWith(header, 0xFF, 0xD8, 0xFF);
        }
    }

    public class BmpDecoder : GdiDecoder
    {
        public override bool IsValidFormat(byte[] header)
        {
            return StartsWith(header, 0x42, 0x4D) && header.Length >= 14;
        }
    }

    /// <summary>TGA files are not read: the format has no signature and no reader is served.</summary>
    public class TgaDecoder : ImageDecoder
    {
        public override bool IsValidFormat(byte[] header)
        {
            return false;
        }

        public override ImageInfo GetImageInfo(Stream stream)
        {
            throw new NotSupportedException("TGA images are not supported");
        }

        public override AtalaImage Read(Stream stream, int frameIndex, object progress)
        {
            throw new NotSupportedException("TGA images are not supported");
        }
    }

    public class TiffDecoder : ImageDecoder
    {
        public ResampleDocumentMethod ScaledResampleMethod { get; set; }

        public override bool IsValidFormat(byte[] header)
        {
            return StartsWith(header, 0x49, 0x49, 0x2A, 0x00) || StartsWith(header, 0x4D, 0x4D, 0x00, 0x2A);
        }

        public override ImageInfo GetImageInfo(Stream stream)
        {
            return TiffCodec.GetInfo(ReadAll(stream));
        }

        public override AtalaImage Read(Stream stream, int frameIndex, object progress)
        {
            return TiffCodec.ReadFrame(ReadAll(stream), frameIndex);
        }
    }
}
