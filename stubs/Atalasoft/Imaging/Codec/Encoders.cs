// Stand-in for the Atalasoft.Imaging.Codec encoders (Atalasoft DotImage): PNG through
// System.Drawing, TIFF (LZW, multi-page by appending) through LibTiff.NET.
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;

namespace Atalasoft.Imaging.Codec
{
    public enum TiffCompression
    {
        Default = 0,
        NoCompression = 1,
        Group3FaxEncoding = 2,
        Group4FaxEncoding = 4,
        JpegCompression = 5,
        Lzw = 6,
        Deflate = 7,
        PackBits = 8
    }

    public abstract class ImageEncoder
    {
        public abstract void Save(Stream stream, AtalaImage image, object progress);
    }

    public class PngEncoder : ImageEncoder
    {
        public override void Save(Stream stream, AtalaImage image, object progress)
        {
            image.Bitmap.Save(stream, ImageFormat.Png);
        }
    }

    public class TiffEncoder : ImageEncoder
    {
        public TiffCompression Compression { get; set; }

        /// <summary>When true, each Save adds a page to the TIFF already in the stream.</summary>
        public bool Append { get; set; }

        public TiffEncoder() : this(TiffCompression.Default, false)
        {
        }

        public TiffEncoder(TiffCompression compression) : this(compression, false)
        {
        }

        public TiffEncoder(TiffCompression compression, bool append)
        {
            Compression = compression;
            Append = append;
        }

        public override void Save(Stream stream, AtalaImage image, object progress)
        {
            var pages = new List<Tiff.TiffDirectory>();
            if (Append && stream.CanSeek && stream.Length > 0)
            {
                stream.Seek(0, SeekOrigin.Begin);
                var existing = new Tiff.TiffFile();
                existing.Read(stream);
                pages.AddRange(existing.Images);
                stream.SetLength(0);
            }
            pages.Add(new Tiff.TiffDirectory(image, Compression));
            byte[] data = TiffCodec.Write(pages);
            stream.Write(data, 0, data.Length);
        }
    }
}
