using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Atalasoft.Imaging;
using Atalasoft.Imaging.Codec;
using Atalasoft.Imaging.Codec.Tiff;
using Atalasoft.Ocr;
using Atalasoft.Annotate;
using System.Diagnostics;
using ExtractCore.Utility;
using System.ComponentModel;
using App.WebService;
using System.Linq;
using ExtractCore.Patient;
using System.Xml;
using System.Drawing;
using App.Niche;
using App.Dialogs;
using App.Utility;
using Atalasoft.Imaging.ImageProcessing;
using Atalasoft.Imaging.Drawing;
using App.CustomControls;
using Newtonsoft.Json;
using AnnotationData = App.Niche.AnnotationData;
using OcrPage = App.Niche.OcrPage;
using OcrWord = App.Niche.OcrWord;

namespace App
{
    /// <summary>
    /// Every member is static or constant, so the stylesheet, brush cache and word counts below are
    /// shared by all attachments and all callers in the process.
    /// </summary>
    class Ocr
    {
        /// <summary>
        /// Default maximum page width in pixels for ConvertFile_InProcess. Wider pages are
        /// resampled down to it, unless a positive definition override replaces it or a generated
        /// report asks for a larger target width.
        /// </summary>
        public const int KMaximumImageWidth = 1280;
        /// <summary>
        /// Bit depths used as conversion targets: 8 maps to 8-bit indexed, 4 to 4-bit indexed (ECG
        /// pages and the "medium" quality setting) and 1 to black and white.
        /// </summary>
        public const int KColourBitsPerPixel = 8;
        public const int KColourEcgBitsPerPixel = 4;
        public const int KBlackWhiteBitsPerPixel = 1;

        /// <summary>
        /// Black at alpha 50. RealiseImageRedactions compares each rectangle's fill with this
        /// colour by ARGB value and skips any exact match, so rectangles filled with it are never
        /// burned into exported pages.
        /// </summary>
        public static Color KPatientNameHighlightColor = Color.FromArgb(50, 0, 0, 0);

        /// <summary>
        /// Extensions that FixPlaintextAttachment wraps into RTF. The two Kettering extensions also
        /// appear here, which is why FixPlaintextAttachment tries the Kettering HTML route first
        /// and falls back to plain wrapping when that returns false.
        /// </summary>
        private static string[] plaintextExtensions = new string[] { ".dnf", ".txt", ".csv", ".cs", ".js", ".xml", ".ket", ".kettering" };
        /// <summary>
        /// Extensions LoadECG will try to parse. SaveColourDepth also checks this list against the
        /// extension left inside the file name.
        /// </summary>
        private static string[] ecgExtensions = new string[] { ".dcm", ".scp" };

        private static string[] KKetteringExtensions = new string[] { ".ket", ".kettering" };

        private static string[] KCDAXExtensions = new string[] { ".cda", ".cdax" };
        /// <summary>
        /// Extensions that ConvertFile_InProcess sends straight to RenderHTML, before any content
        /// sniffing.
        /// </summary>
        private static string[] KHTMLExtensions = new string[] { ".htm", ".html", ".xhtml", ".xhtm", ".php" };
        /// <summary>
        /// Lower-case prefixes compared case-insensitively with the first decoded characters of an
        /// attachment, to catch HTML saved under another extension. GetHtmlHeaders adds more
        /// entries from a resource.
        /// </summary>
        private static string[] KHTMLHeaders = new string[] { "<!doctype html", "<html", "< html" };

        /// <summary>
        /// Byte signatures checked at offset 0 of a .doc attachment whose conversion failed. A
        /// match keeps the attachment on the unsupported-notice path, and no match retries it as
        /// text.
        /// </summary>
        private static List<byte[]> KDocHeaders = new List<byte[]>()
        {
            new byte[] { 0xD0, 0xCF, 0x11, 0xE0, 0xA1, 0xB1, 0x1A, 0xE1 },
            new byte[] { 0x0E, 0x11, 0xFC, 0x0D, 0xCF, 0x11, 0xE0 }
        };

        /// <summary>
        /// Compiled CDA stylesheet, built by the first RenderCDAX call that needs it and reused by
        /// later calls.
        /// </summary>
        private static System.Xml.Xsl.XslCompiledTransform mTransform = null;
        /// <summary>
        /// Fill brushes keyed by dictionary Tag, plus a "PatientName" entry added by
        /// InitializeOcrEngine. HighlightAttachment adds each missing tag once at alpha 100 over
        /// the tag's back colour, so the first colour stored for a tag stays for the life of the
        /// process.
        /// </summary>
        private static Dictionary<string, AnnotationBrush> mBrushCache = new Dictionary<string, AnnotationBrush>();

        /// <summary>
        /// Number of times each cleaned word was redacted under each label, keyed by (word, label),
        /// where the label is "practice", "names" or the dictionary file name. HighlightAttachment
        /// fills it only when redaction metadata logging is enabled.
        /// </summary>
        public static Dictionary<KeyValuePair<string,string>, int> AttachmentWordCounts
        {
            get => mAttachmentWordCounts;
        }

        private static Dictionary<KeyValuePair<string, string>, int> mAttachmentWordCounts = new Dictionary<KeyValuePair<string, string>, int>();

        /// <summary>
        /// Empties the shared word counts. The collection is process-wide, so this clears the
        /// counts gathered from every attachment so far, not just the current one.
        /// </summary>
        public static void ClearAttachmentCounts()
        {
            AttachmentWordCounts.Clear();
            GC.Collect(); //need this to immediately free memory in cases of large counts on startup
        }

        /// <summary>
        /// Starts a new (word, label) pair at 1 and increments it on each later call. For example,
        /// two redactions of "smith" under "names" leave that entry at 2.
        /// </summary>
        private static void AddWordMeta(string word, string dictionary)
        {
            KeyValuePair<string, string> key = new KeyValuePair<string, string>(word, dictionary);
            if(mAttachmentWordCounts.ContainsKey(key))
            {
                mAttachmentWordCounts[key]++;
            }
            else
            {
                mAttachmentWordCounts[key] = 1;
            }
        }

        /// <summary>
        /// Case-insensitive whole-string match, so ".TXT" matches but "txt" without the leading
        /// dot, or ".txt.bak", does not.
        /// </summary>
        private static bool IsPlaintextExtension(string fileExtension)
        {
            foreach (string i in plaintextExtensions)
            {
                if(fileExtension.Equals(i, StringComparison.InvariantCultureIgnoreCase))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Uses the same whole-string, case-insensitive rule as IsPlaintextExtension, against the
        /// ECG list.
        /// </summary>
        private static bool IsECGExtension(string fileExtension)
        {
            foreach (var i in ecgExtensions)
            {
                if(fileExtension.Equals(i, StringComparison.InvariantCultureIgnoreCase))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// This helper and the two after it use LINQ Contains with an invariant, case-insensitive
        /// comparer, which gives the same matching rule as the loops above.
        /// </summary>
        private static bool IsKetteringExtension(string fileExtension)
        {
            return KKetteringExtensions.Contains(fileExtension, StringComparer.InvariantCultureIgnoreCase);
        }

        private static bool IsCDAXExtension(string fileExtension)
        {
            return KCDAXExtensions.Contains(fileExtension, StringComparer.InvariantCultureIgnoreCase);
        }

        private static bool IsHTMLExtension(string fileExtension)
        {
            return KHTMLExtensions.Contains(fileExtension, StringComparer.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Creates and initializes a Tesseract engine for OcrAttachment, with despeckling on and
        /// deskew and auto-rotation off. Returns null after logging when construction or
        /// initialization throws, so callers must check the result before passing it on.
        /// </summary>
        public static Atalasoft.Ocr.Tesseract.Tesseract3Engine InitializeOcrEngine()
        {
            try
            {
                Atalasoft.Ocr.Tesseract.Tesseract3Engine ocrEngine = new Atalasoft.Ocr.Tesseract.Tesseract3Engine();

                // initialize the OCR engine

                ocrEngine.Initialize();

                // Since the images we are converting are being newly scanned, streamlining preprocessing of the images
                // is possible. If the images were old, having a very clean source creates the best conditions
                // for optimal OCR speed and results.
                ocrEngine.PreprocessingOptions.Deskew = false;
                ocrEngine.PreprocessingOptions.Despeckle = true;
                ocrEngine.PreprocessingOptions.AutoRotate = false;
                // Seeding the brush cache here puts the patient-name colour in place before any
                // highlighting runs. The ContainsKey guard keeps a second engine initialization
                // from throwing on a duplicate key.
                if (!mBrushCache.ContainsKey("PatientName"))
                {
                    mBrushCache.Add("PatientName", new AnnotationBrush(KPatientNameHighlightColor));
                }


                return ocrEngine;
            }
            catch (Exception e)
            {
                Logger.LogError("Error initializing OCR engine");
                Logger.LogError(e.ToString());
            }

            return null;
        }

        protected const string KMemoryMappedFileName = "iGprImageConversion";
        protected const int KMemoryMappedFileMaxSize = 104857600;
        protected const int KMaxProcessWaitTimeMs = 60000;
        protected const int KMinProcessWaitTimeMs = 10000;

        /// <summary>
        /// Values stored in Attachment.FailureReason by the error path of ConvertFile_InProcess.
        /// Within this class, only the XXX and unsupported reasons are ever assigned.
        /// </summary>
        public const string KFailureReasonXxx = "XXX File";

        public const string KFailureReasonXx2 = "XX2 File";
        public const string KFailureReasonDoesNotExist = "Document does not exist in clinical system";
        public const string KFailureReasonUnsupported = "Unsupported format";


        /// <summary>
        /// Writes one Page element per entry, carrying the key as Index and NameMatch as the enum's
        /// integer value, so a single FullMatch page 0 becomes one Page element inside Pages.
        /// Dictionary counts and PageIncluded are not written. Null or empty input returns an empty
        /// string, which InflatePageResults turns back into null.
        /// </summary>
        public static string SerializePageResults(Dictionary<int, OcrPageResults> pageResults)
        {
            if (pageResults == null || !pageResults.Any())
            {
                return string.Empty;
            }

            StringBuilder sb = new StringBuilder();
            XmlWriter writer = XmlWriter.Create(sb);
            writer.WriteStartDocument();
            writer.WriteStartElement("Pages");
            foreach (var i in pageResults)
            {
                writer.WriteStartElement("Page");
                writer.WriteAttributeString("Index", i.Key.ToString());
                writer.WriteAttributeString("NameMatch", ((int)i.Value.NameMatch).ToString());
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
            writer.WriteEndDocument();
            writer.Flush();
            writer.Close();
            return sb.ToString();
        }

        /// <summary>
        /// Reverse of SerializePageResults. Each Page element becomes an entry with empty
        /// DictionaryCounts and PageIncluded set to true, whatever was saved. A Page whose read or
        /// Add throws, such as a repeated Index, is skipped and the first one kept. Null, empty or
        /// page-less input returns null rather than an empty dictionary.
        /// </summary>
        public static Dictionary<int, OcrPageResults> InflatePageResults(string data)
        {
            if (string.IsNullOrEmpty(data))
            {
                return null;
            }

            XmlDocument doc = Xml.ParseDocument(data, "");
            Dictionary<int, OcrPageResults> pageResults = new Dictionary<int, OcrPageResults>();
            foreach (XmlNode x in doc.SelectNodes("//Page"))
            {
                try
                {
                    int index = Xml.TryGetAttributeInt(x, "Index");
                    int status = Xml.TryGetAttributeInt(x, "NameMatch");
                    pageResults.Add(index, new OcrPageResults()
                    {
                        DictionaryCounts = new Dictionary<RedactionDictionary, int>(),
                        NameMatch = (PatientNameStatus)status,
                        PageIncluded = true
                    });
                }
                catch (Exception)
                {
                    continue;
                }
            }

            if (!pageResults.Any())
            {
                return null;
            }

            return pageResults;
        }

        /// <summary>
        /// Parses an ECG recording, converts it to PDF and, when aWriteBack is true, replaces the
        /// attachment data with the PDF. Returns false for a non-ECG extension, a recording the
        /// reader cannot parse, one that reports it does not work, or a writer error. With
        /// aWriteBack false it only tests the data; LoadColourDepth uses it that way to learn
        /// whether the attachment is a working ECG.
        /// </summary>
        private static bool LoadECG(Attachment aAttachment, bool aWriteBack= true)
        {
            if(!IsECGExtension(aAttachment.Extension.Value))
            {
                return false;
            }

            ECGConversion.ECGConverter converter = ECGConversion.ECGConverter.Instance;
            byte[] bytes;

            // FileDataReal is read here as UTF-8 base64 text limited to FileDataRealLength and
            // then decoded to the recording bytes, while FileData is decoded from base64 directly.
            if (aAttachment.FileDataReal != null)
            {
                bytes = Convert.FromBase64String(Encoding.UTF8.GetString(aAttachment.FileDataReal, 0, aAttachment.FileDataRealLength));
            }
            else
            {
                bytes = Convert.FromBase64String(aAttachment.FileData);
            }

            ECGConversion.UnknownECGReader reader = new ECGConversion.UnknownECGReader();
            ECGConversion.IECGFormat parsed = reader.Read(bytes);
            if(parsed == null)
            {
                return false;
            }

            if(!parsed.Works())
            {
                return false;
            }

            var config = converter.getConfig("PDF");

            ECGConversion.IECGFormat result = null;

            // Convert fills result through the ref parameter. After writing, a nonzero
            // getLastError is treated as failure, and the attachment data is not touched in that
            // case.
            converter.Convert(parsed, "PDF", ref result);

            var ms = new System.IO.MemoryStream();
            ECGConversion.ECGWriter.Write(result, ms);
            if(ECGConversion.ECGWriter.getLastError() != 0)
            {
                return false;
            }

            // PDF goes back into the store the data came from: raw bytes plus length into
            // FileDataReal, or base64 into FileData. ConvertFile_InProcess depends on this when it
            // decides which store to read next.
            if(aWriteBack)
            {
                if (aAttachment.FileDataReal != null)
                {
                    aAttachment.FileDataReal = ms.ToArray();
                    aAttachment.FileDataRealLength = (int)ms.Length;
                }
                else
                {
                    aAttachment.FileData = Convert.ToBase64String(ms.ToArray());
                }
            }
            return true;
        }

        /// <summary>
        /// Replaces text-like attachment data with a minimal RTF document in FileData so later
        /// stages receive something they can render. Kettering XML holding HTML is rendered to PDF
        /// first. Returns true only when the data was replaced, and false for other extensions and
        /// for content that already starts with an RTF header.
        /// </summary>
        private static bool FixPlaintextAttachment(Attachment aAttachment)
        {
            if (FixKetteringAttachment(aAttachment))
            {
                return true;
            }

            if (!IsPlaintextExtension(aAttachment.Extension.Value))
            {
                return false;
            }
            //This must be a plain text file of some description, but have the wrong extension set in the source system
            //we need to convert it into an rtf so we can write it out as a pdf, if we don't have a pdf then word will
            //decide "that's not a TIFF" when it sees something with a .tiff on it and borks the conversion

            //if we are in this method it probably means there are no app converters that work with this file extension so it
            //should be safe to pop the rtf flag on it without checking anything else (i.e. hopfully it doesn't happen on a .XXX)
            Stream inputStream;

            // Only the first FileDataRealLength bytes of FileDataReal are treated as content.
            if (aAttachment.FileDataReal != null)
            {
                inputStream = new MemoryStream(aAttachment.FileDataReal, 0, aAttachment.FileDataRealLength);
            }
            else
            {
                inputStream = new MemoryStream(Convert.FromBase64String(aAttachment.FileData));
            }

            // detectEncodingFromByteOrderMarks is true, so a byte order mark picks the encoding.
            // The same encoding is used to write the RTF back, which keeps characters in the same
            // byte form as the source.
            using (StreamReader reader = new StreamReader(inputStream, true))
            {
                //work out encoding, work with backfill encoding for unicode windows crap
                var encoding = reader.CurrentEncoding;
                string text = reader.ReadToEnd();
                //special case, we literally can't detect when an RTF is an RTF due to how we massage the file data
                //so we cheat and do it stupidly here :|
                if (text.Trim().StartsWith("{\\rtf1"))
                {
                    reader.Close();
                    inputStream.Dispose();
                    return false;
                }

                // Escaping order matters: backslashes are doubled first, then braces escaped,
                // because the backslashes added for braces would otherwise be doubled again. Nulls
                // are dropped and each newline becomes a paragraph mark, so "a{b}\nc" turns into
                // "a\{b\} \par c". The document ends with a null character.
                string new_file = @"{\rtf1\ansi{\fonttbl\f0\fswiss Arial;}\f0\pard \r\n{ \r\n " +
                    text.Replace("\\", "\\\\").Replace("{", "\\{").Replace("}", "\\}").Replace("\0", "").Replace("\n", " \\par ") +
                    " \\par \r\n \\par \r\n}\r\n}" + '\0';

                // The result is written to FileData even when FileDataReal was the source, which
                // is why ConvertFile_InProcess reads FileData after this returns true.
                byte[] k_bytes = encoding.GetBytes(new_file);
                aAttachment.FileData = Convert.ToBase64String(k_bytes);

                return true;
            }
        }

        /// <summary>
        /// Pulls the TextBlock text out of ClinicalReport XML and, when it holds an html, head or
        /// body tag, renders it to PDF in place of the attachment data. Returns false for other
        /// extensions, non-HTML text, parse failures and render failures, logging the failures, so
        /// FixPlaintextAttachment can fall back to wrapping the raw XML as text.
        /// </summary>
        private static bool FixKetteringAttachment(Attachment aAttachment)
        {
            try
            {
                if (IsKetteringExtension(aAttachment.Extension.Value))
                {
                    string xml;
                    if (aAttachment.FileDataReal != null)
                    {
                        xml = Encoding.UTF8.GetString(aAttachment.FileDataReal, 0, aAttachment.FileDataRealLength);
                    }
                    else
                    {
                        xml = Encoding.UTF8.GetString(Convert.FromBase64String(aAttachment.FileData));
                    }

                    // XmlResolver is null, so loading resolves no external DTDs or entities.
                    XmlDocument doc = new XmlDocument() { XmlResolver = null };
                    doc.LoadXml(xml);
                    string xpath = "//ClinicalReport/TextItem/TextBlock";
                    string text = doc.GetSafeText(xpath, "");
                    // The tag test is a lower-cased substring search over the whole text, so
                    // "<BODY>" anywhere in it counts.
                    string lower = text.ToLower();
                    if (!lower.Contains("<html") && !lower.Contains("<head") && !lower.Contains("<body"))
                    {
                        return false;
                    }

                    try
                    {
                        using (MemoryStream input = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(text)))
                        using (MemoryStream output = new MemoryStream())
                        {
                            WebService.ReportRenderer.RenderToPdf(input, output);

                            if (aAttachment.FileDataReal != null)
                            {
                                aAttachment.FileDataReal = output.ToArray();
                                aAttachment.FileDataRealLength = (int)output.Length;
                            }
                            else
                            {
                                aAttachment.FileData = Convert.ToBase64String(output.ToArray());
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        RLog.Log($"Unable to render kettering file [{aAttachment.Filename}] html to PDF: {e.ToString()}");
                        return false;
                    }
                    return true;
                }
            }
            catch (Exception e)
            {
                RLog.Log($"Unable to convert Kettering file [{aAttachment.Filename}] to HTML: {e.ToString()}");
            }

            return false;
        }
        /// <summary>
        /// Loads the RTF resource and swaps its RTF-escaped {{file}} token for the file name. The
        /// three notice methods differ only in the resource name. ConvertFile_InProcess converts
        /// the result in place of a document that failed to convert.
        /// </summary>
        public static string GetConversionErrorRtf(string filename)
        {
            return ResourceManager.GetResourceString("placeholder-unconverted.rtf", "").Replace("\\{\\{file\\}\\}", filename);
        }

        public static string GetClinicalSystemErrorRtf(string filename)
        {
            return ResourceManager.GetResourceString("placeholder-notfound.rtf", "").Replace("\\{\\{file\\}\\}", filename);
        }

        public static string GetXXXErrorRtf(string filename)
        {
            return ResourceManager.GetResourceString("placeholder-document-management.rtf", "").Replace("\\{\\{file\\}\\}", filename);
        }

        /// <summary>
        /// Cuts an exported attachment node down to the pages that go out and records how they were
        /// chosen. FileData is rewritten as a TIFF of the kept pages, a Pages attribute lists their
        /// indexes, a HasTextRedactions element goes before FileData, and RedactionXml becomes
        /// base64 XML. With no redaction data, FileData is emptied. Any later exception returns
        /// with whatever changes were already made.
        /// </summary>
        public static void DiscardNonRedactedPages(XmlNode attachment)
        {
            string redactions = Xml.GetValue(attachment, "RedactionXml");
            string filedata_base64 = Xml.GetValue(attachment, "FileData");
            XmlNode fileNode = attachment.SelectSingleNode("FileData");
            XmlNode redactionNode = attachment.SelectSingleNode("RedactionXml");
            XmlNode ticknode = attachment.SelectSingleNode("TickedPages");
            // Without redaction data the node is left with no image data at all.
            if (string.IsNullOrEmpty(redactions))
            {
                fileNode.InnerText = string.Empty;
                return;
            }

            HashSet<AnnotationPage> pagesToKeep = new HashSet<AnnotationPage>();
            HashSet<int> pageNumbersToKeep = new HashSet<int>();
            try
            {
                string inflation = redactions;

                //Try to make the new format
                try
                {
                    // When RedactionXml is base64, the decoded XML replaces the raw text for
                    // inflation and its Pages element is imported as a sibling of RedactionXml.
                    // Plain XML fails the decode and is inflated unchanged.
                    inflation = Encoding.UTF8.GetString(Convert.FromBase64String(redactions));
                    var xmlPages = Xml.ParseDocument(inflation, "").SelectSingleNode("//Pages");
                    var importNode = redactionNode.OwnerDocument.ImportNode(xmlPages, true);
                    redactionNode.ParentNode.AppendChild(importNode);
                }
                catch (Exception)
                {
                }

                AnnotationData ticks = AnnotationData.Inflate(inflation);
                // Index i is both the position in ticks.Pages and, below, the TIFF frame index, so
                // annotation pages and TIFF frames must be in the same order.
                for(int i = 0; i < ticks.Pages.Count; i++)
                {
                    if(ticks.Pages[i].Annotations.Count > 0)
                    {
                        pagesToKeep.Add(ticks.Pages[i]);
                        pageNumbersToKeep.Add(i);
                        continue;
                    }

                    // Reached only for pages without annotations. Such a page is still kept when
                    // TryGetAttributeBool does not return true for the included attribute of its
                    // TickedPages entry.
                    if(!Xml.TryGetAttributeBool(ticknode.SelectSingleNode($".//Page[@index={i}]"), "included"))
                    {
                        pagesToKeep.Add(ticks.Pages[i]);
                        pageNumbersToKeep.Add(i);
                        continue;
                    }
                }
                pagesToKeep.RemoveWhere(p => !pagesToKeep.Contains(p));



                // Frames are copied by index into a new TiffFile, so keeping pages 0 and 2 of a
                // three-page file yields a two-page TIFF.
                using (MemoryStream stream = new MemoryStream(Convert.FromBase64String(filedata_base64)))
                {
                    TiffFile file = new TiffFile();
                    TiffFile retainedFile = new TiffFile();

                    file.Read(stream);

                    for (int i = 0; i < file.Images.Count; i++)
                    {
                        if (pageNumbersToKeep.Contains(i))
                        {
                            retainedFile.Images.Add(file.Images[i]);
                        }
                    }

                    using (MemoryStream outstream = new MemoryStream())
                    {
                        retainedFile.Save(outstream);
                        // GetBuffer can be longer than the data written, so the stream length
                        // limits the encoded bytes to what Save produced.
                        filedata_base64 = Convert.ToBase64String(outstream.GetBuffer(), 0, (int)outstream.Length);
                        outstream.Dispose();
                    }

                    stream.Dispose();
                }


                // Term and FreeText are joined, and a span with a class attribute in either one
                // marks the export as carrying text redactions.
                string searchTerm = Xml.GetValue(attachment, "Term") + " " + Xml.GetValue(attachment, "FreeText");

                //Add redactions flag node
                XmlNode HasTextRedactions = attachment.OwnerDocument.CreateNode(XmlNodeType.Element, "HasTextRedactions", "");
                if (searchTerm.Contains("<span class='"))
                {
                    HasTextRedactions.InnerText = "Yes";
                }
                else
                {
                    HasTextRedactions.InnerText = "No";
                }

                HasTextRedactions = attachment.InsertBefore(HasTextRedactions, fileNode);

                var pagesAttr = attachment.OwnerDocument.CreateAttribute("Pages");
                // Kept page indexes joined with commas.
                pagesAttr.InnerText = string.Join(",", pageNumbersToKeep);
                fileNode.Attributes.Append(pagesAttr);
                fileNode.InnerText = filedata_base64;

                // Written without a byte order mark, so the base64 text decodes straight to XML.
                using (MemoryStream redactionStream = new MemoryStream())
                {
                    XmlWriterSettings settings = new XmlWriterSettings();
                    settings.Encoding = new UTF8Encoding(false);
                    using (XmlWriter redactionWriter = XmlWriter.Create(redactionStream, settings))
                    {
                        ticks.WriteXml(redactionWriter);
                    }
                    redactionNode.InnerText = Convert.ToBase64String(redactionStream.ToArray());
                }
            }
            catch (Exception)
            {
                return;
            }
        }

        /// <summary>
        /// Runs the stylesheet over the XML, passing each argument as a parameter with an empty
        /// namespace, then renders the transform output to PDF. Returns the PDF bytes when
        /// rendering succeeds and an empty array otherwise. Null or empty XML, or a null transform,
        /// also give an empty array without any work.
        /// </summary>
        public static byte[] RenderXmlToPdf(string xml, System.Xml.Xsl.XslCompiledTransform transform, Dictionary<string, string> arguments)
        {
            if(string.IsNullOrEmpty(xml) || transform == null)
            {
                return new byte[] { };
            }

            XmlDocument doc = new XmlDocument();
            GC.Collect();
            doc.LoadXml(xml);
            bool ok;
            using (MemoryStream html_stream = new MemoryStream())
            using (MemoryStream xml_stream = new MemoryStream())
            {
                try
                {
                    System.Xml.Xsl.XsltArgumentList xslArgs = new System.Xml.Xsl.XsltArgumentList();

                    if (arguments != null && arguments.Any())
                    {
                        foreach (KeyValuePair<string, string> arg in arguments)
                        {
                            xslArgs.AddParam(arg.Key, string.Empty, arg.Value);
                        }
                    }

                    // The transform writes into xml_stream, which is the renderer's input. An XSLT
                    // exception is logged and rendering is still attempted on whatever was
                    // written.
                    transform.Transform(doc.CreateNavigator(), xslArgs, xml_stream);
                    ok = true;
                }
                catch (System.Xml.Xsl.XsltException e)
                {
                    RLog.Log("Failed to transform xml " + e.ToString());
                    ok = false;
                }

                if (!WebService.ReportRenderer.RenderToPdf(xml_stream, html_stream))
                {
                    RLog.Log("Pechkin failed");
                    ok = false;
                }
                else
                {
                    ok = true;
                }

                if (ok)
                {
                    byte[] pdf_data = html_stream.ToArray();
                    html_stream.Dispose();
                    return pdf_data;
                }

                return new byte[] { };
            }
        }

        #region rendering functions

        /// <summary>
        /// Converts a CDA document to PDF with the shared stylesheet and stores the result in the
        /// store the data came from. Returns false when the stylesheet fails to load, the XML fails
        /// to parse, the transform throws or rendering fails. The stylesheet, transform and render
        /// failures also change the extension to .txt, while a parse failure leaves it alone.
        /// </summary>
        [LogData("RenderCDAX")]
        static bool RenderCDAX(Attachment attachment)
        {
            // The stylesheet is compiled from resources once and kept in mTransform for every
            // later CDA attachment.
            if (mTransform == null)
            {
                string cdax_xsl_src = App.Properties.Resources.CDAX_XSL;
                MemoryStream cdax_xsl_stream = new MemoryStream(Encoding.UTF8.GetBytes(cdax_xsl_src));
                try
                {
                    mTransform = new System.Xml.Xsl.XslCompiledTransform();
                    mTransform.Load(XmlReader.Create(cdax_xsl_stream));
                }
                catch (System.Xml.Xsl.XsltException)
                {
                    RLog.Log("Failed to load CDAX XSL template from Resources");
                    attachment.Extension.Value = ".txt";
                    return false;
                }
                cdax_xsl_stream.Dispose();
            }

            byte[] file_data;
            if (attachment.FileDataReal != null)
            {
                file_data = attachment.FileDataReal;
            }
            else
            {
                file_data = Convert.FromBase64String(attachment.FileData);
            }
            XmlDocument doc;
            RLog.Log("Parsing CDAX Xml");
            try
            {
                if (attachment.FileDataReal != null)
                {
                    // FileDataReal is decoded only up to FileDataRealLength.
                    doc = Xml.ParseDocument(System.Text.Encoding.UTF8.GetString(file_data, 0, attachment.FileDataRealLength), "");
                }
                else
                {
                    doc = Xml.ParseDocument(System.Text.Encoding.UTF8.GetString(file_data), "");
                }
            }
            catch (Exception e)
            {
                RLog.Log("Failed to parse CDAX, malformed XML? [" + e.ToString() + "]");
                return false;
            }

            bool ok = true;
            using (MemoryStream html_stream = new MemoryStream())
            using (MemoryStream xml_stream = new MemoryStream())
            {
                try
                {
                    mTransform.Transform(doc.CreateNavigator(), null, xml_stream);
                }
                catch (System.Xml.Xsl.XsltException e)
                {
                    RLog.Log($"Failed to load source CDAX document from attachment [{attachment.Filename}][{e.ToString()}]");
                    attachment.Extension.Value = ".txt";
                    ok = false;
                }

                if (!WebService.ReportRenderer.RenderToPdf(xml_stream, html_stream))
                {
                    RLog.Log("Pechkin failed");
                    attachment.Extension.Value = ".txt";
                    ok = false;
                }

                if (ok)
                {
                    if (attachment.FileDataReal != null)
                    {
                        // The old buffer is released and collected before the PDF copy is made, so
                        // the two large arrays are not both held by the attachment.
                        attachment.FileDataReal = new byte[0];
                        GC.Collect();

                        attachment.FileDataReal = html_stream.ToArray();
                        attachment.FileDataRealLength = (int)html_stream.Length;
                    }
                    else
                    {
                        attachment.FileData = Convert.ToBase64String(html_stream.ToArray());
                    }
                }
            }

            return ok;
        }

        /// <summary>
        /// Renders HTML attachment data to PDF and writes the PDF back to the store it came from. A
        /// render failure is logged and sets the extension to .txt. FileData that is not valid
        /// base64 only returns false and leaves the extension. Returns whether the data was
        /// replaced.
        /// </summary>
        [LogData("RenderHTML")]
        static bool RenderHTML(Attachment attachment)
        {
            bool ok = true;
            using (MemoryStream pdf_stream = new MemoryStream())
            {
                if (attachment.FileDataReal != null)
                {
                    using (MemoryStream stream = new MemoryStream(attachment.FileDataReal, 0, attachment.FileDataRealLength))
                    {
                        if (!WebService.ReportRenderer.RenderToPdf(stream, pdf_stream))
                        {
                            RLog.Log("Pechkin failed");
                            attachment.Extension.Value = ".txt";
                            ok = false;
                        }
                        else
                        {
                            ok = true;
                        }
                    }
                }
                else
                {
                    try
                    {
                        using (MemoryStream stream = new MemoryStream(Convert.FromBase64String(attachment.FileData)))
                        {
                            if (!WebService.ReportRenderer.RenderToPdf(stream, pdf_stream))
                            {
                                RLog.Log("Pechkin failed");
                                attachment.Extension.Value = ".txt";
                                ok = false;
                            }
                            else
                            {
                                ok = true;
                            }
                        }
                    }
                    catch (Exception)
                    {
                        //Was probably a .htm file with .txt data
                        ok = false;
                    }
                }

                if (ok)
                {
                    if (attachment.FileDataReal != null)
                    {
                        attachment.FileDataReal = pdf_stream.ToArray();
                        attachment.FileDataRealLength = (int)pdf_stream.Length;
                    }
                    else
                    {
                        // GetBuffer with the stream length avoids the extra copy ToArray would
                        // make, and still encodes only the written bytes.
                        attachment.FileData = Convert.ToBase64String(pdf_stream.GetBuffer(), 0, (int)pdf_stream.Length);
                    }
                }
            }
            GC.Collect();

            return ok;
        }
        #endregion

        #region Conversion functions

        /// <summary>
        /// Reads the TIFF header information to count frames. Callers seek back to the start before
        /// opening frames from the same stream.
        /// </summary>
        public static int GetTiffPageCount(Stream stream)
        {
            TiffDecoder decoder = new TiffDecoder();
            var info = decoder.GetImageInfo(stream);
            return info.FrameCount;
        }

        /// <summary>
        /// Returns the built-in HTML prefixes plus any comma-separated entries from the
        /// ocr_html_headers resource. Entries are not trimmed, so "a, b" adds " b" with its leading
        /// space. Any exception falls back to the built-in list.
        /// </summary>
        public static List<string> GetHtmlHeaders()
        {
            try
            {
                string additional_headers = ResourceManager.GetResourceString("ocr_html_headers", "");
                if(string.IsNullOrEmpty(additional_headers))
                {
                    return new List<string>(KHTMLHeaders);
                }

                string[] additional_headers_arr = additional_headers.Split(',');
                List<string> html = new List<string>(KHTMLHeaders);
                foreach (string header in additional_headers_arr)
                {
                    html.Add(header);
                }

                return html;
            }
            catch
            {
                return new List<string>(KHTMLHeaders);
            }
        }

        /// <summary>
        /// Offers the attachment to host-supplied callbacks before any built-in conversion. The
        /// preconversion callback sees at most the first 100 bytes, base64-encoded, with the name
        /// and extension, and only a ShouldHandle answer sends the full data to the conversion
        /// callback. A Handled answer replaces FileData and Extension and clears FileDataReal. Both
        /// callbacks are awaited by blocking on Result, and any exception is logged while
        /// conversion carries on.
        /// </summary>
        private static void TryJavascriptConversion(Attachment attachment)
        {
            try
            {
                // Nothing is attempted unless both callbacks exist and report CanExecute.
                if (MainDlg.ConversionCallback != null && MainDlg.ConversionCallback.CanExecute
                    && MainDlg.PreconversionCallback != null && MainDlg.PreconversionCallback.CanExecute)
                {
                    byte[] pre_data = null;
                    // FileData is preferred for the sample: 250 bytes of data give a 100-byte
                    // sample, and 60 bytes are sent whole.
                    if (!string.IsNullOrEmpty(attachment.FileData))
                    {
                        byte[] fileBytes = Convert.FromBase64String(attachment.FileData);
                        if (fileBytes.Length < 100)
                        {
                            pre_data = fileBytes;
                        }
                        else
                        {
                            pre_data = fileBytes.Take(100).ToArray();
                        }
                    }
                    else if (attachment.FileDataReal != null && attachment.FileDataRealLength > 0)
                    {
                        if (attachment.FileDataRealLength > 100)
                        {
                            pre_data = attachment.FileDataReal.Take(100).ToArray();
                        }
                        else
                        {
                            pre_data = attachment.FileDataReal;
                        }
                    }
                    var callback = MainDlg.PreconversionCallback.ExecuteAsync(Convert.ToBase64String(pre_data), attachment.Filename.Value, attachment.Extension.Value);
                    // Each callback result is JSON text deserialised into the result type. A null
                    // result counts as not handled.
                    if (callback.Result.Result != null && JsonConvert.DeserializeObject<EmbeddedPageChrome.JsonPreconversionResult>(callback.Result.Result.ToString()).ShouldHandle)
                    {
                        string data = attachment.FileData;
                        if (attachment.FileDataReal != null && attachment.FileDataRealLength > 0)
                        {
                            data = Convert.ToBase64String(attachment.FileDataReal);
                        }
                        var result = MainDlg.ConversionCallback.ExecuteAsync(data, attachment.Filename.Value, attachment.Extension.Value);
                        if (result.Result.Result != null)
                        {
                            var obj = JsonConvert.DeserializeObject<EmbeddedPageChrome.JsonConversionResult>(result.Result.Result.ToString());
                            if (obj.Handled)
                            {
                                // NewData is stored straight into FileData, so it is expected to
                                // be base64 like the rest of FileData.
                                attachment.FileData = obj.NewData;
                                attachment.Extension.Value = obj.NewExtension;
                                if (attachment.FileDataReal != null)
                                {
                                    attachment.FileDataReal = null;
                                    attachment.FileDataRealLength = 0;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.LogError("Exception running JS conversion");
                Logger.LogError(e.ToString());
            }
        }

        [LogData("ConvertFile_InProcess")]
        /// <summary>
        /// Converts the given attachment into an image file (technically: it promotes the file to image-based. It only exists in memory. The file still has
        /// its original file name). Shouldn't throw exceptions.
        /// </summary>
        /// <param name="aAttachment">The attachment to convert</param>
        /// <param name="aCache">Optional cache for storing intermediate results and large files (pagecount>5)</param>
        /// <param name="aSetPageCount">Should this method also set the page count in the attachment (metadata, not image data)</param>
        /// <param name="worker">An optional background worker object. Can be null</param>
        /// <param name="request">The service request, if this is processing a service fulfilment. Can be null</param>
        /// <param name="progressDlg">Shared progress dialog, if the method is called from a flow that has one</param>
        /// <param name="aAddToCache">Wether to add the attachment to the cache after conversion</param>
        /// <returns></returns>
        public static Status ConvertFile_InProcess(Attachment aAttachment, AttachmentCache aCache = null, bool aSetPageCount = true, 
            BackgroundWorker worker = null, Request request = null, SyncProgressDlg progressDlg = null, bool aAddToCache = false, bool skipResize = false)
        {
            Status status = new Status(Status.Results.Success, Status.Codes.Success);
            AttachmentCacheProgress progress = null;
            bool didCustomPreprocessing = false;
            bool didECGConversion = false;
            try
            {
                // Custom conversion runs first, so a callback can change the extension and steer
                // the format checks that follow.
                TryJavascriptConversion(aAttachment);       

                // Format dispatch: CDA and HTML extensions are rendered to PDF. Anything else is
                // sniffed for HTML content and, when none is found, offered to the plain-text and
                // ECG fixes.
                if (IsCDAXExtension(aAttachment.Extension.Value))
                {
                    RenderCDAX(aAttachment);
                }
                else if (IsHTMLExtension(aAttachment.Extension.Value))
                {
                    RenderHTML(aAttachment);
                }
                else
                {
                    bool isRendered = false;
                    // Sniffing needs more than 40 base64 characters or more than 10 raw bytes.
                    // From FileData the first 40 characters decode to 30 bytes, and from
                    // FileDataReal the first 10 bytes are taken. Either way only the first 10
                    // decoded characters are compared.
                    if (aAttachment.FileData.Length > 40 || (aAttachment.FileDataReal != null && aAttachment.FileDataRealLength > 10))
                    {
                        try
                        {
                            bool htmlHeaderFound = false;
                            byte[] header_bytes;
                            if(aAttachment.FileDataReal != null)
                            {
                                header_bytes = aAttachment.FileDataReal.Take(10).ToArray();
                            }
                            else
                            {
                                header_bytes = Convert.FromBase64String(aAttachment.FileData.Substring(0, 40));
                            }
                            
                            // Only the first 10 bytes are compared, so headers longer than 10
                            // characters are cut to their first 10 characters.
                            string headerStr = Encoding.UTF8.GetString(header_bytes, 0, 10);
                            List<string> additional_headers = GetHtmlHeaders();
                            foreach (string htmlHeader in additional_headers)
                            {
                                // "<!doctype html" has 14 characters, so it is cut to "<!doctype "
                                // before the case-insensitive StartsWith test.
                                string headerPrefix = htmlHeader;
                                if (htmlHeader.Length > 10)
                                    headerPrefix = htmlHeader.Substring(0, 10);
                                if (headerStr.StartsWith(headerPrefix, StringComparison.CurrentCultureIgnoreCase))
                                {
                                    htmlHeaderFound = true;
                                    break;//No need to search for more as we know it is a HTML file
                                }
                            }
                            if (htmlHeaderFound)//So we know that the file is a .html file but just has the wrong extension. we need to convert it before we try to use it with the other converters because they won't know what to do with .html
                            {
                                RenderHTML(aAttachment);
                                isRendered = true;
                            }
                        }
                        catch (ArgumentNullException e)
                        {
                            RLog.Log("HtmlDetection exception");
                            RLog.Log(e.ToString());
                        }
                        catch (FormatException e)
                        {
                            RLog.Log("HtmlDetection exception");
                            RLog.Log(e.ToString());
                        }

                    }

                    if (!isRendered)
                    {
                        // Both fixes run, but the plain-text and ECG extension lists share no
                        // entry, so at most one of them changes the data.
                        bool didPlaintextConversion = FixPlaintextAttachment(aAttachment);
                        didECGConversion = LoadECG(aAttachment, true);

                        // The flag marks that the converted data now lives in FileData. The
                        // plain-text fix always writes FileData, and the ECG conversion does so
                        // only when FileDataReal was null. With the flag set, FileDataReal is
                        // ignored below even if it is still populated.
                        if (didPlaintextConversion || (didECGConversion && aAttachment.FileDataReal == null))
                        {
                            didCustomPreprocessing = true;
                        }
                    }
                }

                int byte_count = 0;
                byte[] data;
                if (aAttachment.FileDataReal != null && didCustomPreprocessing == false)
                {
                    data = aAttachment.FileDataReal;
                    byte_count = aAttachment.FileDataRealLength;
                }
                else
                {
                    data = Convert.FromBase64String(aAttachment.FileData);
                    byte_count = data.Length;
                }
                RLog.Log($"Reading attachment {aAttachment.Filename}, {data.Length} bytes");
                Stream localFileReference;
                
                if(aAttachment.FileDataReal != null && didCustomPreprocessing == false)
                {
                    localFileReference = new MemoryStream(data, 0, byte_count);
                }
                else
                {
                    localFileReference = new MemoryStream(data, 0, byte_count);
                }

                // The registered decoders give the frame count first. The stream is then rewound,
                // because each page is opened later by frame index.
                ImageInfo info = RegisteredDecoders.GetImageInfo(localFileReference);
                localFileReference.Seek(0, SeekOrigin.Begin);

                if (progressDlg != null)
                {
                    progressDlg.SecondaryCurrent = 1;
                    progressDlg.SecondaryMax = info.FrameCount;
                }

                if (aAddToCache)
                {
                    progress = new AttachmentCacheProgress();
                    progress.Attachment = aAttachment;
                    progress.TotalPageCount = info.FrameCount;
                    progress.CachedPageCount = 0;
                }

                // A null request falls back to the main dialog's current service request, which
                // then drives both the colour depth and the maximum width.
                Request activeRequest = request;
                if (activeRequest == null)
                {
                    activeRequest = MainDlg.CurrentServiceRequest();
                }

                AtalaPixelFormatChanger changer = new AtalaPixelFormatChanger();
                // The configured import depth is the default. An active request overrides it
                // through LoadColourDepth, or with the ECG depth for an ECG converted above.
                int targetColourDepth = Ocr.GetTargetAttachmentBitDepth();
                if (didECGConversion && activeRequest != null)
                {
                    targetColourDepth = KColourEcgBitsPerPixel;
                }
                else if (activeRequest != null)
                {
                    targetColourDepth = Ocr.LoadColourDepth(activeRequest, aAttachment);
                }
                PixelFormat targetPixelFormat;
                // Depth 4 maps to 4-bit indexed, 8 to 8-bit indexed and 24 to 24-bit BGR.
                // Anything else becomes 1-bit.
                switch (targetColourDepth)
                {
                    case 24:
                        targetPixelFormat = PixelFormat.Pixel24bppBgr;
                        break;
                    case KColourEcgBitsPerPixel:
                        targetPixelFormat = PixelFormat.Pixel4bppIndexed;
                        break;
                    case KColourBitsPerPixel:
                        targetPixelFormat = PixelFormat.Pixel8bppIndexed;
                        break;
                    default:
                        targetPixelFormat = PixelFormat.Pixel1bppIndexed;
                        break;
                }

                // Width priority: the 1280 default, replaced by a positive definition override,
                // then raised to a generated report's target width when that is larger. With
                // override 1000, a target of 1600 gives 1600, while a target of 800 leaves 1000.
                int maxWidth = Ocr.KMaximumImageWidth;
                if (activeRequest != null)
                {
                    if (activeRequest.Definition != null)
                    {
                        if (activeRequest.Definition.AttachmentsMaxResizeWidthOverride > 0)
                        {
                            maxWidth = activeRequest.Definition.AttachmentsMaxResizeWidthOverride;
                        }
                    }

                    if (activeRequest.WasGenerated)
                    {
                        if (activeRequest.CreateReportOptions?.TargetWidth > maxWidth)
                        {
                            maxWidth = activeRequest.CreateReportOptions.TargetWidth;
                        }
                    }
                }
         
                // Cached path: each page is resized, recoloured and handed to the cache one at a
                // time, and the attachment's own data is dropped at the end. The other path
                // re-encodes every page into a single LZW TIFF held in FileData.
                if (aAddToCache)
                {
                    var encoder = new TiffEncoder(TiffCompression.Lzw);
                    for (int i = 0; i < info.FrameCount; i++)
                    {
                        if (progressDlg != null)
                        {
                            progressDlg.SecondaryCurrent++;
                        }

                        if (worker != null)
                        {
                            worker.ReportProgress((int)Math.Floor(i * (float)(100 / info.FrameCount)), string.Format($"Page {i} of {info.FrameCount}"));
                        }

                        // The stream is rewound before every frame is opened by index.
                        localFileReference.Seek(0, SeekOrigin.Begin);

                        AtalaImage image = new AtalaImage(localFileReference, i);

                        // These size fields are overwritten on every page, so after the loop they
                        // hold the last page's values. The zoom below is computed inside the loop,
                        // so it uses the current page's sizes.
                        aAttachment.OriginalHeight = image.Height;
                        aAttachment.OriginalWidth = image.Width;

                        if (!skipResize)
                        {
                            if (image.Width > maxWidth)
                            {
                                ImageCommand resize = new ResampleCommand(maxWidth);
                                image = resize.Apply(image).Image;

                                aAttachment.Width = image.Width;
                                aAttachment.Height = image.Height;
                            }
                            else
                            {
                                aAttachment.Width = image.Width;
                                aAttachment.Height = image.Height;
                            }

                            // A conversion the changer cannot perform throws
                            // IncompatiblePixelFormatException, which is swallowed so the page
                            // keeps its current format.
                            if (image.PixelFormat != targetPixelFormat)
                            {
                                try
                                {
                                    image = changer.ChangePixelFormat(image, targetPixelFormat);
                                }
                                catch (IncompatiblePixelFormatException)
                                {
                                }
                            }

                            // When OCR has already run, its word boxes and redaction rectangles
                            // were measured on the unscaled page, so both are scaled by the same
                            // zoom to match the resized image.
                            if (aAttachment.HasOcrData())
                            {
                                OcrData data2 = aAttachment.GetTag("OcrData") as OcrData; //got to modify this, yay
                                AnnotationData rectData = aAttachment.GetTag("redaction_data") as AnnotationData;

                                var modified = new Dictionary<int, List<AnnotationRect>>();

                                // A 2480-pixel page resampled to 1280 gives zoom 1280/2480 ≈
                                // 0.516, so a word at X=1000 moves to 516. A page that was not
                                // resized has zoom 1.
                                double zoom = (double)aAttachment.Width / (double)aAttachment.OriginalWidth;

                                //Scale OCR data
                                List<OcrWord> words = data2.Pages[i].AllWords();
                                // The int casts truncate, so a very small box can shrink to zero
                                // width or height.
                                for (int k = 0; k < words.Count; k++)
                                {
                                    words[k].X = (int)(words[k].X * zoom);
                                    words[k].Y = (int)(words[k].Y * zoom);
                                    words[k].Height = (int)(words[k].Height * zoom);
                                    words[k].Width = (int)(words[k].Width * zoom);
                                }

                                if (!modified.ContainsKey(i))
                                {
                                    modified.Add(i, new List<AnnotationRect>());
                                }

                                //Scale Highlight rectangle data
                                for (int j = 0; j < rectData.Pages[i].Annotations.Count; j++)
                                {
                                    rectData.Pages[i].Annotations[j].X = (int)(rectData.Pages[i].Annotations[j].X * zoom);
                                    rectData.Pages[i].Annotations[j].Y = (int)(rectData.Pages[i].Annotations[j].Y * zoom);
                                    rectData.Pages[i].Annotations[j].Height = (int)(rectData.Pages[i].Annotations[j].Height * zoom);
                                    rectData.Pages[i].Annotations[j].Width = (int)(rectData.Pages[i].Annotations[j].Width * zoom);
                                    // Rectangles whose width or height truncates to 0 are
                                    // collected here and removed afterwards, because removing them
                                    // inside this index loop would skip entries.
                                    if (rectData.Pages[i].Annotations[j].Height == 0 || rectData.Pages[i].Annotations[j].Width == 0)
                                    {
                                        modified[i].Add(rectData.Pages[i].Annotations[j]);
                                    }
                                }

                                // modified only ever holds the current page i, so only this page's
                                // zero-size rectangles are removed.
                                rectData.Pages.ForEach((p) =>
                                {
                                    if (modified.ContainsKey(p.Index))
                                    {
                                        foreach (var rect in modified[p.Index])
                                        {
                                            p.Annotations.Remove(rect);
                                        }
                                    }
                                });

                                // Dictionary counts in page_results are refreshed from the
                                // rescaled annotations so they match the rectangles that remain.
                                UpdateAttachmentPageResults(aAttachment);
                            }
                        }

                        // aCache must be supplied on this path. It receives the progress record
                        // built above together with the converted page.
                        aCache.AddAttachmentPageToCache(progress, image, encoder);

                        image.Dispose();
                        GC.Collect();
                    }

                    aAttachment.FileData = string.Empty; //attahcment is cached, we can ditch the file data
                    aAttachment.FileDataReal = null;
                    aAttachment.FileDataRealLength = 0;

                    localFileReference.Close();
                }
                else
                {
                    // The encoder is built with its second argument true, and every page is saved
                    // into the same stream f, which gives one multi-page TIFF.
                    TiffEncoder encoder = new TiffEncoder(TiffCompression.Lzw, true);

                    MemoryStream f = new MemoryStream();
                    for (int i = 0; i < info.FrameCount; i++)
                    {
                        if (progressDlg != null)
                        {
                            progressDlg.SecondaryCurrent++;
                            worker.ReportProgress(1);
                        }

                        localFileReference.Seek(0, SeekOrigin.Begin);

                        AtalaImage image = new AtalaImage(localFileReference, i);

                        if (!skipResize)
                        {
                            if (image.Width > maxWidth)
                            {
                                ImageCommand resize = new ResampleCommand(maxWidth);
                                image = resize.Apply(image).Image;
                            }

                            if (image.PixelFormat != targetPixelFormat)
                            {
                                try
                                {
                                    image = changer.ChangePixelFormat(image, targetPixelFormat);
                                }
                                catch(IncompatiblePixelFormatException)
                                {

                                }
                            }
                        }
                        

                        image.Save(f, encoder);
                        image.Dispose();
                    }

                    localFileReference.Dispose();

                    byte[] fData = f.ToArray();

                    aAttachment.FileData = Convert.ToBase64String(fData);
                    aAttachment.FileDataReal = null;
                    aAttachment.FileDataRealLength = 0;
                    var fl = fData.Length;
                    f.Dispose();
                    fData = new byte[0];
                    RLog.Log($"Writing attachment {aAttachment.Filename}, {fl} bytes");
                }

                GC.Collect();
                
                // The page count comes from the decoder's frame count, the same value used for
                // progress above.
                if (aSetPageCount)
                {
                    aAttachment.SetPageCount(info.FrameCount);
                }

                // The extension becomes .tif unless the file name itself ends in .tif. The file
                // name is never changed.
                if (!aAttachment.Filename.Value.ToLower().EndsWith(".tif"))
                {
                    aAttachment.Extension.Value = ".tif";
                }
            }
            catch (Exception e)
            {
                // Failure path: a partial cache entry is cleaned up first, then the outcome
                // depends on the extension. XXX files and unsupported files get an RTF notice that
                // is converted in their place, so the attachment still has pages. HTML, HTM, RTF,
                // and DOC files without a known signature are retried once as .txt and return that
                // retry's status.
                RLog.Log($"Exception while converting attachment: {e.ToString()}");

                if (aAddToCache)
                {
                    aCache.CleanupPartial(progress);
                }
                Status statusInner = new StatusApp(Status.Results.Error, StatusApp.Codes.Attachment_Error_UnableToConvertFile).Wrap(new Status(e));
                statusInner.Details.Add(aAttachment.Filename.Value);
                statusInner.Details.Add(aAttachment.Id);
                if (aAttachment.Extension.Value.ToLower() == ".xxx")
                {
                    // display "cannot support XXX files for now error message"
                    status = new StatusApp(Status.Results.Error, StatusApp.Codes.Unable_To_Convert_File_XXX).Wrap(statusInner);
                    if (aAttachment.FileDataReal != null)
                    {
                        aAttachment.FileDataReal = null;
                        aAttachment.FileDataRealLength = 0;
                    }
                    aAttachment.FileData = Convert.ToBase64String(Encoding.UTF8.GetBytes(GetXXXErrorRtf(aAttachment.Filename.Value)));
                    // The notice RTF is converted under the original extension, and FailureReason
                    // is set after that inner conversion.
                    ConvertFile_InProcess(aAttachment, aCache, true, null, request, null, aAddToCache);
                    aAttachment.FailureReason = KFailureReasonXxx;
                }
                else
                {
                    if (aAttachment.Extension.Value.ToLower() == ".html" ||
                        aAttachment.Extension.Value.ToLower() == ".htm" ||
                        aAttachment.Extension.Value.ToLower() == ".rtf")//Special case. Try to convert it as a normal text file and see if it works
                    {
                        aAttachment.Extension.Value = ".txt";
                        // Renaming to .txt sends the retry through FixPlaintextAttachment, which
                        // wraps the content in RTF. A second failure as .txt falls to the
                        // unsupported branch instead of retrying again.
                        return ConvertFile_InProcess(aAttachment, aCache, true, null, request, null, aAddToCache, skipResize);
                    }
                    else if (aAttachment.Extension.Value.ToLower() == ".doc")
                    {
                        //try to resolve common HTML aliasing issues
                        //Some files are actually html with some Microsoft .DOC headers at the front
                        //tried to analyze the file overall, didn't work
                        //so heres's where i spent the morning testing stuff =)
                        bool isFacsimileHtml = false;

                        // FileDataReal is tested whole, and FileData by its first 40 base64
                        // characters (30 bytes). FileData of 40 characters or fewer skips the test
                        // and leads to the unsupported notice.
                        byte[] test_bytes = null;
                        if (aAttachment.FileDataReal != null && aAttachment.FileDataRealLength > 0)
                        {
                            test_bytes = aAttachment.FileDataReal;
                        }
                        else if (aAttachment.FileData.Length > 40)
                        {
                            test_bytes = Convert.FromBase64String(aAttachment.FileData.Substring(0, 40));
                        }
                        
                        if (test_bytes != null)
                        {
                            foreach (byte[] docMagicHeader in KDocHeaders)
                            {
                                // Helpers.FastMemCmp is called with offset 0 for each signature,
                                // and a reported match keeps the attachment on the unsupported
                                // path.
                                if (Helpers.FastMemCmp(test_bytes, docMagicHeader, 0))
                                {
                                    isFacsimileHtml = true;
                                }
                            }

                            if (!isFacsimileHtml)
                            {
                                aAttachment.Extension.Value = ".txt";
                                return ConvertFile_InProcess(aAttachment, aCache, true, null, request, null, aAddToCache, skipResize);
                            }
                            else
                            {
                                RLog.Log($"Failed to convert attachment {aAttachment.Id}, contains valid .DOC header but corrupt data");
                            }
                        }
                    }

                    // Reached by .doc files with a signature match or no usable bytes, and by
                    // every extension not handled above.
                    status = new StatusApp(Status.Results.Error, StatusApp.Codes.Unable_To_Convert_File).Wrap(statusInner);
                    // display "clinical converters don't support this file" message
                    if (aAttachment.FileDataReal != null)
                    {
                        aAttachment.FileDataReal = null;
                        aAttachment.FileDataRealLength = 0;
                    }
                    aAttachment.FileData = Convert.ToBase64String(Encoding.UTF8.GetBytes(GetConversionErrorRtf(aAttachment.Filename.Value)));
                    // The notice is converted without the worker or progress dialog and without
                    // skipResize.
                    ConvertFile_InProcess(aAttachment, aCache, true, null, request, null, aAddToCache);
                    aAttachment.FailureReason = KFailureReasonUnsupported;
                }

                status.Details.Add(aAttachment.Filename.Value);
            }


            return status;
        }
        #endregion

        #region Redaction high level

        /// <summary>
        /// Runs OCR on each selected page and stores the word boxes, grouped by text region, as the
        /// OcrData tag. The engine's preprocessed page images replace the attachment's pages,
        /// either by writing them to the cache (low-spec mode with a cached attachment) or by
        /// rebuilding FileData as a TIFF. If any step throws, the preprocessing handler is unhooked
        /// and an error status is returned.
        /// </summary>
        [LogData("OcrAttachment")]
        public static Status OcrAttachment(Atalasoft.Ocr.Tesseract.Tesseract3Engine ocrEngine, Attachment aAttachment, AttachmentCache cache, int pagesDone, int maxProgressPages, BackgroundWorker worker, bool redactAll, Action<int, string> progress = null)
        {
            // Encodes each preprocessed page before the low-spec handler writes it to the cache.
            TiffEncoder encoder = new TiffEncoder(TiffCompression.Lzw); //Used for compacting tiff pages to pngs

            DateTime overallDateStart = DateTime.Now;
            using (MemoryStream stream_OcrResults = new MemoryStream())
            using (XmlWriter xmlWriter_OcrResults = XmlWriter.Create(stream_OcrResults, new XmlWriterSettings()
            {
                Encoding = new UTF8Encoding(false),
                Indent = true
            }))
            {
                OcrData ocrData = new OcrData();
                bool cancelled = false;
                int cancelledPage = 0;
                int pageCount = 0;

                MemoryStream src_tiff_stream;

                //If this attachment is cached, it has a fat string in it (like 20mb) and we need to keep only a single copy in memory at any point in time
                if(MainDlg.LowSpecMode && aAttachment.IsCached)
                {
                    // Only frame 0 is loaded here. In this mode each page is read from the cache
                    // inside the loop, and the page count comes from the attachment.
                    src_tiff_stream = new MemoryStream(cache.GetAttachmentData(aAttachment, 0));
                }
                else
                {
                    src_tiff_stream = new MemoryStream(Convert.FromBase64String(aAttachment.FileData));
                }
                


                TiffFile newTiff;

                OcrImagePreprocessingEventHandler ocrHandler = null;
                try
                {
                    int last_page;

                    //Detect the page count
                    if (MainDlg.LowSpecMode && aAttachment.IsCached)
                    {
                        pageCount = aAttachment.PageCount;
                    }
                    else
                    {
                        ImageInfo info = RegisteredDecoders.GetImageInfo(src_tiff_stream);
                        pageCount = info.FrameCount;
                        RLog.Log($"OCRing {info.FrameCount} pages");
                    }

                    newTiff = new TiffFile();

                    last_page = pageCount;
                    // currentIndex is captured by the low-spec handler, so it is set before
                    // recognising each page to make the handler write to the right cache slot.
                    int currentIndex = 0;

                    if (MainDlg.LowSpecMode && aAttachment.IsCached)
                    {
                        // Stores the engine's preprocessed image, or the input image when none was
                        // produced, as the new cache entry for the current page.
                        ocrHandler = delegate (object sender, OcrImagePreprocessingEventArgs e)
                        {
                            using (MemoryStream stream = new MemoryStream())
                            {
                                AtalaImage image;
                                if (e.ImageOut != null)
                                {
                                    image = e.ImageOut;
                                }
                                else
                                {
                                    image = e.ImageIn;
                                }
                                image.Save(stream, encoder);
                                cache.ReplaceAttachmentPage(aAttachment, currentIndex, stream.ToArray());
                                stream.Dispose();
                            }
                        };
                    }
                    else
                    {
                        // Appends each preprocessed page to newTiff in the order pages are
                        // recognised. Unticked pages are appended in the loop itself, so newTiff
                        // keeps the source page order.
                        ocrHandler = delegate (object sender, OcrImagePreprocessingEventArgs e)
                        {
                            if (e.ImageOut != null)
                            {
                                newTiff.Images.Add(new TiffDirectory(e.ImageOut));
                            }
                            else
                            {
                                newTiff.Images.Add(new TiffDirectory(e.ImageIn));
                            }
                        };
                    }

                    // The handler is attached before the first page and removed on both the
                    // success and exception paths. The engine is passed in by the caller, so a
                    // handler left attached would keep firing when the engine is used for other
                    // attachments.
                    ocrEngine.ImageTransformation += ocrHandler;

                    //Only process pages that are ticked
                    HashSet<int> pagesToOcr = aAttachment.TickedPages();

                    // redactAll replaces the ticked set with every page index from 0 to
                    // pageCount-1.
                    if (redactAll)
                    {
                        pagesToOcr = new HashSet<int>();
                        for(int i = 0; i < last_page; i++)
                        {
                            pagesToOcr.Add(i);
                        }
                    }

                    for (int i = 0; i < last_page; i++)
                    {
                        currentIndex = i;
                        if (pagesToOcr.Contains(i))
                        {
                            RLog.Log($"Starting Page{i}");
                            DateTime pageOcrStartTime = DateTime.Now;
                            // Every page, recognised or not, gets an OcrPage at its own index, so
                            // OcrData has one entry per page up to any cancellation.
                            OcrPage page = new OcrPage(i); //Create page data
                            ocrData.Pages.Add(i, page);
                            src_tiff_stream.Seek(0, SeekOrigin.Begin);

                            AtalaImage image;

                            //Source image
                            if (MainDlg.LowSpecMode && aAttachment.IsCached)
                            {
                                RLog.Debug("Loading attachment from cache");
                                image = new AtalaImage(new MemoryStream(cache.GetAttachmentData(aAttachment, i)));
                                RLog.Debug("Done");
                            }
                            else
                            {
                                RLog.Debug("Loading attachment from memory");
                                image = new AtalaImage(src_tiff_stream, i);
                                RLog.Debug("Done");
                            }

                            RLog.Debug("Recognizing (atalasoft...)");
                            // The ImageTransformation handler hooked above stores the engine's
                            // preprocessed version of this page.
                            Atalasoft.Ocr.OcrPage ocrPage = ocrEngine.Recognize(image);
                            RLog.Debug("Recognize done");

                            //Chuck it in our datas
                            RLog.Debug($"Regions: {ocrPage.Regions.Count}");
                            // Words are flattened from lines into one OcrWord list per region,
                            // keeping the engine's pixel bounds. HighlightAttachment later joins
                            // all of a page's words into a single string.
                            foreach (OcrTextRegion region in ocrPage.Regions)
                            {
                                OcrSection section = new OcrSection(region.Bounds.Location.X, region.Bounds.Location.Y, region.Bounds.Width, region.Bounds.Height);
                                RLog.Debug($"Sections: {region.Lines.Count}");
                                foreach (OcrLine line in region.Lines)
                                {
                                    RLog.Debug($"Words: {line.Words.Count}");
                                    foreach (Atalasoft.Ocr.OcrWord word in line.Words)
                                    {
                                        section.Contents.Add(new OcrWord(word.Text, word.Bounds.Location.X, word.Bounds.Location.Y,
                                            word.Bounds.Size.Width, word.Bounds.Size.Height));
                                    }
                                }
                                page.Sections.Add(section);
                            }

                            var pageOcrTimeSpan = DateTime.Now - pageOcrStartTime;
                            RLog.Debug($"Page done. Elapsed - {pageOcrTimeSpan}");
                        }
                        else
                        {
                            RLog.Debug($"Page not ticked ({i}), skipping.");
                            OcrPage p = new OcrPage(i);
                            ocrData.Pages.Add(i, p);
                            if (!MainDlg.LowSpecMode || !aAttachment.IsCached)
                            {
                                src_tiff_stream.Seek(0, SeekOrigin.Begin);
                                newTiff.Images.Add(new TiffDirectory(new AtalaImage(src_tiff_stream, i)));
                            }
                        }
                        // Cancellation is checked after each page, so the current page is finished
                        // before the loop stops.
                        if (worker != null && worker.CancellationPending)
                        {
                            RLog.Log("Cancelled");
                            cancelled = true;
                            cancelledPage = i;
                            break;
                        }
                    }
                    // After a cancel, every page after the cancelled one gets an empty OcrPage
                    // and, outside low-spec mode, its original frame, so page counts stay aligned.
                    // Cancelling at page 2 of 5 adds pages 3 and 4.
                    if (cancelled)
                    {
                        //Add failsafe for cancelling in the middle of a cached attachment. Requires rewriting of a lot of stuff
                        src_tiff_stream.Seek(0, SeekOrigin.Begin);
                        TiffFile allTiff = null;
                        if (!MainDlg.LowSpecMode)
                        {
                            allTiff = new TiffFile();
                            allTiff.Read(src_tiff_stream);
                        }

                        for (int i = cancelledPage + 1; i < pageCount; i++)
                        {
                            OcrPage p = new OcrPage(i);
                            ocrData.Pages.Add(i, p);
                            if (!MainDlg.LowSpecMode)
                            {
                                newTiff.Images.Add(allTiff.Images[i]);
                            }
                        }
                    }

                    src_tiff_stream.Dispose();

                    // FileData is replaced by the preprocessed TIFF unless the pages were written
                    // to the cache instead. Unticked pages fire no preprocessing hook, so their
                    // source images are added to newTiff directly.
                    if (!MainDlg.LowSpecMode || !aAttachment.IsCached)
                    {
                        using (MemoryStream stream = new MemoryStream())
                        {
                            newTiff.Save(stream);
                            aAttachment.FileData = Convert.ToBase64String(stream.ToArray());
                        }
                    }

                    if (ocrHandler != null)
                    {
                        ocrEngine.ImageTransformation -= ocrHandler;
                    }
                }
                catch (Exception e)
                {
                    RLog.Log(e.ToString());
                    if (ocrHandler != null)
                    {
                        ocrEngine.ImageTransformation -= ocrHandler;
                    }
                    return new StatusApp(e);
                }

                // OcrDone is set only when OCR completed without an exception.
                // The OcrXml stream is never written to, so it stays empty here.
                aAttachment.SetExportTag("OcrDone", "true");
                aAttachment.SetTag("OcrData", ocrData);
                aAttachment.OcrXml = Encoding.UTF8.GetString(stream_OcrResults.ToArray());
                RLog.Log($"OcrXml size: {aAttachment.OcrXml.Length}");

            }
            var overallTimeSpan = DateTime.Now - overallDateStart;
            RLog.Log($"Elapsed: {overallTimeSpan}");
            return Status.SuccessStatus();
        }

        private static void MOcrEngine_PageProgress(object sender, OcrPageProgressEventArgs e)
        {
        }

        /// <summary>
        /// Generates the redaction data based off of the OCR data from the attachment
        /// Stores the results in the attachment's page results tag
        /// </summary>
        /// <param name="attachment"></param>
        /// <param name="redacter"></param>
        public static void GenerateAttachmentPageResults(Attachment attachment, Redacter redacter)
        {
            // Runs once per attachment: existing page_results are kept, and nothing is written
            // when redaction_data is missing. Every annotation on a page is counted against the
            // PracticeManual dictionary, whatever its source, so a page with 3 annotations gets a
            // count of 3 and name status Unknown.
            if (attachment == null)
            {
                return;
            }

            if (attachment.Tags.ContainsKey("page_results"))
            {
                return;
            }

            AnnotationData redactionData = attachment.GetTag("redaction_data") as AnnotationData;
            if (redactionData == null)
            {
                return;
            }

            Dictionary<int, OcrPageResults> results = new Dictionary<int, OcrPageResults>();
            RedactionDictionary rd = redacter.RedactionDictionaries["PracticeManual"];
            foreach (AnnotationPage page in redactionData.Pages)
            {
                results.Add(page.Index, new OcrPageResults()
                {
                    NameMatch = PatientNameStatus.Unknown,
                    PageIncluded = true,
                    DictionaryCounts = new Dictionary<RedactionDictionary, int>()
                    {
                        {rd, page.Annotations.Count }
                    }
                });
            }


            attachment.SetTag("page_results", results);
        }

        /// <summary>
        /// Sets the overwrite the redaction count for the practice dictionary in the given attachment with one count per annotation on the page
        /// tagged as from the practice dictionary. The same is done with carer dictionaries and highlight corners features
        /// </summary>
        /// <param name="attachment">The attachment to update</param>
        public static void UpdateAttachmentPageResults(Attachment attachment)
        {
            if (attachment == null)
            {
                return;
            }

            if (!attachment.Tags.ContainsKey("page_results"))
            {
                return;
            }

            Dictionary<int, OcrPageResults> pageResults = attachment.GetTag("page_results") as Dictionary<int, OcrPageResults>;
            if (pageResults == null)
            {
                return;
            }

            AnnotationData redactionData = attachment.GetTag("redaction_data") as AnnotationData;
            if (redactionData == null)
            {
                return;
            }

            foreach (AnnotationPage page in redactionData.Pages)
            {
                if (pageResults.ContainsKey(page.Index))
                {
                    // Only dictionaries whose count is above 0 are recounted, so a dictionary at 0
                    // stays at 0 even if matching annotations now exist. ToList takes a snapshot
                    // of them because the loop writes back into DictionaryCounts.
                    foreach (RedactionDictionary dictionary in pageResults[page.Index].DictionaryCounts
                        .Where(r => r.Value > 0)
                        .Select(d => d.Key)
                        .ToList())
                    {
                        // Practice dictionaries match annotations labelled "Practice", and other
                        // dictionaries match by file name, the same DictName values
                        // HighlightAttachment assigns. Five practice hits with two rectangles
                        // later removed recount to 3.
                        if (dictionary.Category == RedactionDictionaryCategory.PracticeDictionary)
                        {
                            pageResults[page.Index].DictionaryCounts[dictionary] = page.Annotations.Where(a => a.DictName == "Practice").Count();
                        }
                        else
                        {
                            pageResults[page.Index].DictionaryCounts[dictionary] = page.Annotations.Where(a => a.DictName == dictionary.Filename).Count();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Highlights the attachment, stores the annotations and page results as tags, and
        /// serialises the annotations into RedactionXml. RealiseRedactionsPage and
        /// UpdateAttachmentPageResults read these tags later.
        /// </summary>
        public static void HighlightAttachmentAndSave(Request request, Attachment attachment, ref Dictionary<int, OcrPageResults> dictOccurances
        , HashSet<RedactionDictionaryCategory> redactionCategories, Redacter redacter, bool highlightNames, bool redactAll)
        {
            AnnotationData data = HighlightAttachment(request, attachment, ref dictOccurances, redactionCategories, redacter, highlightNames, redactAll);
            attachment.SetTag("redaction_data", data);
            attachment.SetTag("page_results", dictOccurances);

            StringBuilder sb = new StringBuilder();
            XmlWriter rxml = XmlWriter.Create(sb);
            data.WriteXml(rxml);
            rxml.Flush();
            attachment.RedactionXml = sb.ToString();
        }

        /// <summary>
        /// Highlights sensitive attachments and generates and attaches annotation data to them
        /// </summary>
        /// <param name="request">The service request that's being fulfilled</param>
        /// <param name="attachment">The attachment to process</param>
        /// <param name="dictOccurances">In/Out param, used for recording each word found by redaction. This method can be called multiple times per service request and will keep redacting from index 0 so we keep a count on the top level so we don't accidentally keep overwriting our own output</param>

        public static AnnotationData HighlightAttachment(Request request, Attachment attachment
            , ref Dictionary<int, OcrPageResults> dictOccurances, HashSet<RedactionDictionaryCategory> redactionCategories, Redacter redacter, bool highlightNames, bool redactAll)
        {
            // dictOccurances persists across calls for the same request. Pages already present
            // keep their counts and inclusion, and only new page indexes get fresh entries with
            // each selected dictionary set to 0. Unticked pages are marked excluded unless
            // redactAll is set.
            if (dictOccurances == null)
            {
                dictOccurances = new Dictionary<int, OcrPageResults>();
            }

            // Only free-text dictionaries in the requested categories take part in matching.
            List<RedactionDictionary> rdList = redacter.RedactionDictionaries.Values.Where(rd => rd.IsFreetextType && redactionCategories.Contains(rd.Category)).ToList();

            for (int i = 0; i < attachment.PageCount; i++)
            {
                if (!dictOccurances.ContainsKey(i))
                {
                    dictOccurances[i] = new OcrPageResults();
                    if (!redactAll)
                    {
                        if (!attachment.TickedPages().Contains(i))
                        {
                            dictOccurances[i].PageIncluded = false;
                        }
                    }

                    foreach (RedactionDictionary dictionary in rdList)
                    {
                        dictOccurances[i].DictionaryCounts[dictionary] = 0;
                    }
                }
            }

            AnnotationData data = new AnnotationData();
            // Read once per call. When enabled, every annotated word's cleaned form is counted in
            // AttachmentWordCounts under "practice", "names" or the dictionary file name.
            bool redactionLogging = IGPRConfig.GetInstance("").EnableRedactionMeta;
            try
            {
                // Patient names are tracked when there is no request, for SAR requests, and when
                // the definition asks for a patient name search.
                bool redactNames = request == null ||
                    (request.Type == Request.Types.SAR)
                    || (request.Definition != null && request.Definition.UsePatientNameSearch);

                //If the ocr data is missing or corrupt we can't do anything about it here
                if (!attachment.HasOcrData())
                {
                    return data;
                }
                //Draw our redaction rectangles
                foreach (KeyValuePair<int,OcrPage> pair in (attachment.GetTag("OcrData") as OcrData).Pages) //assume 0 basednes x
                {
                    var page = new AnnotationPage();
                    page.Index = pair.Key;
                    OcrPage dataPage = pair.Value;
                    List<OcrWord> words = dataPage.AllWords();
                    // The page text is all of the page's words joined by single spaces, and the
                    // redaction positions below refer to this string.
                    string s = string.Join(" ", words);

                    MultiWordTextRedactor redactor = new MultiWordTextRedactor();
                    RedactableStringValue redactedword = new RedactableStringValue() { Value = s };
                    redactor.Redact(rdList, redactedword, redacter.UnredactionDictionary(), !redactionCategories.Contains(RedactionDictionaryCategory.Names));

                    // startPosition and endPosition walk the joined string word by word, taking
                    // each word to span its Text length followed by one space. For words "Ab" and
                    // "Cde", "Ab" spans 0 to 2, and "Cde" then starts at 3 and ends at 6.
                    int startPosition = 0;
                    int endPosition = 0;
                    bool foundFirst = false;
                    bool foundLast = false;

                    foreach (OcrWord word in words)
                    {
                        //For some reason the ocr picks up the box around the text on lines, 
                        //probably because the scan is slightly smudged or dirty
                        //to alleviate this we enlarge our boxes a little so they cover more and pad the edges off the image
                        //if anyone ever works out the real reason, please fix thank you

                        float width = word.Width;
                        float height = word.Height;

                        float x = word.X;
                        float y = word.Y;

                        #region grow bits

                        // Each box grows by 2 pixels on every side and is clamped at the top-left
                        // edge. X=1, Y=5, 20x10 becomes X=0, Y=3, 24x14, so a clamped side loses
                        // part of its margin.
                        width += 4;
                        height += 4;

                        x -= 2;
                        y -= 2;

                        if (x < 0)
                        {
                            x = 0;
                        }

                        if (y < 0)
                        {
                            y = 0;
                        }

                        #endregion

                        string ocrWordstr = word.Text; //For whatever reason Atalasoft may have done weird OCR stuffs here (especially for G00*Gl3 from all the QR stuffs), copy it off before it gets messed with

                        endPosition = startPosition + ocrWordstr.Length;
                        // A word counts as redacted by the first redaction that contains it, or
                        // whose start or end falls inside the word's span, so partial overlaps
                        // also count.
                        Redaction wordIsRedactedMembership = redactedword.Redactions == null ? null : redactedword.Redactions.Where(r => (startPosition >= r.GetStartIndex() && endPosition <= r.GetEndIndex())
                                                                                    || (r.GetStartIndex() >= startPosition && r.GetStartIndex() <= endPosition)
                                                                                    || r.GetEndIndex() >= startPosition && r.GetEndIndex() <= endPosition).FirstOrDefault();
                        startPosition = endPosition + 1;

                        RedactionDictionary dictionary = null;
                        if (wordIsRedactedMembership != null)
                        {
                            dictionary = wordIsRedactedMembership.GetRedactionDictionary() as RedactionDictionary;
                        }

                        AnnotationRect rr = new AnnotationRect((int)x, (int)y, (int)width, (int)height, 0);

                        //Priority 1 we work out if we should be highlighting specific patient names or not
                        bool ignoreThisWordBecauseName = false;

                        // Names are checked on the cleaned token. A first-name hit takes
                        // precedence, so a word in both lists sets only foundFirst. With
                        // highlightNames false, a name word is never annotated even when a
                        // dictionary matched it.
                        string lower = Redacter.CleanToken(ocrWordstr);
                        if (redactNames && redacter.ContainsPatientFirstName(lower))
                        {
                            foundFirst = true;
                            if (!highlightNames)
                            {
                                ignoreThisWordBecauseName = true;
                            }
                        }
                        else if (redactNames && redacter.ContainsPatientLastName(lower))
                        {
                            foundLast = true;
                            if (!highlightNames)
                            {
                                ignoreThisWordBecauseName = true;
                            }
                        }

                        if (wordIsRedactedMembership != null && dictionary != null && !ignoreThisWordBecauseName)
                        {
                            if (redactionLogging)
                            {
                                try
                                {
                                    RedactionDictionary rr2 = wordIsRedactedMembership.GetRedactionDictionary() as RedactionDictionary;

                                    if (rr2.Category == RedactionDictionaryCategory.PracticeDictionary)
                                    {
                                        AddWordMeta(lower, "practice");
                                    }
                                    else if (rr2.Category == RedactionDictionaryCategory.Names)
                                    {
                                        AddWordMeta(lower, "names");
                                    }
                                    else
                                    {
                                        AddWordMeta(lower, rr2.Filename);
                                    }
                                }
                                catch { }
                            }
                            
                            // Any annotated match marks the attachment as having redactions not
                            // yet burned into its images.
                            attachment.HasUnrealisedRedactions = true;
                            // A counter is created for this dictionary on this page when none
                            // exists yet.
                            if (!dictOccurances[dataPage.Index].DictionaryCounts.ContainsKey(dictionary))
                            {
                                dictOccurances[dataPage.Index].DictionaryCounts[dictionary] = 0;
                            }

                            dictOccurances[dataPage.Index].DictionaryCounts[dictionary]++;

                            // The first colour stored for a tag is reused for every later word and
                            // attachment with that tag.
                            if (mBrushCache.ContainsKey(dictionary.Tag))
                            {
                                rr.FillColor = mBrushCache[dictionary.Tag].Color;
                            }
                            else
                            {
                                Color c = Color.FromArgb(100, dictionary.RealTag.BackColour);
                                mBrushCache.Add(dictionary.Tag, new AnnotationBrush(c));
                                rr.FillColor = mBrushCache[dictionary.Tag].Color;
                            }

                            if (dictionary != null)
                            {
                                rr.DictName = (dictionary.Category == RedactionDictionaryCategory.PracticeDictionary) ? "Practice" : dictionary.Filename;
                                rr.When = DateTime.Now;
                                rr.Who = "iGPR";
                                rr.Word = ocrWordstr;
                            }

                            if(rr.Width == 0 || rr.Height == 0)
                            {
                                Logger.LogDebug($"Skipping redaction ({ocrWordstr}) at {x},{y} for 0 height or width");
                                continue;
                            }                            
                            else
                            {
                                page.Annotations.Add(rr);
                            }
                        }
                    }
                    // Per-page name status: finding both a first and a last name gives FullMatch,
                    // finding only one gives PartialMatch, and otherwise, including a page with no
                    // words, NoMatch.
                    if (words.Count <= 0)
                    {
                        dictOccurances[dataPage.Index].NameMatch = PatientNameStatus.NoMatch;
                    }
                    else
                    {
                        if (foundFirst && foundLast)
                        {
                            dictOccurances[dataPage.Index].NameMatch = PatientNameStatus.FullMatch;
                        }
                        else if (foundFirst || foundLast)
                        {
                            dictOccurances[dataPage.Index].NameMatch = PatientNameStatus.PartialMatch;
                        }
                        else
                        {
                            dictOccurances[dataPage.Index].NameMatch = PatientNameStatus.NoMatch;
                        }
                    }

                    data.Pages.Add(page);
                }

                return data;
            }
            catch (Exception e)
            {
                // Errors are shown to the user, and the annotations built so far are returned.
                StatusDlg.Display(e);
            }

            return data;
        }

        #endregion
        #region Redaction Saving

        /// <summary>
        /// Loads RedactionXml into the annotation controller and saves it back, so RedactionXml is
        /// rewritten in the controller's XML form. If either step throws, the error status carries
        /// the exception and RedactionXml is unchanged.
        /// </summary>
        public static Status SaveRedactions(Attachment aAttachment, Atalasoft.Annotate.UI.AnnotationController controller, bool aRemovePrevious = false)
        {
            Status status = new Status(Status.Results.Success, Status.Codes.Success);

            try
            {
                using (MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(aAttachment.RedactionXml)))
                {
                    controller.Load(stream, AnnotationDataFormat.Xml);
                    using (MemoryStream s2 = new MemoryStream())
                    {
                        controller.Save(s2, AnnotationDataFormat.Xml);
                        aAttachment.RedactionXml = Encoding.UTF8.GetString(s2.ToArray());
                    }
                }
            }
            catch(Exception e)
            {
                status = new Status(e);
            }

            return status;
        }

        #endregion
        #region Redaction Realising

        /// <summary>
        /// Burns one page's redactions into its image and returns it encoded as PNG or LZW TIFF.
        /// The redaction_data tag, when present, takes priority over RedactionXml. When the page
        /// index is past the page or annotation count, or no page has annotations, the page is only
        /// converted to the target bit depth and resampled to the target width. An empty or
        /// "REDACTED" RedactionXml takes the same plain route.
        /// </summary>
        public static MemoryStream RealiseRedactionsPage(Attachment attachment, byte[] pageData, int pageIndex,
            bool usePng, AttachmentRealiseOptions options, Request request)
        {
            ImageEncoder encoder;
            if (usePng)
            {
                encoder = new PngEncoder();
            }
            else
            {
                encoder = new TiffEncoder(TiffCompression.Lzw);
            }

            var ok = true;
            if (attachment.RedactionXml.Length > 0 && attachment.RedactionXml != "REDACTED")
            {
                var pageCount = attachment.PageCount;
                if (pageIndex >= pageCount)
                {
                    ok = false;
                }

                AnnotationData record = AnnotationData.Inflate(attachment.RedactionXml);
                if (attachment.Tags.ContainsKey("redaction_data"))
                {
                    record = attachment.GetTag("redaction_data") as AnnotationData;
                }
                if (record.Pages.Count <= 0)
                {
                    ok = false;
                }

                if (pageIndex >= record.Pages.Count)
                {
                    ok = false;
                }

                // The count spans all pages, so a page without annotations still goes through
                // RealiseImageRedactions when any other page has some.
                int redactionCount = 0;
                if (ok)
                {
                    for (int i = 0; i < record.Pages.Count; i++)
                    {
                        redactionCount += record.Pages[i].Annotations.Count;
                    }
                }

                if (redactionCount == 0)
                {
                    ok = false;
                }

                using (MemoryStream stream = new MemoryStream(pageData))
                {
                    AtalaImage image = new AtalaImage(stream);

                    if (ok)
                    {
                        image = RealiseImageRedactions(image, record.Pages[pageIndex], false, options, request);
                    }
                    else
                    {
                        image = ChangeImageBitDepth(image, options.TargetBitDepth);
                        image = ChangeImageSize(image, options.TargetWidth);
                    }

                    // encode page data:
                    var outStream = new MemoryStream();
                    // The returned stream is left positioned at its end after Save, so callers
                    // rewind it before reading.
                    image.Save(outStream, encoder);

                    stream.Dispose();
                    return outStream;
                }
            }
            else
            {
                using (MemoryStream stream = new MemoryStream(pageData))
                {
                    AtalaImage image = new AtalaImage(stream);
                    image = ChangeImageBitDepth(image, options.TargetBitDepth);
                    image = ChangeImageSize(image, options.TargetWidth);
                    MemoryStream outStream = new MemoryStream();
                    image.Save(outStream, encoder);
                    stream.Dispose();
                    return outStream;
                }
            }
        }

        /// <summary>
        /// Overwrites each page stream with a PNG of that page with its redactions realised,
        /// pairing stream i with annotation page i. There must be at least as many annotation pages
        /// as streams. An empty or "REDACTED" RedactionXml, or one with no annotation pages, leaves
        /// the streams untouched.
        /// </summary>
        public static Status RealiseRedactions(Attachment attachment, List<MemoryStream> pages, bool compliance,
            AttachmentRealiseOptions options, Request request)
        {
            if (attachment.RedactionXml.Length > 0 && attachment.RedactionXml != "REDACTED")
            {
                AnnotationData record = AnnotationData.Inflate(attachment.RedactionXml);
                if (record.Pages == null || record.Pages.Count <= 0)
                {
                    return Status.SuccessStatus();
                }

                ImageEncoder encoder = new PngEncoder(); //should be able to honor bitdepth & resize options now
                for (int i = 0; i < pages.Count; i++)
                {
                    // Each stream is rewound once for reading and again so the PNG is written from
                    // position 0.
                    pages[i].Seek(0, SeekOrigin.Begin);
                    AtalaImage image = RealiseImageRedactions(new AtalaImage(pages[i]), record.Pages[i], compliance, options, request);
                    pages[i].Seek(0, SeekOrigin.Begin);
                    image.Save(pages[i], encoder);
                    image.Dispose();
                }
            }

            return Status.SuccessStatus();
        }

        /// <summary>
        /// Rebuilds FileData as an LZW TIFF with each frame's redactions realised, using the export
        /// settings from GetRealiseOptions. Frames and annotation pages are paired by index. Any
        /// exception is logged and returned as an error status, with FileData left unchanged.
        /// </summary>
        public static Status RealiseRedactions(Attachment aAttachment, Request request)
        {
            Status status = new Status(Status.Results.Success, Status.Codes.Success);
            try
            {
                if (aAttachment.RedactionXml.Length > 0 && aAttachment.RedactionXml != "REDACTED")
                {
                    AnnotationData record = AnnotationData.Inflate(aAttachment.RedactionXml);
                    if(record.Pages.Count <= 0)
                    {
                        return Status.SuccessStatus();
                    }

                    using (MemoryStream stream = new MemoryStream(Convert.FromBase64String(aAttachment.FileData)))
                    {
                        int pageCount = GetTiffPageCount(stream);

                        TiffEncoder encoder = new TiffEncoder(TiffCompression.Lzw, true);

                        using (MemoryStream s = new MemoryStream())
                        {
                            for (int i = 0; i < pageCount; i++)
                            {
                                stream.Seek(0, SeekOrigin.Begin);
                                AtalaImage image = RealiseImageRedactions(new AtalaImage(stream, i), record.Pages[i], false,
                                    GetRealiseOptions(), request);
                                image.Save(s, encoder);
                                image.Dispose();
                            }
                            aAttachment.FileData = Convert.ToBase64String(s.ToArray());
                            s.Dispose();
                        }
                        stream.Dispose();
                    }
                }
            }
            catch (Exception e)
            {
                RLog.Log("Exception while realising redactions.");
                RLog.Log(e.ToString());
                status = new StatusApp(e);
            }

            return status;
        }

        /// <summary>
        /// Clips a rectangle at the left and top edges only, shrinking it by the overflow: X=-3,
        /// Width=10 becomes X=0, Width=7. Overflow past the right or bottom edge is left as it is.
        /// </summary>
        private static Rectangle FixRectangle(Rectangle rect)
        {
            if (rect.X < 0)
            {
                rect.Width = rect.Width + rect.X;
                rect.X = 0;
            }

            if (rect.Y < 0)
            {
                rect.Height = rect.Height + rect.Y;
                rect.Y = 0;
            }

            return rect;
        }

        /// <summary>
        /// Draws a yellow label with black text and a black border near the point, moved so it
        /// stays on the image. The text is drawn once to measure its width plus 8 pixels of
        /// padding, and again over the box. The label is 2*radius high and starts 2*radius above
        /// the point. Negative coordinates are flipped to positive, then the box moves left or up
        /// in 2-pixel steps until it fits, and is clamped at 0.
        /// </summary>
        private static void DrawText(string text, AtalaImage image, Point point, int radius = 10)
        {
            if (image == null)
            {
                return;
            }

            Canvas cav = new Canvas(image);
            int height = 12;
            //Id like to rename i, it's not an index here :p
            int i = point.X;
            int j = point.Y - radius * 2;

            int r = radius * 2;

            int h = radius * 2;

            if (i < 0)
            {
                i = System.Math.Abs(i);
            }

            if (j < 0)
            {
                j = System.Math.Abs(j);
            }

            // The first draw only measures the text; the label box drawn afterwards covers it.
            r = cav.DrawText(text, new Point(i + 4, j), new Font("Arial", height), new SolidFill(Color.Black)).Width + 8;

            if (i + r >= image.Width)
            {
                while (i + r >= image.Width)
                {
                    i -= 2;
                }
            }

            if (i <= 0)
            {
                i = 0;
            }

            if (j + h >= image.Height)
            {
                while (j + h >= image.Height)
                {
                    j -= 2;
                }
            }

            if (j <= 0)
            {
                j = 0;
            }

            cav.DrawRectangle(new Rectangle(i, j, r, h), new AtalaPen(Color.Black, 2), new SolidFill(Color.Yellow));
            cav.DrawText(text, new Point(i + 4, j), new Font("Arial", height), new SolidFill(Color.Black));
        }

        /// <summary>
        /// Builds four bars of the given thickness around the rectangle, clips them at the
        /// top-left, and draws a single pen rectangle spanning them. If the canvas draw throws, the
        /// four bars are filled directly instead. For rect (10,10,100,50) with thickness 4, the
        /// left bar starts at X=6 and the top bar at Y=6.
        /// </summary>
        private static void DrawRectangleOutline(AtalaImage image, Rectangle rect, Color color, int thickness = 2)
        {
            if (image == null) { return; }

            Rectangle top = new Rectangle(new Point(rect.X - thickness, rect.Y - thickness), new Size(rect.Width + thickness * 2, thickness));
            Rectangle right = new Rectangle(new Point(rect.X + rect.Width, rect.Y - thickness), new Size(thickness, rect.Height + thickness * 2));
            Rectangle bottom = new Rectangle(new Point(rect.X - thickness, rect.Y + rect.Height + thickness), new Size(rect.Width + thickness * 2, thickness));
            Rectangle left = new Rectangle(new Point(rect.X - thickness, rect.Y - thickness), new Size(thickness, rect.Height + thickness * 2));

            top = FixRectangle(top);
            right = FixRectangle(right);
            bottom = FixRectangle(bottom);
            left = FixRectangle(left);

            try
            {
                Canvas can = new Canvas(image);
                // The outline runs from the left bar's X and the top bar's Y out to the right and
                // bottom bars' positions.
                Rectangle r = new Rectangle(left.X, top.Y, right.X - left.X, bottom.Y - top.Y);
                can.DrawRectangle(r, new AtalaPen(color, thickness));
            }
            catch
            {
                image.FillRectangle(top, color);
                image.FillRectangle(right, color);
                image.FillRectangle(bottom, color);
                image.FillRectangle(left, color);
            }
        }

        /// <summary>
        /// Compliance rendering for a full set of page streams: each page becomes 24-bit, gets
        /// numbered outlines, and is written back as PNG. Nothing happens when there are fewer
        /// annotation pages than streams.
        /// </summary>
        public static void RealiseRedactions(List<MemoryStream> memoryStreamList, string redactionXml, Request request)
        {
            AnnotationData data = AnnotationData.Inflate(redactionXml);

            if (data.Pages.Count < memoryStreamList.Count)
            {
                return;
            }

            ImageEncoder encoder = new PngEncoder(); //should be able to honor bitdepth & resize options now
            for (int i = 0; i < memoryStreamList.Count; i++)
            {
                memoryStreamList[i].Seek(0, SeekOrigin.Begin);
                AtalaImage image = RealiseImageRedactions(new AtalaImage(memoryStreamList[i]), data.Pages[i], true, GetRealiseOptions(), request);
                memoryStreamList[i].Seek(0, SeekOrigin.Begin);
                image.Save(memoryStreamList[i], encoder);
                image.Dispose();
            }
        }

        /// <summary>
        /// Works like the list overload but for a subset of pages: stream i is paired with
        /// annotation page pageIndexes[i], so streams for pages 2 and 5 pass pageIndexes {2, 5}.
        /// Lists of different lengths are logged and nothing is changed.
        /// </summary>
        public static void RealiseRedactionsCompliance(List<MemoryStream> memoryStreamList, List<int> pageIndexes, string redactionXml, Request request)
        {
            AnnotationData data = AnnotationData.Inflate(redactionXml);

            if (data.Pages.Count < memoryStreamList.Count)
            {
                return;
            }

            if(pageIndexes.Count != memoryStreamList.Count)
            {
                Logger.LogError("Page index/Memorystream length mismatch");
                return;
            }

            ImageEncoder encoder = new PngEncoder(); //should be able to honor bitdepth & resize options now
            for (int i = 0; i < memoryStreamList.Count; i++)
            {
                memoryStreamList[i].Seek(0, SeekOrigin.Begin);
                AtalaImage image = RealiseImageRedactions(new AtalaImage(memoryStreamList[i]), data.Pages[pageIndexes[i]], true, GetRealiseOptions(), request);
                memoryStreamList[i].Seek(0, SeekOrigin.Begin);
                image.Save(memoryStreamList[i], encoder);
                image.Dispose();
            }
        }

        /// <summary>
        /// Works like the attachment overload, but the realised TIFF is written as base64 into
        /// targetNode and the attachment's FileData keeps its value.
        /// </summary>
        public static Status RealiseRedactions(Attachment aAttachment, XmlNode targetNode, Request request)
        {
            try
            {
                if (aAttachment.RedactionXml.Length > 0 && aAttachment.RedactionXml != "REDACTED")
                {
                    AnnotationData data = AnnotationData.Inflate(aAttachment.RedactionXml);
                    if (data.Pages.Count <= 0)
                    {
                        return Status.SuccessStatus();
                    }
                    using (MemoryStream stream = new MemoryStream(Convert.FromBase64String(aAttachment.FileData)))
                    {
                        int pageCount = GetTiffPageCount(stream);

                        
                        TiffEncoder encoder = new TiffEncoder(TiffCompression.Lzw, true);

                        using (MemoryStream s = new MemoryStream())
                        {
                            for (int i = 0; i < pageCount; i++)
                            {
                                stream.Seek(0, SeekOrigin.Begin);
                                AtalaImage image = RealiseImageRedactions(new AtalaImage(stream, i), data.Pages[i], false, GetRealiseOptions(), request);
                                image.Save(s, encoder);
                                image.Dispose();
                            }
                            targetNode.InnerText = Convert.ToBase64String(s.ToArray());
                            s.Dispose();
                        }
                        stream.Dispose();
                    }
                }
            }
            catch (Exception e)
            {
                RLog.Log("Exception while realising redactions.");
                RLog.Log(e.ToString());
                return new StatusApp(e);
            }

            return Status.SuccessStatus();
        }

        /// <summary>
        /// Maps a bit depth onto a supported format by range: below 4 gives 1-bit, 4 to 7 gives
        /// 4-bit, 8 to 23 gives 8-bit and 24 or more gives 24-bit BGR. A depth of 16, for example,
        /// becomes 8-bit indexed.
        /// </summary>
        private static AtalaImage ChangeImageBitDepth(AtalaImage image, int targetBitDepth)
        {
            //code to actually do the thing
            AtalaPixelFormatChanger changer = new AtalaPixelFormatChanger();

            PixelFormat targetPixelFormat;
            if (targetBitDepth < KColourEcgBitsPerPixel)
            {
                targetPixelFormat = PixelFormat.Pixel1bppIndexed;
            }
            else if (targetBitDepth >= KColourEcgBitsPerPixel && targetBitDepth < KColourBitsPerPixel)
            {
                targetPixelFormat = PixelFormat.Pixel4bppIndexed;
            }
            else if (targetBitDepth >= KColourBitsPerPixel && targetBitDepth < 24)
            {
                targetPixelFormat = PixelFormat.Pixel8bppIndexed;
            }
            else
            {
                targetPixelFormat = PixelFormat.Pixel24bppBgr;
            }

            if (targetPixelFormat != image.PixelFormat)
            { 
                image = changer.ChangePixelFormat(image, targetPixelFormat);
            }

            // The palette is set even when the image was already 1-bit, so entry 0 is always white
            // and entry 1 always black.
            if (targetPixelFormat == PixelFormat.Pixel1bppIndexed) //force a 1-bit page to have a white & black palette
            {
                image.Palette.SetEntry(0, Color.White);
                image.Palette.SetEntry(1, Color.Black);
            }

            return image;
        }

        /// <summary>
        /// Resamples to the target width. The original image is disposed only when the command
        /// returned a new image, so callers must use the returned image and not the one they passed
        /// in.
        /// </summary>
        private static AtalaImage ChangeImageSize(AtalaImage image, int targetWidth)
        {
            //aaaand one for resize
            ImageResults cmd = new ResampleCommand(targetWidth).Apply(image);
            if (cmd.IsImageSourceImage == false)
            {
                image.Dispose();
                image = cmd.Image;
            }

            return image;
        }

        /// <summary>
        /// Burns a page's annotations into its image. Compliance pages become 24-bit, and other
        /// pages change to the target bit depth when it differs. Rectangles in the patient-name
        /// colour are skipped. With compliance or the highlight override, each rectangle gets a
        /// 4-pixel outline in its dictionary's tag colour, or its fill colour at alpha 127 when no
        /// dictionary matches, and compliance adds a number label. Otherwise the rectangle is
        /// filled black. request must be non-null because its Definition is read directly.
        /// </summary>
        private static AtalaImage RealiseImageRedactions(AtalaImage image, AnnotationPage redactions, bool compliance, AttachmentRealiseOptions options, Request request)
        {
            if (image == null || redactions == null)
            {
                return image;
            }

            if (compliance)
            {
                image = new AtalaPixelFormatChanger().ChangePixelFormat(image, PixelFormat.Pixel24bppBgr);
            }
            else
            {
                //for non compliance things, if the bit depth of the file is different then do an usual bit depth change
                if (options.TargetBitDepth != image.ColorDepth)
                {
                    image = ChangeImageBitDepth(image, options.TargetBitDepth);
                }
            }

            ReportDefinition definition = request.Definition;
            // count goes up for every annotation, including skipped name highlights, so each label
            // number is the annotation's position in the page list: the third annotation is
            // labelled 3.
            int count = 1;

            foreach (AnnotationRect redaction in redactions.Annotations)
            {
                if (redaction.FillColor.ToArgb() != KPatientNameHighlightColor.ToArgb())
                {
                    Rectangle rectangle = new Rectangle(Point.Round(new Point(redaction.X, redaction.Y)), Size.Round(new SizeF(redaction.Width, redaction.Height)));
                    rectangle = FixRectangle(rectangle);

                    if (compliance || (definition != null && definition.AttachmentsHighlightRedactionsOverride))
                    {
                        Color colour = Color.FromArgb(127, redaction.FillColor.R,
                            redaction.FillColor.G, redaction.FillColor.B);

                        var matches = from rd in request.Redacter.RedactionDictionaries.Values
                                      where rd.Name == redaction.DictName ||
                                      (redaction.DictName == rd.Filename && !String.IsNullOrEmpty(rd.Filename))
                                      select rd;

                        if (matches.Any())
                        {
                            colour = matches.First().RealTag.BackColour;
                        }

                        // Outlines need colour, so a lower-depth page is promoted to 24-bit before
                        // drawing, even outside compliance.
                        if (image.ColorDepth < 24)
                        {
                            image = new AtalaPixelFormatChanger().ChangePixelFormat(image, PixelFormat.Pixel24bppBgr);
                        }

                        DrawRectangleOutline(image, rectangle, colour, 4);

                        if (compliance)
                        {
                            DrawText(count.ToString(), image, new Point(rectangle.Right, rectangle.Top));
                        }
                    }
                    else
                    {
                        image.FillRectangle(rectangle, Color.Black);
                    }

                }

                count++;
            }

            if (options.TargetWidth < image.Width)
            {
                image = ChangeImageSize(image, options.TargetWidth);
            }


            return image;
        }

        /// <summary>
        /// Picks the save depth from the extension left after removing the current extension from
        /// the file name. "trace.scp.tif" with extension ".tif" leaves "trace.scp", and its ".scp"
        /// marks an ECG. ECG files get 4 bits, or 8 when colour or highlighted redactions are
        /// requested; other files get 1 bit, or 8 in the same case.
        /// </summary>
        public static int SaveColourDepth(Request aRequest, Attachment aAttachment)
        {
            //setup default colour depth

            string originalFileName = aAttachment.Filename.Value.Substring(0, aAttachment.Filename.Value.Length - aAttachment.Extension.Value.Length);
            bool ecg_attachment = aAttachment == null ? false : IsECGExtension(Path.GetExtension(originalFileName));

            bool user_requires_colour = aRequest != null && aRequest.Definition != null && (aRequest.Definition.AttachmentsAllowColourDepth || aRequest.Definition.AttachmentsHighlightRedactionsOverride);
            if (ecg_attachment)
            {
                return user_requires_colour == false ? KColourEcgBitsPerPixel : KColourBitsPerPixel;
            }
            else
            {
                return user_requires_colour == false ? KBlackWhiteBitsPerPixel : KColourBitsPerPixel;
            }
        }

        /// <summary>
        /// Maps the configured DPI to a width: 100 gives 1200, 200 gives 2400, and anything else,
        /// including 300 or an unreadable value, gives 3600.
        /// </summary>
        private static int GetAttachmentWidth(bool import)
        {
            int dpi = 300;
            int.TryParse(Config.Instance.GetString(Config.CurrentPractice, import ? ConfigKeys.GeneralAttachmentImportDpi : ConfigKeys.GeneralAttachmentExportDpi), out dpi);

            switch (dpi)
            {
                case 100:
                    return 1200;
                case 200:
                    return 2400;
                default:
                    return 3600;
            }
        }

        public static int GetExportAttachmentWidth()
        {
            return GetAttachmentWidth(false);
        }

        public static int GetTargetAttachmentWidth()
        {
            return GetAttachmentWidth(true);
        }

        /// <summary>
        /// Maps the quality setting case-insensitively: low gives 1, medium 4, high 8 and real 24,
        /// and any other value gives 1.
        /// </summary>
        private static int GetAttachmentBitDepth(bool import)
        {
            string bitDepth = Config.Instance.GetString(Config.CurrentPractice, import ? ConfigKeys.GeneralAttachmentImportQuality : ConfigKeys.GeneralAttachmentExportQuality).ToLower();
            switch (bitDepth)
            {
                case "low":
                    return 1;
                case "medium":
                    return KColourEcgBitsPerPixel;
                case "real":
                    return 24;
                case "high":
                    return KColourBitsPerPixel;
                default:
                    return 1;
            }
        }

        public static int GetExportAttachmentBitDepth()
        {
            return GetAttachmentBitDepth(false);
        }

        public static int GetTargetAttachmentBitDepth()
        {
            return GetAttachmentBitDepth(true);
        }

        /// <summary>
        /// Export settings for realising redactions, read from configuration again on each call.
        /// </summary>
        public static AttachmentRealiseOptions GetRealiseOptions()
        {
            return new AttachmentRealiseOptions()
            {
                TargetBitDepth = GetExportAttachmentBitDepth(),
                TargetWidth = GetExportAttachmentWidth(),
                ColourMode = ColourMode.Retain
            };
        }

        /// <summary>
        /// Chooses the depth for loading an attachment. A working ECG gets 4 bits, found by a full
        /// ECG conversion that is not written back. Otherwise a request gives 1 bit, or 8 when its
        /// definition allows colour, and a generated request's positive TargetBitDepth overrides
        /// both. With no request, the configured import depth applies.
        /// </summary>
        public static int LoadColourDepth(Request aRequest, Attachment aAttachment)
        {
            bool ecg_attachment = false;
            if(aAttachment != null && LoadECG(aAttachment, false))
            {
                ecg_attachment = true;
            }

            //complicated logic here to make preview work the same as export file
            //This makes sense because one can only export as either a JPG or TIFF file at the moment
            //It also means I could leave whatever I was doing before here
            //which manages to make ecg preview work

            if(ecg_attachment)
            {
                return KColourEcgBitsPerPixel;
            }

            int targetColourDepth = KBlackWhiteBitsPerPixel;
            if (aRequest != null)
            {
                if (aRequest.Definition != null)
                {
                    if (aRequest.Definition.AttachmentsAllowColourDepth)
                    {
                        targetColourDepth = KColourBitsPerPixel;
                    }
                }

                if (aRequest.WasGenerated)
                {
                    if(aRequest.CreateReportOptions?.TargetBitDepth > 0)
                    {
                        targetColourDepth = aRequest.CreateReportOptions.TargetBitDepth;
                    }
                }
            }
            else
            {
                targetColourDepth = GetTargetAttachmentBitDepth();
            }

            return targetColourDepth;
        }
        #endregion
    }
}
