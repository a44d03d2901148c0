/*
 * Writes and reads an encrypted single-file package of a report: a six-byte plain header, then a
 * container zip whose one entry, main.bin, holds the encrypted bytes of an inner zip. Save stacks
 * file, container zip, encryption and data zip, then writes main.xml and, in low-spec mode, page,
 * OCR and redaction entries for each attachment. Load reads the header to choose the layout,
 * decrypts the inner zip into memory, and passes main.xml to MainDlg to rebuild the request. It
 * then fills the attachment cache from the remaining entries by their names and order. VerifyFile
 * runs only the decrypting step.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Xml;
using App.Niche;
using App.Reports;
using App.Utility;
using App.WebService;
using ExtractCore.Patient;
using Ionic.Zip;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Ionic.Zlib;
using ExtractCore.Utility;

namespace App
{
    /// <summary>
    /// Utility functions for transforming an exporatble report into a talveVo encrypted file without the need to temporarily write the data to the
    /// filesystem
    /// </summary>
    public class talveVoFormat
    {
        /// <summary>
        /// Only its first four UTF-8 bytes, "TALV", are written; VerifyFile and Load seek past them
        /// to offset 4.
        /// </summary>
        private const string TALVEVO_MAGIC = "TALVEVO";
        private const byte TALVEVO_MAJOR_VERSION = 1;
        /// <summary>
        /// The readers choose the layout from this byte alone: 2 means the encrypted data sits
        /// inside a container zip, and any other value means the encrypted data follows the header
        /// directly.
        /// </summary>
        private const byte TALVEVO_MINOR_VERSION = 2;

        /// <summary>
        /// Writes the magic head bytes and version bytes. Not CRC or encrypted
        /// </summary>
        /// <param name="s"></param>
        private static void WriteHeader(Stream s)
        {
            // Header layout is bytes 0 to 3 magic, byte 4 major version and byte 5 minor version,
            // six bytes in all, which is why the readers seek to 4 and then to 6. An unwritable
            // stream is logged and left without a header.
            if (!s.CanWrite)
            {
                RLog.Log("Warning: Trying to write to unwritable stream");
                return;
            }    
            // talvevo magic head
            s.Write(System.Text.Encoding.UTF8.GetBytes(TALVEVO_MAGIC), 0, 4);
            // major version
            s.WriteByte(TALVEVO_MAJOR_VERSION);
            // minor version
            s.WriteByte(TALVEVO_MINOR_VERSION);
        }

        /// <summary>
        /// Writes the report data to a stream using the correct export method depending on the type of report
        /// </summary>
        private static void WriteReportToStream(IExportableReport r, Stream s, ReportExporter.ExportData data)
        {
            // A Request report goes through the patient's own XML writer, with the report details
            // node and then the metadata node passed in as extra content. ClearExportedStates runs
            // on the patient before anything is written.
            if (r is Request)
            {
                // write xml
                var xmlWriter = XmlWriter.Create(s, new XmlWriterSettings { Encoding = System.Text.Encoding.UTF8 });
                XmlNode talvevo = r.GetIGPRMetadataXmlElement(false, null);
                // additional xml data
                var additionalData = new List<XmlNode>();

                Request req = (Request) r;
                r.GetPatient().ClearExportedStates();
                XmlNode reportDetails = req.GetReportDetailsXmlElement();
                if (reportDetails != null)
                    additionalData.Add(reportDetails);
                if (talvevo != null)
                    additionalData.Add(talvevo);

                r.GetPatient().WriteXml(xmlWriter, null, additionalData);
                xmlWriter.Flush();
                // XmlWriterSettings.CloseOutput keeps its default of false, so Close flushes the
                // writer without closing dataZipStream, which Save still writes attachment entries
                // to.
                xmlWriter.Close();
            }
            else if (r is InteractiveReport)
            {
                // An interactive report is serialised to a string and copied in as UTF-8 without a
                // byte order mark, and data must be non-null here because its InteractiveXmlData
                // is read. Any other report type writes nothing, leaving main.xml empty.
                var xml = (r as InteractiveReport).ToXml(true, data.InteractiveXmlData);
                using (var xStream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(xml)))
                {
                    xStream.CopyTo(s);
                }
            }
        }

        /// <summary>
        /// Saves a report to the given filename
        /// </summary>
        /// <param name="r">Report to save</param>
        /// <param name="encryptPassword">Encryption password</param>
        /// <param name="cache">An <see cref="AttachmentCache"/> containing data for the report attachments</param>
        /// <param name="redactionData">A dictionary of redaction data</param>
        /// <param name="outputFilename">The filename to save to</param>
        /// <param name="data">Additional export data</param>
        public static void Save(IExportableReport r, string encryptPassword, AttachmentCache cache, Dictionary<string, string> redactionData, string outputFilename = "", ReportExporter.ExportData data = null)
        {
            // create file
            var fileStream = new FileStream(outputFilename, FileMode.CreateNew);
            // apply container zip
            var containerZipStream = new ZipOutputStream(fileStream);
            // add file to zip
            containerZipStream.PutNextEntry("main.bin").CompressionLevel = CompressionLevel.BestCompression;
            // apply encryption
            var containerEncStream = Helpers.GetEncryptionStream(encryptPassword, containerZipStream);
            // write out plain headers
            WriteHeader(fileStream);
            // apply data zip
            var dataZipStream = new ZipOutputStream(containerEncStream);

            // At this point the stream stack is file, then container zip holding main.bin, then
            // encryption, then data zip. The header was written straight to the file, outside the
            // encryption, and the readers take it from offsets 4 and 5 and open the zip from
            // offset 6. CreateNew makes Save throw if outputFilename already exists.
            RLog.Debug("Exporting talveVo File");
            dataZipStream.CompressionLevel = CompressionLevel.BestCompression;
            // add xml file
            RLog.Debug("Adding XML data");
            // main.xml must be the first data entry, because Load reads the first entry as the
            // report XML without checking its name.
            dataZipStream.PutNextEntry("main.xml").CompressionLevel = CompressionLevel.BestCompression;
            WriteReportToStream(r, dataZipStream, data);
            // Forced collections here and after each page reclaim the large buffers whose
            // references have just been dropped.
            GC.Collect();
            RLog.Debug("Added.");

            // Attachments are embedded only when MainDlg.LowSpecMode is set; otherwise the package
            // holds main.xml alone.
            if (MainDlg.LowSpecMode)
            {
                int cacheCount = 0;
                RLog.Debug("Adding attachments...");
                // Entries for each attachment follow a fixed order that Load depends on: every
                // page as <Id>_<page>.bin, then <Id>_ocr.bin, then <Id>_red.bin. For Id "a1" with
                // two pages, that gives a1_0.bin, a1_1.bin, a1_ocr.bin and a1_red.bin.
                foreach (Attachment a in r.GetPatient().Attachments.Dictionary().Values)
                {
                    RLog.Debug(string.Format("Added attachment {0}", cacheCount++));
                    for (int i = 0; i < a.PageCount; i++)
                    {
                        dataZipStream.PutNextEntry($"{a.Id}_{i}.bin").CompressionLevel = CompressionLevel.BestCompression;
                        var attachmentData = cache.GetAttachmentData(a, i);
                        dataZipStream.Write(attachmentData, 0, attachmentData.Length);
                        attachmentData = new byte[0];
                        GC.Collect();
                    }

                    // DeflateOcrData(false) fills OcrXml for writing; the text is cleared after it
                    // is written, and zero-length OCR text writes no entry.
                    a.DeflateOcrData(false);
                    var ocrData = System.Text.Encoding.UTF8.GetBytes(a.OcrXml);
                    if (ocrData.Length > 0)
                    {
                        var filename = $"{a.Id}_ocr.bin";
                        dataZipStream.PutNextEntry(filename);
                        dataZipStream.Write(ocrData, 0, ocrData.Length);
                        a.OcrXml = string.Empty;
                        ocrData = new byte[0];
                    }

                    // Redaction text is written only for attachments with a non-empty value in
                    // redactionData.
                    if (redactionData.ContainsKey(a.Id))
                    {
                        var redactionBytes = System.Text.Encoding.UTF8.GetBytes(redactionData[a.Id]);
                        if (redactionBytes.Length > 0)
                        {
                            var filename = $"{a.Id}_red.bin";
                            dataZipStream.PutNextEntry(filename);
                            dataZipStream.Write(redactionBytes, 0, redactionBytes.Length);
                            redactionBytes = new byte[0];
                        }
                    }
                }
            }

            // flush streams and close
            dataZipStream.Flush();
            // Streams are closed innermost first so that each zip writes its closing records
            // through the still-open stream beneath it: data zip, encryption, container zip, then
            // the file.
            dataZipStream.Close();
            containerEncStream.Flush();
            containerEncStream.Close();
            containerZipStream.Flush();
            containerZipStream.Close();
            fileStream.Close();

            GC.Collect();
        }

        /// <summary>
        /// Reads the current entry into a buffer sized by its UncompressedSize with one Read call.
        /// The stream must be positioned on that entry, meaning just after GetNextEntry returned
        /// it.
        /// </summary>
        private static byte[] ExtractFromStream(ZipEntry entry, ZipInputStream inputStream)
        {
            byte[] byteArray = new byte[entry.UncompressedSize];
            inputStream.Read(byteArray, 0, (int) entry.UncompressedSize);
            GC.Collect();
            return byteArray;
        }

        /// <summary>
        /// A null entry means the archive has ended. Any entry whose name contains "_ocr" is taken
        /// as OCR data for the attachment passed in, and the caller must advance to the next entry
        /// when this returns true. OcrXml only carries the data: it is filled, inflated into the
        /// attachment, then cleared.
        /// </summary>
        private static bool TryGetOcrData(ZipEntry entry, ZipInputStream inputStream, Attachment a)
        {
            // get ocr file
            if (entry == null)
                return false;
            if (entry.FileName.Contains("_ocr"))
            {
                // get ocr
                var ocrb = ExtractFromStream(entry, inputStream);
                a.OcrXml = System.Text.Encoding.UTF8.GetString(ocrb);
                ocrb = new byte[0];
                a.InflateOcrData();
                a.OcrXml = String.Empty;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Same contract as TryGetOcrData for names containing "_red". Legacy redaction text is
        /// converted before InflateRedactionData, and unlike the OCR text, RedactionXml is kept
        /// afterwards.
        /// </summary>
        private static bool TryGetRedactionData(ZipEntry entry, ZipInputStream inputStream, Attachment a)
        {
            // get redaction data file
            if (entry == null)
                return false;
            if (entry.FileName.Contains("_red"))
            {
                // get redaction data
                var redb = ExtractFromStream(entry, inputStream);
                a.RedactionXml = System.Text.Encoding.UTF8.GetString(redb);
                redb = new byte[0];
                a.RedactionXml = AnnotationData.ConvertLegacy(a.RedactionXml);
                a.InflateRedactionData();
                return true;
            }

            return false;
        }


        /// <summary>
        /// Verifies that a file with a given encryption password is valid
        /// </summary>
        /// <param name="filename">Filename to verify</param>
        /// <param name="encryptPassword">Encryption password</param>
        /// <returns>True if verified, false otherwise</returns>
        public static bool VerifyFile(string filename, string encryptPassword)
        {
            // Reads the minor version at offset 5 to choose the layout, then decrypts into a
            // buffer sized to the whole file. A true result means the decrypting read finished
            // without throwing; the decrypted bytes are not examined. A container zip with no
            // entry raises BadCrcException, which the outer catch turns into false, as it does for
            // any other failure such as a missing file.
            try
            {
                byte[] b = null;

                var finfo = new FileInfo(filename);
                // read file
                int majorVersion = 0, minorVersion = 0;
                using (var fInput = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    fInput.Seek(4, SeekOrigin.Begin);
                    // read versions
                    majorVersion = fInput.ReadByte();
                    minorVersion = fInput.ReadByte();

                    fInput.Seek(6, SeekOrigin.Begin);
                    RLog.Debug($"talveVo format header: {majorVersion}{minorVersion}");
                    if (minorVersion == 2)
                    {
                        using (var zipStream = new ZipInputStream(fInput))
                        {
                            if (zipStream.GetNextEntry() == null)
                                throw new BadCrcException();
                            using (var decryptionStream = Helpers.GetDecryptionStream(encryptPassword, zipStream))
                            {
                                b = new byte[finfo.Length];
                                try
                                {
                                    decryptionStream.Read(b, 0, (int)finfo.Length);
                                }
                                catch (Exception e)
                                {
                                    RLog.Log("Error during verification of talvevo file");
                                    RLog.Log(e.ToString());
                                    return false;
                                }
                            }
                        }
                    }
                    else
                    {
                        // read decrypted
                        using (var decryptionStream = Helpers.GetDecryptionStream(encryptPassword, fInput))
                        {
                            b = new byte[finfo.Length];
                            try
                            {
                                decryptionStream.Read(b, 0, (int)finfo.Length);
                            }
                            catch (Exception e)
                            {
                                RLog.Log("Error during verification of talvevo file");
                                RLog.Log(e.ToString());
                                return false;
                            }
                        }
                    }
                }

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Loads a file with a given encryption password
        /// </summary>
        /// <param name="filename">Filename to load</param>
        /// <param name="encryptPassword">Encryption password</param>
        /// <param name="attachmentCache">Attachment cache to store image data in after loading</param>
        /// <param name="worker">Optional background worker to report progress to</param>
        /// <returns>Loaded request data on success, null otherwise</returns>
        public static LoadedRequestData Load(string filename, string encryptPassword, AttachmentCache attachmentCache, BackgroundWorker worker, out Exception ex)
        {
            // ex starts as null and is set to the caught exception on each failure return. A null
            // b also returns null, but leaves ex null.
            ex = null;
            try
            {
                byte[] b = null;

                var finfo = new FileInfo(filename);
                // read file
                int majorVersion = 0, minorVersion = 0;
                using (var fInput = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    fInput.Seek(4, SeekOrigin.Begin);
                    // read versions
                    majorVersion = fInput.ReadByte();
                    minorVersion = fInput.ReadByte();

                    fInput.Seek(6, SeekOrigin.Begin);
                    RLog.Debug($"talveVo format header: {majorVersion}{minorVersion}");
                    // The layout choice mirrors VerifyFile: minor version 2 reads main.bin from
                    // the container zip before decrypting, and any other value decrypts straight
                    // from offset 6.
                    if (minorVersion == 2)
                    {
                        using (var zipStream = new ZipInputStream(fInput))
                        {
                            if (zipStream.GetNextEntry() == null)
                                throw new BadCrcException();
                            using (var decryptionStream = Helpers.GetDecryptionStream(encryptPassword, zipStream))
                            {
                                // The decrypted inner zip is held wholly in this buffer, sized to
                                // the file length, and the inner zip reader below works from it
                                // alone.
                                b = new byte[finfo.Length];
                                try
                                {
                                    decryptionStream.Read(b, 0, (int) finfo.Length);
                                }
                                catch (Exception e)
                                {
                                    ex = e;
                                    return null;
                                }
                            }
                        }
                    }
                    else
                    {
                        // read decrypted
                        using (var decryptionStream = Helpers.GetDecryptionStream(encryptPassword, fInput))
                        {
                            b = new byte[finfo.Length];
                            try
                            {
                                decryptionStream.Read(b, 0, (int)finfo.Length);
                            }
                            catch (Exception e)
                            {
                                ex = e;
                                return null;
                            }
                        }
                    }
                }

                if (b == null)
                    return null;

                // read file
                using (var mStrm = new MemoryStream(b))
                using (var zipStream = new ZipInputStream(mStrm))
                {
                    // read xml
                    zipStream.GetNextEntry();
                    LoadedRequestData data = null;
                    using (var ms = new MemoryStream())
                    {
                        // get bytearray
                        var buffer = new byte[4096];
                        int read = 0;
                        // Reads in 4096-byte blocks until Read returns 0, so the entry's recorded
                        // length is not used here.
                        do
                        {
                            read = zipStream.Read(buffer, 0, 4096);
                            ms.Write(buffer, 0, read);
                        } while (read != 0);
                        byte[] arr = ms.ToArray();
                        // strip BOM off so encoding works correctly
                        int offset = Helpers.GetUTF8BOMOffset(arr);
                        string xmlbuffer = System.Text.Encoding.UTF8.GetString(arr, offset, arr.Length - offset);
                        ms.Dispose();
                        // parse xml
                        data = MainDlg.Instance().LoadRequestFromXml(xmlbuffer);
                        GC.Collect();
                    }

                    // Progress is counted in pages: with 4 pages in total, progressFactor is 25
                    // and the first pass reports 25%. A pass consumes one page entry plus any OCR
                    // and redaction entries that follow it.
                    int total = data.Report.GetPatient().Attachments.Dictionary().Sum(a => a.Value.PageCount);
                    int cur = 1;
                    double progressFactor = 100.0d/total;
                    ZipEntry zipEntry = zipStream.GetNextEntry();
                    // read everything else
                    while (zipEntry != null)
                    {
                        // read data
                        int lastPeriodIndex = zipEntry.FileName.LastIndexOf('_');
                        string attachId = zipEntry.FileName.Substring(0, lastPeriodIndex);
                        string pageNo = zipEntry.FileName.Substring(lastPeriodIndex, zipEntry.FileName.Length - lastPeriodIndex).Replace(".bin", "");
                        if (data.Report.GetPatient().Attachments.Dictionary().ContainsKey(attachId))
                        {
                            var attach = data.Report.GetPatient().Attachments.Dictionary()[attachId];
                            attach.IsCached = true;
                            // Only 1.0 packages force DownloadStatus to Downloaded; other versions
                            // leave it unchanged here.
                            if (majorVersion == 1 && minorVersion == 0)
                            {
                                attach.DownloadStatus = AttachmentDownloadStatus.Downloaded;
                            }

                            // A page entry is cached under the number after the underscore, and a
                            // number that fails to parse falls back to page 0. The reader then
                            // advances, so the checks below see the following entry. This is how
                            // the trailing _ocr and _red entries are consumed in the same pass as
                            // the attachment's last page.
                            if (!zipEntry.FileName.Contains("_ocr") && !zipEntry.FileName.Contains("_red"))
                            {
                                var attachmentData = ExtractFromStream(zipEntry, zipStream);
                                int iPageNo = 0;
                                try
                                {
                                    iPageNo = Int32.Parse(pageNo.Replace("_", ""));
                                }
                                catch { }
                                attachmentCache.AddAttachmentPageToCache(attach, iPageNo, attachmentData);
                                // clear memory
                                attachmentData = new byte[0];
                                zipEntry = zipStream.GetNextEntry();
                            }

                            // The checks run in Save's order, OCR then redaction. Each returns
                            // false on a page entry or a null entry, leaving zipEntry for the next
                            // pass.
                            if (TryGetOcrData(zipEntry, zipStream, attach))
                                zipEntry = zipStream.GetNextEntry();
                            if (TryGetRedactionData(zipEntry, zipStream, attach))
                            {
                                zipEntry = zipStream.GetNextEntry();
                                // Page results are regenerated only after the redaction data has
                                // been inflated, using the request's redacter.
                                Ocr.GenerateAttachmentPageResults(attach, data.Request.Redacter);
                            }

                            
                        }
                        else
                        {
                            // Entries for ids missing from the loaded report are skipped but still
                            // count toward progress.
                            zipEntry = zipStream.GetNextEntry();
                        }

                        GC.Collect();
                        worker?.ReportProgress((int)Math.Ceiling(progressFactor * cur), $"Loaded {cur} of {total}");
                        cur++;
                    }

                    return data;
                }
            }
            catch (BadCrcException bc)
            {
                // BadCrcException, including the one thrown above for a container with no entry,
                // is logged before it is returned through ex.
                RLog.Log("Exception while decrypting due to bad CRC");
                RLog.Log(bc.ToString());
                ex = bc;
                return null;
            }
            catch (Exception e)
            {
                ex = e;
                return null;
            }
        }
    }
}
