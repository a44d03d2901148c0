using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Xsl;
using App.Reports;
using ExtractCore.Patient;
using ExtractCore.Utility;
using XmlUtil = ExtractCore.Utility.Xml;

namespace App.WebService
{
    /// <summary>
    /// Turns a request into its report: the patient XML (redacted, with the ticked attachment pages
    /// realised) goes through the definition's XSLT into HTML, lorroTec.exe renders HTML to PDF and
    /// lorneNix.exe merges the page PDFs held in the <see cref="RenderCache"/> into the output file,
    /// adding page numbers, watermark and password.
    /// </summary>
    public class ReportRenderer
    {
        public enum RenderFormat
        {
            PDF,
            HTML
        }

        private static string iLorroTecPath = "lorroTec.exe";
        private static string iLorneNixPath = "lorneNix.exe";

        private Redacter iRedacter;

        public Request Request { get; set; }

        public ReportRenderer(Redacter aRedacter)
        {
            this.iRedacter = aRedacter;
        }

        /// <summary>
        /// Finds the two helper programs, which are installed beside iGPR.exe.
        /// </summary>
        public static void Initialise()
        {
            iLorroTecPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "lorroTec.exe");
            iLorneNixPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "lorneNix.exe");

            if (!File.Exists(iLorroTecPath) || !File.Exists(iLorneNixPath))
            {
                RLog.Log("ReportRenderer: PDF helper programs not found in " + AppDomain.CurrentDomain.BaseDirectory);
            }
        }

        #region Helper processes

        /// <summary>
        /// Starts a helper program that connects back to a new message pipe, and waits until it has
        /// connected. Returns null if the program ends without connecting.
        /// </summary>
        internal static NamedPipeServerStream StartHelper(string aExePath, string aArguments, string aPipeName, string aWorkingDirectory, out Process aProcess)
        {
            NamedPipeServerStream lPipe = new NamedPipeServerStream(aPipeName, PipeDirection.InOut, 1, PipeTransmissionMode.Message, PipeOptions.Asynchronous);

            ProcessStartInfo lStartInfo = new ProcessStartInfo(aExePath, aArguments)
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                WorkingDirectory = string.IsNullOrEmpty(aWorkingDirectory) ? AppDomain.CurrentDomain.BaseDirectory : aWorkingDirectory
            };
            try
            {
                aProcess = Process.Start(lStartInfo);
            }
            catch
            {
                lPipe.Dispose();
                throw;
            }

            var lConnect = lPipe.WaitForConnectionAsync();
            while (!lConnect.Wait(250))
            {
                if (aProcess.HasExited)
                {
                    RLog.Log("ReportRenderer: " + Path.GetFileName(aExePath) + " ended without connecting (exit code " + aProcess.ExitCode + ")");
                    lPipe.Dispose();
                    return null;
                }
            }

            return lPipe;
        }

        private static bool ReadFully(Stream aStream, byte[] aBuffer)
        {
            int lRead = 0;
            while (lRead < aBuffer.Length)
            {
                int n = aStream.Read(aBuffer, lRead, aBuffer.Length - lRead);
                if (n <= 0)
                {
                    return false;
                }
                lRead += n;
            }
            return true;
        }

        /// <summary>
        /// Renders HTML to PDF through lorroTec.exe: the header text and the HTML go over the pipe as
        /// two messages of the lengths given on its command line, and the reply is a 4-byte length
        /// followed by the PDF (length 0 when the conversion failed).
        /// </summary>
        public static bool RenderToPdf(Stream aHtml, Stream aPdf, string aHeaderText = "")
        {
            try
            {
                // Callers may hand over a stream left at its end by the XSLT transform.
                aHtml.Seek(0, SeekOrigin.Begin);
                byte[] lHtml = new byte[aHtml.Length];
                if (!ReadFully(aHtml, lHtml))
                {
                    return false;
                }

                // lorroTec reads the header as its own message, so it is never sent empty.
                byte[] lHeader = Encoding.UTF8.GetBytes(string.IsNullOrEmpty(aHeaderText) ? " " : aHeaderText);

                string lPipeName = "lorroTec_" + Guid.NewGuid().ToString("N");
                string lArgs = string.Format("pipename={0} headerlen={1} datalen={2}", lPipeName, lHeader.Length, lHtml.Length);

                Process lProcess;
                using (NamedPipeServerStream lPipe = StartHelper(iLorroTecPath, lArgs, lPipeName, null, out lProcess))
                {
                    if (lPipe == null)
                    {
                        return false;
                    }

                    lPipe.Write(lHeader, 0, lHeader.Length);
                    lPipe.Write(lHtml, 0, lHtml.Length);
                    lPipe.Flush();

                    byte[] lLength = new byte[4];
                    if (!ReadFully(lPipe, lLength))
                    {
                        RLog.Log("ReportRenderer: lorroTec closed the pipe without a reply");
                        return false;
                    }

                    int lPdfLength = BitConverter.ToInt32(lLength, 0);
                    if (lPdfLength <= 0)
                    {
                        RLog.Log("ReportRenderer: lorroTec failed to convert the HTML");
                        return false;
                    }

                    byte[] lPdf = new byte[lPdfLength];
                    if (!ReadFully(lPipe, lPdf))
                    {
                        return false;
                    }

                    aPdf.Write(lPdf, 0, lPdf.Length);
                }

                lProcess.WaitForExit(10000);
                return true;
            }
            catch (Exception e)
            {
                RLog.Log("ReportRenderer: RenderToPdf failed");
                RLog.Log(e.ToString());
                return false;
            }
        }

        /// <summary>
        /// Merges the pages of the cache into aOutputFilename through lorneNix.exe (render cache
        /// mode). The output name, password, cache key and watermark go over the pipe in that order;
        /// lorneNix answers "{page}|" for each page merged, then 'y' or 'n'.
        /// </summary>
        private static Status MergeRenderCache(RenderCache aCache, int aPageCount, string aOutputFilename, ReportExporter.ExportData aData, BackgroundWorker aWorker)
        {
            byte[] lFilename = Encoding.UTF8.GetBytes(aOutputFilename);
            byte[] lPassword = Encoding.UTF8.GetBytes(aData.EncryptionKey ?? "");
            byte[] lKey = Encoding.UTF8.GetBytes(aCache.Key);
            byte[] lWatermark = Encoding.UTF8.GetBytes(aData.WatermarkText ?? "");

            string lPipeName = "lorneNix_" + Guid.NewGuid().ToString("N");
            StringBuilder lArgs = new StringBuilder();
            lArgs.AppendFormat("-pipename={0} -filenamelength={1} -enckeylength={2} -addpagenumbers=1", lPipeName, lFilename.Length, lKey.Length);
            if (lPassword.Length > 0)
                lArgs.AppendFormat(" -passlength={0}", lPassword.Length);
            if (lWatermark.Length > 0)
                lArgs.AppendFormat(" -watermarklength={0}", lWatermark.Length);
            if (aData.UseSplitRendering && aData.PagesPerPdf > 0)
                lArgs.AppendFormat(" -maxpagesperpdf={0}", aData.PagesPerPdf);
            if (aData.DeferRender)
                lArgs.Append(" -deferrender=1");

            Process lProcess;
            using (NamedPipeServerStream lPipe = StartHelper(iLorneNixPath, lArgs.ToString(), lPipeName, null, out lProcess))
            {
                if (lPipe == null)
                {
                    return new StatusApp(Status.Results.Failure, StatusApp.Codes.Pdf_Failure_GenerationFailed);
                }

                lPipe.Write(lFilename, 0, lFilename.Length);
                if (lPassword.Length > 0)
                    lPipe.Write(lPassword, 0, lPassword.Length);
                lPipe.Write(lKey, 0, lKey.Length);
                if (lWatermark.Length > 0)
                    lPipe.Write(lWatermark, 0, lWatermark.Length);
                lPipe.Flush();

                byte[] lBuffer = new byte[256];
                StringBuilder lToken = new StringBuilder();
                int lRead;
                while ((lRead = lPipe.Read(lBuffer, 0, lBuffer.Length)) > 0)
                {
                    foreach (char c in Encoding.UTF8.GetString(lBuffer, 0, lRead))
                    {
                        if (c == 'y' || c == 'n')
                        {
                            lProcess.WaitForExit(10000);
                            if (c == 'y')
                                return Status.SuccessStatus();

                            RLog.Log("ReportRenderer: lorneNix failed to merge the report");
                            return new StatusApp(Status.Results.Failure, StatusApp.Codes.Pdf_Failure_GenerationFailed);
                        }

                        if (c == '|')
                        {
                            int lPage;
                            if (int.TryParse(lToken.ToString(), out lPage) && aPageCount > 0)
                                aWorker?.ReportProgress(Math.Min(100, 50 + (lPage + 1) * 50 / aPageCount), string.Format("Merging page {0} of {1}", lPage + 1, aPageCount));
                            lToken.Clear();
                        }
                        else
                        {
                            lToken.Append(c);
                        }
                    }
                }
            }

            RLog.Log("ReportRenderer: lorneNix closed the pipe without a result");
            return new StatusApp(Status.Results.Failure, StatusApp.Codes.Pdf_Failure_GenerationFailed);
        }

        #endregion

        #region XML and XSLT

        private static Status LoadXslt(string aUrl, string aAltUrl, out XslCompiledTransform aTransform)
        {
            aTransform = null;
            string lXsl;
            Status lStatus = DownloadManager.GetFile(aUrl, out lXsl, DownloadManager.FileType.Xslt, aAltUrl ?? "");
            if (!lStatus.IsSuccess())
            {
                return lStatus;
            }

            aTransform = LoadXsltData(lXsl);
            return Status.SuccessStatus();
        }

        private static XslCompiledTransform LoadXsltData(string aXsl)
        {
            XslCompiledTransform lTransform = new XslCompiledTransform();
            using (XmlReader lReader = XmlReader.Create(new StringReader(aXsl)))
            {
                lTransform.Load(lReader);
            }
            return lTransform;
        }

        private static byte[] Transform(XslCompiledTransform aTransform, XmlDocument aDoc, Dictionary<string, string> aArguments)
        {
            XsltArgumentList lArgs = new XsltArgumentList();
            if (aArguments != null)
            {
                foreach (KeyValuePair<string, string> arg in aArguments)
                {
                    lArgs.AddParam(arg.Key, string.Empty, arg.Value ?? "");
                }
            }

            using (MemoryStream lOutput = new MemoryStream())
            {
                aTransform.Transform(aDoc.CreateNavigator(), lArgs, lOutput);
                return lOutput.ToArray();
            }
        }

        /// <summary>
        /// The redacted patient XML of the request. With aRealiseAttachments each ticked attachment
        /// held in the cache carries one FileData (PNG, redactions burned in) per ticked page; other
        /// attachments carry no file data.
        /// </summary>
        private XmlDocument GetReportXml(Request aRequest, bool aRealiseAttachments, string aInteractiveXml = null)
        {
            if (this.iRedacter != null)
            {
                this.iRedacter.SetComplianceMode(false);
                this.iRedacter.SetExcludedItems(aRequest.Patient, true, aRequest.Definition.ExcludeFullyRedacted);
            }

            XmlDocument lDoc = new XmlDocument();
            lDoc.XmlResolver = null;
            lDoc.LoadXml(aRequest.ToXml(true));

            if (!string.IsNullOrEmpty(aInteractiveXml))
            {
                XmlDocument lReportData = new XmlDocument();
                lReportData.LoadXml(aInteractiveXml);
                lDoc.GetElementsByTagName("Patient")[0].AppendChild(lDoc.ImportNode(lReportData.DocumentElement, true));
            }

            foreach (XmlNode lNode in lDoc.GetElementsByTagName("Attachment").Cast<XmlNode>().ToList())
            {
                Attachment lAttachment;
                aRequest.Patient.Attachments.Dictionary().TryGetValue(XmlUtil.GetValue(lNode, "Id"), out lAttachment);

                bool lRealise = aRealiseAttachments && lAttachment != null && lAttachment.Ticked && aRequest.Cache != null;

                // A background report has a new, empty cache: put in the ticked attachments that still
                // hold their data (AddAttachmentToCache skips one already cached).
                if (lRealise && !string.IsNullOrEmpty(lAttachment.FileData))
                    aRequest.Cache.AddAttachmentToCache(lAttachment);

                if (lRealise && aRequest.Cache.AttachmentExistsInCache(lAttachment))
                {
                    XmlDocument lAttachmentDoc = new XmlDocument();
                    lAttachmentDoc.LoadXml(lNode.OuterXml);
                    aRequest.Cache.PopulateAttachmentXml(lAttachmentDoc, lAttachment, Ocr.GetRealiseOptions(), aRequest);
                    lNode.ParentNode.ReplaceChild(lDoc.ImportNode(lAttachmentDoc.DocumentElement, true), lNode);
                }
                else
                {
                    foreach (XmlNode lFileData in lNode.SelectNodes("FileData").Cast<XmlNode>().ToList())
                    {
                        lNode.RemoveChild(lFileData);
                    }
                }
            }

            return lDoc;
        }

        private static Dictionary<string, string> GetTransformArguments(ReportExporter.ExportData aData)
        {
            Dictionary<string, string> lArgs = new Dictionary<string, string>(aData.TransformArguments ?? new Dictionary<string, string>());
            lArgs["includeMedicationIssues"] = aData.IncludeMedicationIssues ? "true" : "false";
            lArgs["copyToPatient"] = aData.RenderCopyToPatientSection ? "true" : "false";
            lArgs["copyToPatientUrl"] = aData.CopyToPatientUrl ?? "";
            if (!string.IsNullOrEmpty(aData.HeaderOverride))
                lArgs["header"] = aData.HeaderOverride;
            if (!string.IsNullOrEmpty(aData.FooterOverride))
                lArgs["footer"] = aData.FooterOverride;
            return lArgs;
        }

        #endregion

        #region Report rendering

        /// <summary>
        /// Renders the whole report (or only its front page, the SarHeader stylesheet) as HTML or as
        /// one PDF held in memory.
        /// </summary>
        public Status RenderRequest(Request aRequest, RenderFormat aFormat, bool aFrontPageOnly, out byte[] aData, BackgroundWorker aWorker, string aHeader = "", string aFooter = "")
        {
            aData = new byte[0];
            try
            {
                aWorker?.ReportProgress(10, "Building report");

                XslCompiledTransform lTransform;
                Status lStatus = aFrontPageOnly
                    ? LoadXslt(DownloadManager.GetPredefinedUrl(DownloadManager.XsltType.SarHeader), "", out lTransform)
                    : LoadXslt(aRequest.Definition.XsltUrl, aRequest.Definition.XsltAltUrl, out lTransform);
                if (!lStatus.IsSuccess())
                {
                    return lStatus;
                }

                Dictionary<string, string> lArgs = new Dictionary<string, string>();
                if (!string.IsNullOrEmpty(aHeader))
                    lArgs["header"] = aHeader;
                if (!string.IsNullOrEmpty(aFooter))
                    lArgs["footer"] = aFooter;

                byte[] lHtml = Transform(lTransform, GetReportXml(aRequest, !aFrontPageOnly), lArgs);
                if (aFormat == RenderFormat.HTML)
                {
                    aData = lHtml;
                    return Status.SuccessStatus();
                }

                aWorker?.ReportProgress(50, "Rendering PDF");
                using (MemoryStream lHtmlStream = new MemoryStream(lHtml))
                using (MemoryStream lPdfStream = new MemoryStream())
                {
                    if (!RenderToPdf(lHtmlStream, lPdfStream, aRequest.Definition.RenderSettings.PdfHeaderText))
                    {
                        return new StatusApp(Status.Results.Failure, StatusApp.Codes.Pdf_Failure_GenerationFailed);
                    }
                    aData = lPdfStream.ToArray();
                }
                return Status.SuccessStatus();
            }
            catch (Exception e)
            {
                RLog.Log("ReportRenderer: RenderRequest failed");
                RLog.Log(e.ToString());
                return new Status(e);
            }
        }

        /// <summary>
        /// The request's report XML (redacted, attachment pages realised), transformed by the
        /// stylesheet at aXsltPath when one is given.
        /// </summary>
        public Status ConvertXml(Request aRequest, string aXsltPath, out byte[] aData, BackgroundWorker aWorker)
        {
            aData = new byte[0];
            try
            {
                aWorker?.ReportProgress(10, "Building report XML");
                XmlDocument lDoc = GetReportXml(aRequest, true);

                if (string.IsNullOrEmpty(aXsltPath))
                {
                    aData = Encoding.UTF8.GetBytes(lDoc.OuterXml);
                }
                else
                {
                    XslCompiledTransform lTransform = new XslCompiledTransform();
                    lTransform.Load(aXsltPath);
                    aData = Transform(lTransform, lDoc, null);
                }
                return Status.SuccessStatus();
            }
            catch (Exception e)
            {
                RLog.Log("ReportRenderer: ConvertXml failed");
                RLog.Log(e.ToString());
                return new Status(e);
            }
        }

        /// <summary>
        /// Renders the report into aOutputFilename: the body (through the definition's XSLT, or the
        /// no-attachment XSLT when nothing is attached) is rendered to PDF into a render cache, then
        /// lorneNix merges the cache and writes the file with page numbers, watermark and password.
        /// </summary>
        public Status RenderRequestNew(Request aRequest, BackgroundWorker aWorker, string aOutputFilename, ReportExporter.ExportData aData)
        {
            try
            {
                aWorker?.ReportProgress(5, "Building report");

                bool lNoAttachments = !aRequest.Patient.Attachments.Dictionary().Values.Any(a => a.Ticked);
                RenderingSettings lSettings = aRequest.Definition.RenderSettings;

                XslCompiledTransform lTransform;
                Status lStatus = (lSettings.UseXsltForNoAttachments && lNoAttachments)
                    ? LoadXslt(lSettings.NoAttachmentXsltUrl, "", out lTransform)
                    : LoadXslt(aRequest.Definition.XsltUrl, aRequest.Definition.XsltAltUrl, out lTransform);
                if (!lStatus.IsSuccess())
                {
                    return lStatus;
                }

                byte[] lHtml = Transform(lTransform, GetReportXml(aRequest, true), GetTransformArguments(aData));

                using (RenderCache lCache = new RenderCache())
                {
                    aWorker?.ReportProgress(25, "Rendering PDF");
                    lStatus = this.AddHtmlToCache(lCache, lHtml, lSettings.PdfHeaderText);
                    if (!lStatus.IsSuccess())
                    {
                        return lStatus;
                    }

                    aWorker?.ReportProgress(50, "Merging PDF");
                    return MergeRenderCache(lCache, lCache.Entries.Count, aOutputFilename, aData, aWorker);
                }
            }
            catch (Exception e)
            {
                RLog.Log("ReportRenderer: RenderRequestNew failed");
                RLog.Log(e.ToString());
                return new Status(e);
            }
        }

        private Status AddHtmlToCache(RenderCache aCache, byte[] aHtml, string aHeaderText)
        {
            using (MemoryStream lHtmlStream = new MemoryStream(aHtml))
            using (MemoryStream lPdfStream = new MemoryStream())
            {
                if (!RenderToPdf(lHtmlStream, lPdfStream, aHeaderText) || !aCache.AddToCache(lPdfStream.ToArray()))
                {
                    return new StatusApp(Status.Results.Failure, StatusApp.Codes.Pdf_Failure_GenerationFailed);
                }
            }
            return Status.SuccessStatus();
        }

        /// <summary>
        /// Renders a smart report into aOutputFilename: the main template and the extra templates
        /// the fields chose, each an XSLT over the report XML with its ReportData, then each ticked
        /// attachment through the attachment template, merged by lorneNix as in RenderRequestNew.
        /// </summary>
        public Status RenderInteractiveReport(Request aRequest, List<InteractiveReportFieldData> aFields, List<InteractiveReportRenderTemplate> aTemplates, BackgroundWorker aWorker, Dictionary<string, string> aArguments, string aOutputFilename, ReportExporter.ExportData aData)
        {
            try
            {
                InteractiveReportData lInteractive = aRequest.Definition.InteractiveData;
                Dictionary<string, string> lArgs = GetTransformArguments(aData);
                if (aArguments != null)
                {
                    foreach (KeyValuePair<string, string> arg in aArguments)
                        lArgs[arg.Key] = arg.Value;
                }

                List<InteractiveReportRenderTemplate> lTemplates = new List<InteractiveReportRenderTemplate> { lInteractive.MainTemplate };
                lTemplates.AddRange(aTemplates);

                XmlDocument lDoc = GetReportXml(aRequest, false, aData.InteractiveXmlData);

                using (RenderCache lCache = new RenderCache())
                {
                    foreach (InteractiveReportRenderTemplate lTemplate in lTemplates)
                    {
                        if (lTemplate.RenderType != InteractiveReportRenderType.Xsl)
                        {
                            RLog.Log("ReportRenderer: template " + lTemplate.Url + " is not an XSLT template, skipped");
                            continue;
                        }

                        XslCompiledTransform lTransform;
                        Status lStatus = LoadXslt(lTemplate.Url, "", out lTransform);
                        if (!lStatus.IsSuccess())
                        {
                            return lStatus;
                        }

                        aWorker?.ReportProgress(10, "Rendering " + lTemplate.Url);
                        lStatus = this.AddHtmlToCache(lCache, Transform(lTransform, lDoc, lArgs), aRequest.Definition.RenderSettings.PdfHeaderText);
                        if (!lStatus.IsSuccess())
                        {
                            return lStatus;
                        }
                    }

                    if (!string.IsNullOrEmpty(lInteractive.AttachmentTemplateUrl))
                    {
                        XslCompiledTransform lAttachmentTransform;
                        Status lStatus = LoadXslt(lInteractive.AttachmentTemplateUrl, "", out lAttachmentTransform);
                        if (!lStatus.IsSuccess())
                        {
                            return lStatus;
                        }

                        XmlDocument lAttachmentsDoc = GetReportXml(aRequest, true);
                        foreach (XmlNode lNode in lAttachmentsDoc.GetElementsByTagName("Attachment"))
                        {
                            if (lNode.SelectNodes("FileData").Count == 0)
                                continue;

                            XmlDocument lAttachmentDoc = new XmlDocument();
                            lAttachmentDoc.LoadXml(lNode.OuterXml);
                            lStatus = this.AddHtmlToCache(lCache, Transform(lAttachmentTransform, lAttachmentDoc, lArgs), aRequest.Definition.RenderSettings.PdfHeaderText);
                            if (!lStatus.IsSuccess())
                            {
                                return lStatus;
                            }
                        }
                    }

                    if (lCache.Entries.Count == 0)
                    {
                        return new StatusApp(Status.Results.Failure, StatusApp.Codes.Pdf_Failure_GenerationFailed);
                    }

                    aWorker?.ReportProgress(50, "Merging PDF");
                    return MergeRenderCache(lCache, lCache.Entries.Count, aOutputFilename, aData, aWorker);
                }
            }
            catch (Exception e)
            {
                RLog.Log("ReportRenderer: RenderInteractiveReport failed");
                RLog.Log(e.ToString());
                return new Status(e);
            }
        }

        /// <summary>
        /// The HTML preview of the report: aXml through the stylesheet text aXsl. With
        /// aIncludeAttachments the request's realised attachment pages are put into the XML first.
        /// </summary>
        public void RenderToHtmlPreview(Request aRequest, string aXml, string aXsl, bool aIncludeAttachments, out byte[] aHtml, BackgroundWorker aWorker, Dictionary<string, string> aArguments)
        {
            aWorker?.ReportProgress(10, "Building preview");

            XmlDocument lDoc;
            if (aIncludeAttachments)
            {
                lDoc = GetReportXml(aRequest, true);
            }
            else
            {
                lDoc = new XmlDocument();
                lDoc.XmlResolver = null;
                lDoc.LoadXml(aXml);
            }

            aHtml = Transform(LoadXsltData(aXsl), lDoc, aArguments);
        }

        /// <summary>
        /// Compliance XML holds each attachment's kept pages as one multi-page TIFF, with the
        /// original page numbers in FileData/@Pages. Each page becomes its own FileData (PNG) with
        /// the redactions drawn in compliance style, so the report's HTML can show it.
        /// </summary>
        public static void ConvertMultipageTiffsCompliance(XmlDocument aDoc, Request aRequest)
        {
            foreach (XmlNode lNode in aDoc.GetElementsByTagName("Attachment").Cast<XmlNode>().ToList())
            {
                XmlNode lFileData = lNode.SelectSingleNode("FileData");
                XmlNode lRedactionXml = lNode.SelectSingleNode("RedactionXml");
                if (lFileData == null || lRedactionXml == null || string.IsNullOrEmpty(lFileData.InnerText) || lFileData.Attributes["Pages"] == null)
                {
                    continue;
                }

                List<int> lPageIndexes = lFileData.Attributes["Pages"].Value.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToList();
                List<MemoryStream> lPages = new List<MemoryStream>();
                using (MemoryStream lTiff = new MemoryStream(Convert.FromBase64String(lFileData.InnerText)))
                {
                    int lCount = Ocr.GetTiffPageCount(lTiff);
                    for (int i = 0; i < lCount; i++)
                    {
                        lTiff.Seek(0, SeekOrigin.Begin);
                        using (Atalasoft.Imaging.AtalaImage lImage = new Atalasoft.Imaging.AtalaImage(lTiff, i))
                        {
                            MemoryStream lPage = new MemoryStream();
                            lImage.Save(lPage, new Atalasoft.Imaging.Codec.PngEncoder());
                            lPages.Add(lPage);
                        }
                    }
                }

                Ocr.RealiseRedactionsCompliance(lPages, lPageIndexes, Encoding.UTF8.GetString(Convert.FromBase64String(lRedactionXml.InnerText)), aRequest);

                for (int i = 0; i < lPages.Count; i++)
                {
                    XmlElement lPageData = aDoc.CreateElement("FileData");
                    lPageData.SetAttribute("Page", i < lPageIndexes.Count ? lPageIndexes[i].ToString() : i.ToString());
                    lPageData.InnerText = Convert.ToBase64String(lPages[i].ToArray());
                    lNode.InsertBefore(lPageData, lFileData);
                    lPages[i].Dispose();
                }
                lNode.RemoveChild(lFileData);
            }
        }

        #endregion

        #region Worker process entry points

        /// <summary>
        /// Worker mode "pdfgenerate": renders aPageCount HTML pages read from standard input.
        /// </summary>
        public static int RenderToPdfAsSeperateProcess_Child(int aPageCount, int aFrontPageCount)
        {
            return RenderPagesFromStandardInput(0, aPageCount, aFrontPageCount);
        }

        /// <summary>
        /// Worker mode "pdfchunk": renders the aChunkSize pages from aChunkStart read from standard
        /// input.
        /// </summary>
        public static int RenderSubPdf_OutOfProcessDirect(int aChunkStart, int aChunkSize, int aFrontPageCount)
        {
            return RenderPagesFromStandardInput(aChunkStart, aChunkSize, aFrontPageCount);
        }

        /// <summary>
        /// Standard input holds the header text, then each page's HTML, each as a 4-byte length and
        /// its bytes; each page's PDF goes to standard output the same way (length 0 when it failed).
        /// Front pages, those numbered below aFrontPageCount, are rendered without the header.
        /// Returns 0 when every page rendered, 1 otherwise.
        /// </summary>
        private static int RenderPagesFromStandardInput(int aFirstPage, int aCount, int aFrontPageCount)
        {
            Initialise();
            int lReturn = 0;
            try
            {
                using (Stream lInput = Console.OpenStandardInput())
                using (Stream lOutput = Console.OpenStandardOutput())
                {
                    string lHeader = Encoding.UTF8.GetString(ReadBlock(lInput));
                    for (int i = aFirstPage; i < aFirstPage + aCount; i++)
                    {
                        byte[] lPdf = new byte[0];
                        using (MemoryStream lHtml = new MemoryStream(ReadBlock(lInput)))
                        using (MemoryStream lPdfStream = new MemoryStream())
                        {
                            if (RenderToPdf(lHtml, lPdfStream, i < aFrontPageCount ? "" : lHeader))
                                lPdf = lPdfStream.ToArray();
                            else
                                lReturn = 1;
                        }

                        RLog.Log(string.Format("Rendered page {0} ({1} bytes)", i, lPdf.Length));
                        lOutput.Write(BitConverter.GetBytes(lPdf.Length), 0, 4);
                        lOutput.Write(lPdf, 0, lPdf.Length);
                        lOutput.Flush();
                    }
                }
            }
            catch (Exception e)
            {
                RLog.Log(e.ToString());
                lReturn = 1;
            }
            return lReturn;
        }

        private static byte[] ReadBlock(Stream aInput)
        {
            byte[] lLength = new byte[4];
            if (!ReadFully(aInput, lLength))
                throw new EndOfStreamException();
            byte[] lData = new byte[BitConverter.ToInt32(lLength, 0)];
            if (!ReadFully(aInput, lData))
                throw new EndOfStreamException();
            return lData;
        }

        #endregion
    }
}
