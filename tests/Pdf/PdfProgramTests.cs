using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using Xunit;

namespace Tests.Pdf
{
    /// <summary>
    /// The work behind lorroTec's and lorneNix's pipe modes (whose Message-mode pipes Mono lacks), through the
    /// private methods their Main calls.
    /// </summary>
    public class PdfProgramTests : IDisposable
    {
        private readonly string iFolder = Path.Combine(Path.GetTempPath(), "pdfProgramTest_" + Guid.NewGuid().ToString("N"));

        public PdfProgramTests()
        {
            Directory.CreateDirectory(iFolder);
        }

        public void Dispose()
        {
            try { Directory.Delete(iFolder, true); } catch { }
        }

        private static object Call(Assembly program, string method, params object[] args)
        {
            return program.GetType(program.GetName().Name + ".Program").GetMethod(method, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, args);
        }

        private static string PdfToText(string file, string password)
        {
            ProcessStartInfo lStart = new ProcessStartInfo("pdftotext", "-upw \"" + password + "\" \"" + file + "\" -") { UseShellExecute = false, RedirectStandardOutput = true };
            using (Process lProcess = Process.Start(lStart))
            {
                string lText = lProcess.StandardOutput.ReadToEnd();
                lProcess.WaitForExit();
                return lText;
            }
        }

        [Fact]
        public void LorroTec_RenderInProcess_MakesAPdfOfThePage()
        {
            object[] lArgs = { "Header", Encoding.UTF8.GetBytes("<html><body><p>Hello from lorroTec</p></body></html>"), null, false, 95 };
            Call(typeof(lorroTec.RLog).Assembly, "RenderInProcess", lArgs);

            string lFile = Path.Combine(iFolder, "page.pdf");
            File.WriteAllBytes(lFile, (byte[])lArgs[2]);
            Assert.Contains("Hello from lorroTec", PdfToText(lFile, ""));
        }

        [Fact]
        public void LorneNix_StreamedMerge_NumbersWatermarksAndEncrypts()
        {
            byte[] lPage;
            using (PdfDocument lDoc = new PdfDocument())
            using (MemoryStream lStream = new MemoryStream())
            {
                lDoc.AddPage();
                lDoc.Save(lStream, false);
                lPage = lStream.ToArray();
            }
            Assembly lLorneNix = typeof(Niche.Utility.RLog).Assembly;
            Niche.Utility.RLog.Initialise("talveVo/merger_log.txt");

            // As Main runs it: merge, stamp (no offset, total from the merge), write with the password.
            object lMerged = Call(lLorneNix, "MergePdfs", new List<MemoryStream> { new MemoryStream(lPage), new MemoryStream(lPage) }, null);
            lMerged = Call(lLorneNix, "RenderPageNumbersAndWatermark", lMerged, true, 0, 0, "DRAFT\nCOPY", 0);
            string lFile = Path.Combine(iFolder, "merged.pdf");
            Call(lLorneNix, "WritePdf", lMerged, lFile, 1, 1, true, Encoding.UTF8.GetBytes("pw"));

            Assert.ThrowsAny<Exception>(() => PdfReader.Open(lFile, PdfDocumentOpenMode.Import).Dispose());
            using (PdfDocument lDoc = PdfReader.Open(lFile, "pw", PdfDocumentOpenMode.Import))
                Assert.Equal(2, lDoc.PageCount);
            Assert.Contains("Page 2 of 2", PdfToText(lFile, "pw"));
        }
    }
}
