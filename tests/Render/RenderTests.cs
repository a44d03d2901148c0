using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;
using App;
using App.Utility;
using App.WebService;
using Atalasoft.Imaging;
using Atalasoft.Imaging.Codec.Tiff;
using ExtractCore.Patient.Extract;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using Xunit;

namespace Tests.Render
{
    /// <summary>
    /// Pages the App puts into its render cache are read by lorneNix.exe's render-cache mode: same
    /// folder, and lorneNix's decryption opens what Helpers.Encrypt wrote.
    /// </summary>
    public class RenderCacheTests
    {
        [Fact]
        public void CachedPage_IsReadBackByLorneNix()
        {
            byte[] lPage = Encoding.UTF8.GetBytes("%PDF-1.4 a page of the report " + new string('x', 2000));
            // The folder lorneNix's render-cache mode lists.
            string lFolder = Path.Combine(Path.GetTempPath(), "Niche", "talveVo", "RenderCache");

            using (RenderCache lCache = new RenderCache())
            {
                Assert.True(lCache.AddToCache(lPage));

                byte[] lStored;
                using (FileStream lFile = new FileStream(Path.Combine(lFolder, lCache.Filename + "_0.bin"), FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Write | FileShare.Delete))
                using (MemoryStream lCopy = new MemoryStream())
                {
                    lFile.CopyTo(lCopy);
                    lStored = lCopy.ToArray();
                }
                Assert.NotEqual(lPage, lStored);

                Assembly lLorneNix = Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "lorneNix.exe"));
                MethodInfo lDecrypt = lLorneNix.GetType("lorneNix.Program").GetMethod("Decrypt", BindingFlags.NonPublic | BindingFlags.Static);
                byte[] lRead = (byte[])lDecrypt.Invoke(null, new object[] { lStored, lCache.Key, lStored.Length });

                Assert.Equal(lPage, lRead);
            }
        }
    }

    /// <summary>
    /// The compliance report's XML keeps each attachment's pages as one multi-page TIFF with the
    /// original page numbers in FileData/@Pages; ConvertMultipageTiffsCompliance turns it into one
    /// PNG FileData per page, numbered as in the attachment, for the report's HTML.
    /// </summary>
    public class ComplianceTiffTests
    {
        [Fact]
        public void MultipageTiff_BecomesOnePngPerKeptPage()
        {
            // Written as the compliance XML holds it (Ocr.DiscardNonRedactedPages keeps pages 0 and 2).
            string lTiff;
            TiffFile lFile = new TiffFile();
            using (AtalaImage lFirst = new AtalaImage(100, 50, Atalasoft.Imaging.PixelFormat.Pixel24bppBgr))
            using (AtalaImage lSecond = new AtalaImage(120, 50, Atalasoft.Imaging.PixelFormat.Pixel24bppBgr))
            using (MemoryStream lStream = new MemoryStream())
            {
                lFile.Images.Add(new TiffDirectory(lFirst));
                lFile.Images.Add(new TiffDirectory(lSecond));
                lFile.Save(lStream);
                lTiff = Convert.ToBase64String(lStream.ToArray());
            }

            // No redaction pages: the pages are converted and left as they are.
            XmlDocument lDoc = new XmlDocument();
            lDoc.LoadXml("<Patient><Attachment><Id>A1</Id><RedactionXml>" + Convert.ToBase64String(Encoding.UTF8.GetBytes("<Pages></Pages>")) +
                "</RedactionXml><FileData Pages=\"0,2\">" + lTiff + "</FileData></Attachment></Patient>");

            ReportRenderer.ConvertMultipageTiffsCompliance(lDoc, new Request());

            XmlNodeList lPages = lDoc.SelectNodes("//Attachment/FileData");
            Assert.Equal(2, lPages.Count);
            Assert.Equal(new[] { "0", "2" }, lPages.Cast<XmlElement>().Select(e => e.GetAttribute("Page")));
            Assert.Equal(new[] { 100, 120 }, lPages.Cast<XmlElement>().Select(e =>
            {
                byte[] lPng = Convert.FromBase64String(e.InnerText);
                Assert.Equal(0x89, lPng[0]);
                using (Image lImage = Image.FromStream(new MemoryStream(lPng)))
                    return lImage.Width;
            }));
        }

        [Fact]
        public void DiscardNonRedactedPages_ReadsEachAttachmentsOwnTicks()
        {
            string lTiff;
            TiffFile lFile = new TiffFile();
            using (AtalaImage lImage = new AtalaImage(100, 50, Atalasoft.Imaging.PixelFormat.Pixel24bppBgr))
            using (MemoryStream lStream = new MemoryStream())
            {
                lFile.Images.Add(new TiffDirectory(lImage));
                lFile.Save(lStream);
                lTiff = Convert.ToBase64String(lStream.ToArray());
            }
            string lRedactions = Convert.ToBase64String(Encoding.UTF8.GetBytes("<Pages><Page pageindex=\"0\" /><Page pageindex=\"1\" /></Pages>"));
            Func<string, string, string> lAttachment = (aFirst, aSecond) => "<Attachment><RedactionXml>" + lRedactions + "</RedactionXml><FileData>" + lTiff +
                "</FileData><TickedPages><Page index=\"0\" included=\"" + aFirst + "\" /><Page index=\"1\" included=\"" + aSecond + "\" /></TickedPages></Attachment>";

            // No annotations: only the pages that each attachment's own TickedPages leaves out are kept.
            XmlDocument lDoc = new XmlDocument();
            lDoc.LoadXml("<Patient>" + lAttachment("True", "False") + lAttachment("False", "True") + "</Patient>");
            foreach (XmlNode lNode in lDoc.SelectNodes("//Attachment"))
            {
                Ocr.DiscardNonRedactedPages(lNode);
            }

            Assert.Equal(new[] { "1", "0" }, lDoc.SelectNodes("//Attachment/FileData").Cast<XmlElement>().Select(e => e.GetAttribute("Pages")));
        }
    }

    /// <summary>
    /// PdfEncryptor (qpdf's C library, mapped to libqpdf by iGPR.exe.config) protects the
    /// encrypted compliance report with the export's password.
    /// </summary>
    public class PdfEncryptorTests
    {
        [Fact]
        public void EncryptPdfBytes_OpensOnlyWithThePassword()
        {
            byte[] lPdf;
            using (PdfDocument lDoc = new PdfDocument())
            using (MemoryStream lStream = new MemoryStream())
            {
                lDoc.AddPage();
                lDoc.Save(lStream);
                lPdf = lStream.ToArray();
            }

            byte[] lEncrypted;
            Assert.True(PdfEncryptor.EncryptPdfBytes(lPdf, out lEncrypted, "s3cret"));

            using (PdfDocument lOpened = PdfReader.Open(new MemoryStream(lEncrypted), "s3cret", PdfDocumentOpenMode.Import))
            {
                Assert.Equal(1, lOpened.PageCount);
            }
            Assert.ThrowsAny<Exception>(() => PdfReader.Open(new MemoryStream(lEncrypted), PdfDocumentOpenMode.Import).Dispose());
            Assert.ThrowsAny<Exception>(() => PdfReader.Open(new MemoryStream(lEncrypted), "wrong", PdfDocumentOpenMode.Import).Dispose());
        }
    }
}
