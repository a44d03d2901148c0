// Stand-in for the Atalasoft.Imaging.Codec encoders (Atalasoft DotImage): PNG through
// System.Drawing, TIFF (LZW, multi-page by appending) through LibTiff.NET.
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;

namespace Atalasoft.Imaging.Codec
{
    // The program asks for Lzw (also as the cast value 6) or the default; both are written as LZW.
    public enum TiffCompression
    {
        Default = 0,
        Lzw = 6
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
        /// <summary>When true, each Save adds a page to the TIFF already in the stream.</summary>
        private readonly bool iAppend;

        public TiffEncoder() : this(TiffCompression.Default, false)
        {
        }

        public TiffEncoder(TiffCompression compression) : this(compression, false)
        {
        }

        public TiffEncoder(TiffCompression compression, bool append)
        {
            iAppend = append;
        }

        public override void Save(Stream stream, AtalaImage image, object progress)
        {
            var pages = new List<Tiff.TiffDirectory>();
            if (iAppend && stream.CanSeek && stream.Length > 0)
            {
                stream.Seek(0, SeekOrigin.Begin);
                var existing = new Tiff.TiffFile();
                existing.Read(stream);
                pages.AddRange(existing.Images);
                stream.SetLength(0);
            }
            pages.Add(new Tiff.TiffDirectory(image));
            byte[] data = TiffCodec.Write(pages);
            stream.Write(data, 0, data.Length);
        }
    }
}
