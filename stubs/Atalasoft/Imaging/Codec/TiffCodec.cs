// Part of the Atalasoft DotImage stand-in: TIFF reading and writing with LibTiff.NET.
// Pages are written at their image's declared depth: 1-bit (min-is-white), 4/8-bit grey or 24-bit RGB.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using BitMiracle.LibTiff.Classic;
using Atalasoft.Imaging.Codec.Tiff;

namespace Atalasoft.Imaging.Codec
{
    internal static class TiffCodec
    {
        private static BitMiracle.LibTiff.Classic.Tiff Open(byte[] data)
        {
            var tif = BitMiracle.LibTiff.Classic.Tiff.ClientOpen("in", "r", new MemoryStream(data), new TiffStream());
            if (tif == null)
            {
                throw new ImageLoadException("Not a readable TIFF");
            }
            return tif;
        }

        internal static ImageInfo GetInfo(byte[] data)
        {
            using (var tif = Open(data))
            {
                return new ImageInfo { FrameCount = tif.NumberOfDirectories() };
            }
        }

        internal static List<AtalaImage> ReadAll(byte[] data)
        {
            var images = new List<AtalaImage>();
            using (var tif = Open(data))
            {
                int count = tif.NumberOfDirectories();
                for (int i = 0; i < count; i++)
                {
                    tif.SetDirectory((short)i);
                    images.Add(ReadCurrent(tif));
                }
            }
            return images;
        }

        internal static AtalaImage ReadFrame(byte[] data, int frame)
        {
            using (var tif = Open(data))
            {
                if (frame < 0 || frame >= tif.NumberOfDirectories() || !tif.SetDirectory((short)frame))
                {
                    throw new ArgumentOutOfRangeException(nameof(frame));
                }
                return ReadCurrent(tif);
            }
        }

        private static PixelFormat FormatOf(BitMiracle.LibTiff.Classic.Tiff tif)
        {
            FieldValue[] bpsField = tif.GetField(TiffTag.BITSPERSAMPLE);
            FieldValue[] sppField = tif.GetField(TiffTag.SAMPLESPERPIXEL);
            int bps = bpsField == null ? 1 : bpsField[0].ToInt();
            int spp = sppField == null ? 1 : sppField[0].ToInt();
            if (spp == 1)
            {
                switch (bps)
                {
                    case 1: return PixelFormat.Pixel1bppIndexed;
                    case 4: return PixelFormat.Pixel4bppIndexed;
                    case 8: return PixelFormat.Pixel8bppIndexed;
                }
            }
            return PixelFormat.Pixel24bppBgr;
        }

        private static AtalaImage ReadCurrent(BitMiracle.LibTiff.Classic.Tiff tif)
        {
            int width = tif.GetField(TiffTag.IMAGEWIDTH)[0].ToInt();
            int height = tif.GetField(TiffTag.IMAGELENGTH)[0].ToInt();
            PixelFormat format = FormatOf(tif);
            int[] raster = new int[width * height];
            if (!tif.ReadRGBAImageOriented(width, height, raster, Orientation.TOPLEFT))
            {
                throw new ImageLoadException("Unable to read TIFF page");
            }
            // LibTiff gives ABGR; the bitmap wants ARGB.
            for (int i = 0; i < raster.Length; i++)
            {
                int p = raster[i];
                raster[i] = (p & unchecked((int)0xff00ff00)) | ((p & 0xff) << 16) | ((p >> 16) & 0xff);
            }
            var image = new AtalaImage(new Bitmap(width, height, System.Drawing.Imaging.PixelFormat.Format32bppArgb), format);
            image.SetPixels(raster);
            FieldValue[] xres = tif.GetField(TiffTag.XRESOLUTION);
            FieldValue[] yres = tif.GetField(TiffTag.YRESOLUTION);
            if (xres != null && yres != null && xres[0].ToFloat() > 0 && yres[0].ToFloat() > 0)
            {
                image.Bitmap.SetResolution(xres[0].ToFloat(), yres[0].ToFloat());
            }
            return image;
        }

        internal static byte[] Write(IList<TiffDirectory> pages)
        {
            var ms = new MemoryStream();
            using (var tif = BitMiracle.LibTiff.Classic.Tiff.ClientOpen("out", "w", ms, new TiffStream()))
            {
                for (int p = 0; p < pages.Count; p++)
                {
                    WritePage(tif, pages[p].Image, p, pages.Count);
                    tif.WriteDirectory();
                }
                tif.Flush();
                return ms.ToArray();
            }
        }

        private static void WritePage(BitMiracle.LibTiff.Classic.Tiff tif, AtalaImage image, int page, int pageCount)
        {
            int width = image.Width, height = image.Height;
            int depth = image.ColorDepth;
            if (depth > 8)
            {
                depth = 24;
            }

            tif.SetField(TiffTag.IMAGEWIDTH, width);
            tif.SetField(TiffTag.IMAGELENGTH, height);
            tif.SetField(TiffTag.SUBFILETYPE, FileType.PAGE);
            tif.SetField(TiffTag.PAGENUMBER, page, pageCount);
            tif.SetField(TiffTag.PLANARCONFIG, PlanarConfig.CONTIG);
            tif.SetField(TiffTag.ORIENTATION, Orientation.TOPLEFT);
            tif.SetField(TiffTag.XRESOLUTION, (double)image.Bitmap.HorizontalResolution);
            tif.SetField(TiffTag.YRESOLUTION, (double)image.Bitmap.VerticalResolution);
            tif.SetField(TiffTag.RESOLUTIONUNIT, ResUnit.INCH);
            if (depth == 24)
            {
                tif.SetField(TiffTag.BITSPERSAMPLE, 8);
                tif.SetField(TiffTag.SAMPLESPERPIXEL, 3);
                tif.SetField(TiffTag.PHOTOMETRIC, Photometric.RGB);
            }
            else
            {
                tif.SetField(TiffTag.BITSPERSAMPLE, depth);
                tif.SetField(TiffTag.SAMPLESPERPIXEL, 1);
                tif.SetField(TiffTag.PHOTOMETRIC, depth == 1 ? Photometric.MINISWHITE : Photometric.MINISBLACK);
            }
            tif.SetField(TiffTag.COMPRESSION, Compression.LZW);
            tif.SetField(TiffTag.ROWSPERSTRIP, tif.DefaultStripSize(0));

            int[] pixels = image.GetPixels();
            int rowBytes = depth == 24 ? width * 3 : (width * depth + 7) / 8;
            byte[] row = new byte[rowBytes];
            for (int y = 0; y < height; y++)
            {
                Array.Clear(row, 0, row.Length);
                for (int x = 0; x < width; x++)
                {
                    int argb = pixels[y * width + x];
                    switch (depth)
                    {
                        case 24:
                            int rgb = AtalaPixelFormatChanger.Quantise(argb, PixelFormat.Pixel24bppBgr);
                            row[x * 3] = (byte)((rgb >> 16) & 0xff);
                            row[x * 3 + 1] = (byte)((rgb >> 8) & 0xff);
                            row[x * 3 + 2] = (byte)(rgb & 0xff);
                            break;
                        case 8:
                            row[x] = (byte)AtalaImage.Luminance(argb);
                            break;
                        case 4:
                            int v = AtalaImage.Luminance(argb) >> 4;
                            row[x >> 1] |= (byte)((x & 1) == 0 ? v << 4 : v);
                            break;
                        default:
                            if (AtalaImage.Luminance(argb) < 128)
                            {
                                row[x >> 3] |= (byte)(0x80 >> (x & 7));
                            }
                            break;
                    }
                }
                if (!tif.WriteScanline(row, y))
                {
                    throw new IOException("Unable to write TIFF row");
                }
            }
        }
    }
}
