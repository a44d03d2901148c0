// Stand-in for Atalasoft.Imaging.Codec.Pdf.PdfDecoder (Atalasoft DotImage): PDF pages are rasterised
// by Debian's poppler tools (pdfinfo for the page count, pdftoppm for a page at Resolution dpi).
using System;
using System.Drawing;
using System.IO;
using System.Text.RegularExpressions;

namespace Atalasoft.Imaging.Codec.Pdf
{
    public class PdfDecoder : ImageDecoder
    {
        public int Resolution { get; set; } = 96;

        public override bool IsValidFormat(byte[] header)
        {
            return StartsWith(header, 0x25, 0x50, 0x44, 0x46); // %PDF
        }

        public override ImageInfo GetImageInfo(Stream stream)
        {
            string pdf = ExternalTool.TempPath(".pdf");
            try
            {
                File.WriteAllBytes(pdf, ReadAll(stream));
                string output = ExternalTool.Run("pdfinfo", "\"" + pdf + "\"");
                Match pages = Regex.Match(output, @"^Pages:\s+(\d+)", RegexOptions.Multiline);
                if (!pages.Success)
                {
                    throw new ImageLoadException("Unable to read the PDF page count");
                }
                return new ImageInfo { FrameCount = int.Parse(pages.Groups[1].Value) };
            }
            finally
            {
                ExternalTool.Delete(pdf);
            }
        }

        public override AtalaImage Read(Stream stream, int frameIndex, object progress)
        {
            string pdf = ExternalTool.TempPath(".pdf");
            string prefix = ExternalTool.TempPath("");
            try
            {
                File.WriteAllBytes(pdf, ReadAll(stream));
                int page = frameIndex + 1;
                ExternalTool.Run("pdftoppm", $"-r {Resolution} -f {page} -l {page} -singlefile -png \"{pdf}\" \"{prefix}\"");
                using (var png = new MemoryStream(File.ReadAllBytes(prefix + ".png")))
                {
                    AtalaImage image = new PngDecoder().Read(png, 0, progress);
                    image.Bitmap.SetResolution(Resolution, Resolution);
                    return image;
                }
            }
            finally
            {
                ExternalTool.Delete(pdf);
                ExternalTool.Delete(prefix + ".png");
            }
        }
    }
}
