using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using Xunit;

namespace Tests.Pdf
{
    /// <summary>
    /// lorneNix.exe in split mode (no pipe), started as the program is: -split=FILE -limit=KB -splitoutput=DIR [-openpassword=P].
    /// </summary>
    public class LorneNixSplitTests : IDisposable
    {
        // Each part is cut when it and the next page would pass limit*1024 bytes less lorneNix's 512 KB merge overhead.
        private const int LIMIT = 512 + 50;
        private const int PAGES = 6;

        private readonly string iFolder = Path.Combine(Path.GetTempPath(), "lorneNixTest_" + Guid.NewGuid().ToString("N"));

        public LorneNixSplitTests()
        {
            Directory.CreateDirectory(Path.Combine(iFolder, "out"));
        }

        public void Dispose()
        {
            try { Directory.Delete(iFolder, true); } catch { }
        }

        // Pages of distinct widths (so order and completeness can be read back), each ~16 KB of line drawing.
        private string MakeInput(string password)
        {
            Random lRandom = new Random(7);
            using (PdfDocument lDoc = new PdfDocument())
            {
                for (int p = 0; p < PAGES; p++)
                {
                    PdfPage lPage = lDoc.AddPage();
                    lPage.Width = XUnit.FromPoint(400 + p * 10);
                    lPage.Height = XUnit.FromPoint(600);
                    using (XGraphics lGfx = XGraphics.FromPdfPage(lPage))
                    {
                        for (int i = 0; i < 2000; i++)
                            lGfx.DrawLine(XPens.Black, lRandom.Next(400), lRandom.Next(600), lRandom.Next(400), lRandom.Next(600));
                    }
                }
                if (password != null)
                {
                    lDoc.SecuritySettings.UserPassword = password;
                    lDoc.SecuritySettings.OwnerPassword = password;
                }
                string lPath = Path.Combine(iFolder, "report.pdf");
                lDoc.Save(lPath);
                return lPath;
            }
        }

        private string RunLorneNix(params string[] args)
        {
            ProcessStartInfo lStart = new ProcessStartInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "lorneNix.exe"),
                string.Join(" ", args.Select(a => "\"" + a + "\"")))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            using (Process lProcess = Process.Start(lStart))
            {
                string lOutput = lProcess.StandardOutput.ReadToEnd();
                Assert.True(lProcess.WaitForExit(120000), "lorneNix did not finish");
                return lOutput;
            }
        }

        // The parts in order; the page widths they hold, read with the password when given.
        private List<double> ReadParts(string password)
        {
            string lOut = Path.Combine(iFolder, "out");
            string[] lParts = Directory.GetFiles(lOut, "report.part*.pdf")
                .OrderBy(f => int.Parse(Path.GetFileNameWithoutExtension(f).Substring("report.part".Length))).ToArray();
            Assert.Equal(lParts.Length, Directory.GetFiles(lOut).Length);
            Assert.True(lParts.Length > 1, "expected more than one part, got " + lParts.Length);

            List<double> lWidths = new List<double>();
            foreach (string lPart in lParts)
            {
                Assert.True(new FileInfo(lPart).Length < LIMIT * 1024L, lPart + " is over the limit");
                using (PdfDocument lDoc = password == null ? PdfReader.Open(lPart, PdfDocumentOpenMode.Import) : PdfReader.Open(lPart, password, PdfDocumentOpenMode.Import))
                {
                    lWidths.AddRange(lDoc.Pages.Cast<PdfPage>().Select(p => Math.Round(p.Width.Point)));
                }
            }
            return lWidths;
        }

        private static readonly double[] EXPECTED_WIDTHS = Enumerable.Range(0, PAGES).Select(p => 400.0 + p * 10).ToArray();

        [Fact]
        public void Split_WritesPartsUnderTheLimit_KeepingEveryPageInOrder()
        {
            string lInput = MakeInput(null);

            RunLorneNix("-split=" + lInput, "-limit=" + LIMIT, "-splitoutput=" + Path.Combine(iFolder, "out"));

            Assert.Equal(EXPECTED_WIDTHS, ReadParts(null));
        }

        [Fact]
        public void Split_WithOpenPassword_OpensTheInputAndPartsOpenOnlyWithIt()
        {
            string lInput = MakeInput("s3=cret");

            RunLorneNix("-split=" + lInput, "-limit=" + LIMIT, "-splitoutput=" + Path.Combine(iFolder, "out"), "-openpassword=s3=cret");

            Assert.Equal(EXPECTED_WIDTHS, ReadParts("s3=cret"));
            string lFirst = Directory.GetFiles(Path.Combine(iFolder, "out")).First();
            Assert.ThrowsAny<Exception>(() => PdfReader.Open(lFirst, PdfDocumentOpenMode.Import).Dispose());
            Assert.ThrowsAny<Exception>(() => PdfReader.Open(lFirst, "wrong", PdfDocumentOpenMode.Import).Dispose());
        }

        [Fact]
        public void Split_MissingInputFile_WritesNothing()
        {
            string lOutput = RunLorneNix("-split=" + Path.Combine(iFolder, "missing.pdf"), "-limit=" + LIMIT, "-splitoutput=" + Path.Combine(iFolder, "out"));

            Assert.Contains("Input file does not exist", lOutput);
            Assert.Empty(Directory.GetFiles(Path.Combine(iFolder, "out")));
        }
    }
}
