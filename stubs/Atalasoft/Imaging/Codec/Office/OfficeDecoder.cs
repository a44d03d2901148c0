// Stand-in for Atalasoft.Imaging.Codec.Office.OfficeDecoder (Atalasoft DotImage office documents).
// It reads RTF: the text (control words and groups such as the font table removed) is laid out on
// A4 pages at Resolution dpi, 11 pt, with 2 cm margins. Word documents (DOC/DOCX) are not read.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Text;
using System.Globalization;
using System.IO;
using System.Text;

namespace Atalasoft.Imaging.Codec.Office
{
    public class OfficeDecoder : ImageDecoder
    {
        private const float KPageWidthInches = 8.27f;
        private const float KPageHeightInches = 11.69f;
        private const float KMarginInches = 0.79f;
        private const float KFontPoints = 11f;

        public int Resolution { get; set; } = 96;

        public override bool IsValidFormat(byte[] header)
        {
            return StartsWith(header, (byte)'{', (byte)'\\', (byte)'r', (byte)'t', (byte)'f');
        }

        public override ImageInfo GetImageInfo(Stream stream)
        {
            List<List<string>> pages = Layout(ReadAll(stream));
            return new ImageInfo { FrameCount = pages.Count };
        }

        public override AtalaImage Read(Stream stream, int frameIndex, object progress)
        {
            List<List<string>> pages = Layout(ReadAll(stream));
            if (frameIndex < 0 || frameIndex >= pages.Count)
            {
                throw new ArgumentOutOfRangeException(nameof(frameIndex));
            }
            Size size = PageSize();
            var bitmap = new Bitmap(size.Width, size.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            bitmap.SetResolution(Resolution, Resolution);
            using (var g = Graphics.FromImage(bitmap))
            using (var font = CreateFont())
            {
                g.Clear(Color.White);
                g.TextRenderingHint = TextRenderingHint.AntiAlias;
                float margin = KMarginInches * Resolution;
                float lineHeight = font.GetHeight(Resolution);
                float y = margin;
                foreach (string line in pages[frameIndex])
                {
                    g.DrawString(line, font, Brushes.Black, margin, y);
                    y += lineHeight;
                }
            }
            return new AtalaImage(bitmap, PixelFormat.Pixel1bppIndexed);
        }

        private Size PageSize()
        {
            return new Size((int)(KPageWidthInches * Resolution), (int)(KPageHeightInches * Resolution));
        }

        private Font CreateFont()
        {
            return new Font(FontFamily.GenericSansSerif, KFontPoints * Resolution / 72f, GraphicsUnit.Pixel);
        }

        /// <summary>Splits the document's text into pages of wrapped lines.</summary>
        private List<List<string>> Layout(byte[] data)
        {
            string text = RtfText.Extract(data);
            var pages = new List<List<string>> { new List<string>() };
            using (var bitmap = new Bitmap(1, 1))
            using (var g = Graphics.FromImage(bitmap))
            using (var font = CreateFont())
            {
                float width = (KPageWidthInches - 2 * KMarginInches) * Resolution;
                float lineHeight = font.GetHeight(Resolution);
                int linesPerPage = Math.Max(1, (int)((KPageHeightInches - 2 * KMarginInches) * Resolution / lineHeight));
                foreach (string paragraph in text.Split('\n'))
                {
                    foreach (string line in Wrap(g, font, paragraph, width))
                    {
                        if (pages[pages.Count - 1].Count >= linesPerPage)
                        {
                            pages.Add(new List<string>());
                        }
                        pages[pages.Count - 1].Add(line);
                    }
                }
            }
            return pages;
        }

        private static IEnumerable<string> Wrap(Graphics g, Font font, string paragraph, float width)
        {
            string[] words = paragraph.Split(' ');
            var line = new StringBuilder();
            foreach (string word in words)
            {
                string candidate = line.Length == 0 ? word : line + " " + word;
                if (line.Length > 0 && g.MeasureString(candidate, font).Width > width)
                {
                    yield return line.ToString();
                    line.Clear();
                    line.Append(word);
                }
                else
                {
                    line.Clear();
                    line.Append(candidate);
                }
            }
            yield return line.ToString();
        }
    }

    /// <summary>Reads the plain text of an RTF document.</summary>
    internal static class RtfText
    {
        private static readonly HashSet<string> KSkippedDestinations = new HashSet<string>
        {
            "fonttbl", "colortbl", "stylesheet", "info", "pict", "header", "footer", "listtable", "listoverridetable", "generator", "themedata", "datastore", "latentstyles"
        };

        internal static string Extract(byte[] data)
        {
            // RTF is 7-bit, with \'hh escapes in the document's code page (Windows-1252 here); text
            // that Ocr wrapped in RTF keeps its source encoding, so valid UTF-8 is read as UTF-8.
            string rtf;
            try
            {
                rtf = new UTF8Encoding(false, true).GetString(data).TrimStart('\uFEFF').TrimEnd('\0');
            }
            catch (DecoderFallbackException)
            {
                rtf = Encoding.GetEncoding(1252).GetString(data).TrimEnd('\0');
            }
            var output = new StringBuilder();
            var skipStack = new Stack<bool>();
            bool skip = false;
            int i = 0;
            while (i < rtf.Length)
            {
                char c = rtf[i];
                if (c == '{')
                {
                    skipStack.Push(skip);
                    i++;
                    // {\* ...} is an ignorable destination.
                    if (i + 1 < rtf.Length && rtf[i] == '\\' && rtf[i + 1] == '*')
                    {
                        skip = true;
                    }
                }
                else if (c == '}')
                {
                    skip = skipStack.Count > 0 ? skipStack.Pop() : false;
                    i++;
                }
                else if (c == '\\')
                {
                    i++;
                    if (i >= rtf.Length)
                    {
                        break;
                    }
                    char n = rtf[i];
                    if (n == '\\' || n == '{' || n == '}')
                    {
                        if (!skip) output.Append(n);
                        i++;
                    }
                    else if (n == '\'')
                    {
                        if (i + 2 < rtf.Length && int.TryParse(rtf.Substring(i + 1, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out int code))
                        {
                            if (!skip) output.Append(Encoding.GetEncoding(1252).GetString(new[] { (byte)code }));
                        }
                        i += 3;
                    }
                    else if (n == '\r' || n == '\n')
                    {
                        if (!skip) output.Append('\n');
                        i++;
                    }
                    else if (char.IsLetter(n))
                    {
                        int start = i;
                        while (i < rtf.Length && char.IsLetter(rtf[i])) i++;
                        string word = rtf.Substring(start, i - start);
                        int pstart = i;
                        if (i < rtf.Length && (rtf[i] == '-' || char.IsDigit(rtf[i])))
                        {
                            i++;
                            while (i < rtf.Length && char.IsDigit(rtf[i])) i++;
                        }
                        string param = rtf.Substring(pstart, i - pstart);
                        if (i < rtf.Length && rtf[i] == ' ')
                        {
                            i++;
                        }
                        if (KSkippedDestinations.Contains(word))
                        {
                            skip = true;
                        }
                        else if (!skip)
                        {
                            switch (word)
                            {
                                case "par":
                                case "line":
                                    output.Append('\n');
                                    break;
                                case "tab":
                                    output.Append(' ');
                                    break;
                                case "u":
                                    if (int.TryParse(param, out int u))
                                    {
                                        output.Append((char)(u < 0 ? u + 65536 : u));
                                        // the replacement character that follows \uN
                                        if (i < rtf.Length && rtf[i] != '\\' && rtf[i] != '{' && rtf[i] != '}') i++;
                                    }
                                    break;
                            }
                        }
                    }
                    else
                    {
                        // control symbols such as \~ \- \_
                        if (!skip && n == '~') output.Append(' ');
                        i++;
                    }
                }
                else if (c == '\r' || c == '\n')
                {
                    i++;
                }
                else
                {
                    if (!skip) output.Append(c);
                    i++;
                }
            }
            return output.ToString();
        }
    }

    /// <summary>
    /// Office documents through Microsoft Office automation. Office is not available here, so this
    /// decoder recognises no file and reads nothing.
    /// </summary>
    public class OfficeAdapterDecoder : ImageDecoder
    {
        public bool PreventInteractivity { get; set; }
        public int Resolution { get; set; } = 96;

        public override bool IsValidFormat(byte[] header)
        {
            return false;
        }

        public override ImageInfo GetImageInfo(Stream stream)
        {
            throw new NotSupportedException("Office documents need Microsoft Office");
        }

        public override AtalaImage Read(Stream stream, int frameIndex, object progress)
        {
            throw new NotSupportedException("Office documents need Microsoft Office");
        }
    }
}
