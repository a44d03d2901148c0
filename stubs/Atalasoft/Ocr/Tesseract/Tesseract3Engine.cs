// Stand-in for Atalasoft.Ocr.Tesseract.Tesseract3Engine (Atalasoft DotImage OCR). Recognize raises
// ImageTransformation with the page (no preprocessing is done, so ImageOut stays null), then runs
// Debian's `tesseract` command (TSV output) and maps its blocks, lines and words to the page. Without
// the command installed, pages come back with no regions.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using Atalasoft.Imaging;
using Atalasoft.Imaging.Codec;

namespace Atalasoft.Ocr.Tesseract
{
    public class Tesseract3Engine
    {
        private bool iInitialized;
        private bool iAvailable;

        public OcrPreprocessingOptions PreprocessingOptions { get; } = new OcrPreprocessingOptions();

        public event OcrImagePreprocessingEventHandler ImageTransformation;

        public void Initialize()
        {
            try
            {
                ExternalTool.Run("tesseract", "--version");
                iAvailable = true;
            }
            catch (Exception)
            {
                iAvailable = false;
            }
            iInitialized = true;
        }

        public OcrPage Recognize(AtalaImage image)
        {
            if (!iInitialized)
            {
                throw new InvalidOperationException("The OCR engine is not initialized");
            }

            var args = new OcrImagePreprocessingEventArgs { ImageIn = image };
            ImageTransformation?.Invoke(this, args);
            AtalaImage source = args.ImageOut ?? image;

            var page = new OcrPage();
            if (iAvailable)
            {
                string png = ExternalTool.TempPath(".png");
                try
                {
                    using (var fs = File.Create(png))
                    {
                        source.Save(fs, new PngEncoder(), null);
                    }
                    int dpi = (int)source.Bitmap.HorizontalResolution;
                    if (dpi < 70)
                    {
                        dpi = 150;
                    }
                    string tsv = ExternalTool.Run("tesseract", $"\"{png}\" stdout -l eng --dpi {dpi} tsv");
                    Fill(page, tsv);
                }
                finally
                {
                    ExternalTool.Delete(png);
                }
            }
            return page;
        }

        // TSV columns: level page block par line word left top width height conf text.
        private static void Fill(OcrPage page, string tsv)
        {
            var regions = new Dictionary<string, OcrTextRegion>();
            var lines = new Dictionary<string, OcrLine>();
            foreach (string row in tsv.Split('\n'))
            {
                string[] cols = row.TrimEnd('\r').Split('\t');
                if (cols.Length < 11 || !int.TryParse(cols[0], out int level))
                {
                    continue;
                }
                var bounds = new Rectangle(int.Parse(cols[6]), int.Parse(cols[7]), int.Parse(cols[8]), int.Parse(cols[9]));
                string block = cols[2];
                string line = cols[2] + "." + cols[3] + "." + cols[4];
                switch (level)
                {
                    case 2:
                        var region = new OcrTextRegion { Bounds = bounds };
                        regions[block] = region;
                        page.Regions.Add(region);
                        break;
                    case 4:
                        var ocrLine = new OcrLine();
                        lines[line] = ocrLine;
                        if (regions.TryGetValue(block, out OcrTextRegion owner))
                        {
                            owner.Lines.Add(ocrLine);
                        }
                        break;
                    case 5:
                        string text = cols.Length > 11 ? cols[11].Trim() : string.Empty;
                        if (text.Length > 0 && lines.TryGetValue(line, out OcrLine wordLine))
                        {
                            wordLine.Words.Add(new OcrWord { Text = text, Bounds = bounds });
                        }
                        break;
                }
            }
            // Regions and lines that held no words are dropped.
            foreach (OcrTextRegion region in page.Regions)
            {
                region.Lines.RemoveAll(l => l.Words.Count == 0);
            }
            page.Regions.RemoveAll(r => r.Lines.Count == 0);
        }
    }
}
