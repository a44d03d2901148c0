// Stand-in for Atalasoft.Imaging.Codec.Tiff.TiffFile/TiffDirectory (Atalasoft DotImage): a TIFF
// as a list of pages that can be read, copied between files and saved (LibTiff.NET).
using System;
using System.Collections.Generic;
using System.IO;

namespace Atalasoft.Imaging.Codec.Tiff
{
    public class TiffDirectory : IDisposable
    {
        internal AtalaImage Image { get; private set; }

        public TiffDirectory(AtalaImage image) : this(image, TiffCompression.Lzw)
        {
        }

        // The page keeps its own copy, so the caller may dispose the image. Pages are written LZW.
        public TiffDirectory(AtalaImage image, TiffCompression compression)
        {
            Image = image.Clone();
        }

        public void Dispose()
        {
            Image?.Dispose();
        }
    }

    public class TiffDirectoryCollection : List<TiffDirectory>
    {
    }

    public class TiffFile
    {
        public TiffDirectoryCollection Images { get; } = new TiffDirectoryCollection();

        public void Read(Stream stream)
        {
            var ms = new MemoryStream();
            stream.CopyTo(ms);
            foreach (AtalaImage image in TiffCodec.ReadAll(ms.ToArray()))
            {
                Images.Add(new TiffDirectory(image));
                image.Dispose();
            }
        }

        public void Save(Stream stream)
        {
            byte[] data = TiffCodec.Write(Images);
            stream.Write(data, 0, data.Length);
        }
    }
}
