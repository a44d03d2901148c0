/*
 * Runs as a helper process that merges or splits PDFs for a host program connected over a named
 * pipe, and reports progress and a final 'y' or 'n' status byte back through that pipe. Main
 * parses name=value arguments and then takes one of two paths. Split mode runs SplitPdf, which
 * breaks the inputs into single pages and passes them to MergePdfFilesLimit to rebuild
 * size-limited parts. Merge mode reads field lengths from the arguments and the field bytes from
 * the pipe, then merges either PDFs sent over the pipe (MergePdfs) or encrypted page files from a
 * temp cache (MergePdfFiles). Merges fold one page or stream at a time into a running document
 * with Atalasoft or Syncfusion, retrying with the other library on failure.
 * RenderPageNumbersAndWatermark and WritePdf stamp, optionally encrypt and save the results, while
 * the static UseAltRenderer and PdfPartCount fields carry state between these calls.
 */
using Niche.Utility;
using Syncfusion.Licensing;
using Syncfusion.Pdf;
using Syncfusion.Pdf.Graphics;
using Syncfusion.Pdf.Parsing;
using Syncfusion.Pdf.Security;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Management;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;
using System.Threading;

namespace lorneNix
{
    /// <summary>
    /// Holds all logic as static members. The static fields below are process-wide state: Main sets
    /// them from its arguments and the merge routines read them.
    /// </summary>
    class Program
    {
        /// <summary>
        /// Bundles the output settings MergePdfFiles needs when it writes parts to disk itself.
        /// AddWatermark is only logged; the watermark is drawn whenever WatermarkText is non-empty,
        /// so Main passes an empty text when no watermark was requested.
        /// </summary>
        private class InstantWriteOptions
        {
            public bool AddPageNumbers = true;
            public bool AddWatermark = true;
            public string WatermarkText = "";
            public string OutputFilename = "";
            /// <summary>
            /// Only when this is true does WritePdf apply encryption, using EncryptionKeyBytes
            /// decoded as UTF-8 as both the owner and the user password.
            /// </summary>
            public bool UseEncryption = false;
            public byte[] EncryptionKeyBytes = null;
        }

       

        /// <summary>
        /// Image quality setting. Main only accepts -imgquality values from 6 to 100; for any other
        /// value the default of 95 stays.
        /// </summary>
        private static int PdfImageQuality = 95;
        /// <summary>
        /// When true, Syncfusion's PdfDocumentBase.Merge is tried first and Atalasoft's Combine is
        /// the fallback; when false the order is reversed. It is set by -usealtrenderer=1 or by a
        /// debug marker file containing altrender. MergePdfs does not read it and always uses
        /// Combine.
        /// </summary>
        private static bool UseAltRenderer = false;
        /// <summary>
        /// Number of the next part file that MergePdfFilesLimit writes. It starts at 1 and goes up
        /// after each full part, so the leftover part takes the current value. Because it is
        /// static, it is not reset between calls within one process.
        /// </summary>
        private static int PdfPartCount = 1;

        // 512kb
        const int PDF_MERGE_OVERHEAD = 512 * 1024; 

        /// <summary>
        /// Folds a list of in-memory PDFs into one. It alternates between two buffers, so each
        /// Combine writes into the empty buffer and the other can then be discarded. Trace for
        /// three streams: i=1 writes A+s1 into B and resets A; i=2 writes B+s2 into A and resets B;
        /// useA is then false, so A is returned. With one stream the loop is skipped and streams[0]
        /// comes back as is. An empty list throws on streams[0], which is caught and gives null.
        /// </summary>
        private static MemoryStream MergePdfs(List<MemoryStream> streams, NamedPipeClientStream pipe)
        {
            // Collections are forced before and between merges so that discarded large buffers are
            // released while big PDFs are held in memory.
            GC.Collect();

            try
            {
                // tempA starts as the first input itself, so that input stream is disposed right
                // after the first merge.
                MemoryStream tempA = streams[0];
                MemoryStream tempB = new MemoryStream();

                // useA records which buffer received the latest Combine result. The flag flips
                // before each merge, so true means tempB holds the result and false means tempA
                // does.
                bool useA = false;

                RLog.Log("MergePdfs started");
                RLog.Log("Preparing to merge " + streams.Count + " streams");
                for (int i = 1; i < streams.Count; i++)
                {
                    RLog.Log(string.Format("Merging {0} of {1}", i, streams.Count));
                    // Progress message for the host: the index of the stream now being added,
                    // ended by '|', e.g. '2|' while the third stream is merged.
                    string updateString = $"{i}|";

                    if (pipe != null)
                    {
                        byte[] data = Encoding.UTF8.GetBytes(updateString);
                        pipe.Write(data, 0, data.Length);
                    }

                    useA = !useA;

                    // Fix Memory Issues
                    List<MemoryStream> pdfStreams = new List<MemoryStream>();
                    // The running result goes first so that earlier pages stay ahead of the new
                    // stream in the combined output.
                    if (useA)
                        pdfStreams.Add(tempA);
                    else
                        pdfStreams.Add(tempB);

                    pdfStreams.Add(streams[i]);

                    if (useA)
                    {
                        // The first argument receives the combined document. That is why tempB,
                        // and not one of the inputs, is returned after an odd number of merges.
                        Atalasoft.PdfDoc.PdfDocument.Combine(tempB, pdfStreams.ToArray());

                        // Wipe A
                        try
                        {
                            // Once its content is in tempB, tempA is replaced by a fresh stream so
                            // the next pass can write into it.
                            tempA.Dispose();
                            tempA = new MemoryStream();
                        }
                        catch (Exception e)
                        {
                            /* Ignore if we can't dispose properly */
                        }
                    }
                    else
                    {
                        Atalasoft.PdfDoc.PdfDocument.Combine(tempA, pdfStreams.ToArray());

                        tempB.Dispose();
                        tempB = new MemoryStream();
                    }

                    // Each merged input is disposed at once to free its buffer, so callers must
                    // not use the entries of the list afterwards.
                    streams[i].Dispose();

                    GC.Collect();
                }

                GC.Collect();
                RLog.Log("Success");
                // Picks the buffer written by the final Combine. If no merge ran, useA is false
                // and tempA is still streams[0].
                return useA ? tempB : tempA;
            }
            catch (Exception e)
            {
                RLog.Log("Exception merging PDFs");
                RLog.Log(e.ToString());
                Console.WriteLine(e.ToString());
                // Failures are logged and reported as null instead of being thrown, so the caller
                // has to check the result.
                return null;
            }
        }

        /// <summary>
        /// Adds up the NumberOfCores value of every Win32_Processor instance that WMI returns, so a
        /// machine with two 8-core processors gives 16. A missing or non-numeric value makes
        /// int.Parse throw.
        /// </summary>
        static int GetCoreCount()
        {
            int coreCount = 0;
            foreach (var item in new ManagementObjectSearcher("Select * from Win32_Processor").Get())
            {
                coreCount += int.Parse(item["NumberOfCores"].ToString());
            }
            return coreCount;
        }

        /// <summary>
        /// Rebuilds size-limited PDF parts from the encrypted single-page files, in list order.
        /// Each page is decrypted with cache.Key and merged onto the running document. When adding
        /// a page would exceed the limit, the running document is written as the next part file and
        /// that page starts a new one. Progress goes over the pipe as '%total=N|', then
        /// '%current=i|' for each page and ':path|' for each written file. A single 'y' follows on
        /// success, or 'n' after any exception, which is caught here and not rethrown.
        /// </summary>
        static void MergePdfFilesLimit(NamedPipeClientStream pipe, List<string> files, RenderCache cache, string outputDirectory, string outputFilename, int sizeLimitMb, string pdfPassword)
        {
            GC.Collect();

            try
            {
                RLog.Log("MergePdfFilesLimit called");
                
                if(pipe != null && pipe.IsConnected)
                {
                    // The total is sent once, before any page is read, and WaitForPipeDrain blocks
                    // until the host has read it.
                    byte[] data = Encoding.UTF8.GetBytes($"%total={files.Count}|");
                    pipe?.Write(data, 0, data.Length);

                    pipe?.WaitForPipeDrain();
                }
                
                // Now let's merge everything.
                MemoryStream tempC = new MemoryStream();
                bool endedOnWrite = false;

                for (int i = 0; i < files.Count; i++)
                {
                    // Before each page, the host learns the 0-based index being processed.
                    if (pipe != null && pipe.IsConnected)
                    {
                        byte[] data = Encoding.UTF8.GetBytes($"%current={i}|");
                        pipe?.Write(data, 0, data.Length);

                        pipe.WaitForPipeDrain();
                    }

                    endedOnWrite = false;
                    List<MemoryStream> pdfStreams = new List<MemoryStream>();

                    // Read bytes
                    FileStream fsC = new FileStream(files[i], FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Write | FileShare.Delete);
                    // The whole file is copied into memory so the file handle can be closed before
                    // decryption. The share flags let other processes keep reading, writing or
                    // deleting the cache file in the meantime.
                    MemoryStream nC = new MemoryStream();
                    fsC.CopyTo(nC);
                    fsC.Close();

                    byte[] dC;
                    try
                    {
                        // GetBuffer avoids a copy but returns the whole internal array, which can
                        // be longer than the data, so the real length is passed to Decrypt
                        // separately. ToArray is the fallback if the buffer cannot be exposed.
                        dC = nC.GetBuffer();
                    }
                    catch { dC = nC.ToArray(); }

                    // Cache files are decrypted with the caller's RenderCache key, so this method
                    // only accepts files in that cache's encrypted form.
                    MemoryStream nC2 = new MemoryStream(Decrypt(dC, cache.Key, (int)nC.Length));
                    dC = new byte[0];
                    nC = nC2;

                    // The first page simply becomes the running document; merging only starts with
                    // the second page.
                    if (tempC.Length == 0)
                        tempC = nC;
                    else
                    {
                        pdfStreams.Add(tempC);
                        pdfStreams.Add(nC);

                        // The limit is multiplied by 1024 and compared with byte counts plus the
                        // fixed PDF_MERGE_OVERHEAD allowance. Example: with sizeLimitMb=10000 the
                        // threshold is 10,240,000 bytes. A running document of 9,500,000 bytes
                        // plus a 300,000-byte page plus 524,288 gives 10,324,288, so the running
                        // document is written out and the page starts the next part.
                        if (tempC.Length + nC.Length + PDF_MERGE_OVERHEAD > sizeLimitMb * 1024)
                        {
                            // Builds '<dir>\<name>.partN.pdf' from the original file name after
                            // removing any '.part1'. For report.pdf with PdfPartCount 2 this gives
                            // report.part2.pdf in the output directory.
                            string mergeFilename = outputDirectory + "\\" + Path.GetFileNameWithoutExtension(outputFilename.Replace(".part1", "")) + $".part{PdfPartCount}.pdf";
                            RLog.Log($"Writing part {PdfPartCount}");
                            RLog.Debug("\tFilename=" + mergeFilename);

                            if (string.IsNullOrEmpty(pdfPassword))
                            {
                                // CreateNew throws if the part file already exists. That exception
                                // is not caught here, so it ends the whole run with 'n' on the
                                // pipe.
                                FileStream fsC2 = new FileStream(mergeFilename, FileMode.CreateNew);
                                byte[] fsC3 = tempC.ToArray();
                                fsC2.Write(fsC3, 0, fsC3.Length);
                                fsC2.Close();
                            }
                            else
                            {
                                // With a password, the part is saved through Syncfusion with
                                // AES-256 (revision 6), using the same string as owner and user
                                // password. In split mode this is the same password that opened
                                // the inputs.
                                PdfLoadedDocument ldoc = new PdfLoadedDocument(tempC);
                                PdfSecurity security = ldoc.Security;
                                security.Algorithm = PdfEncryptionAlgorithm.AES;
                                security.KeySize = PdfEncryptionKeySize.Key256BitRevision6;
                                security.OwnerPassword = pdfPassword;
                                security.UserPassword = pdfPassword;
                                ldoc.Save(mergeFilename);
                                ldoc.Close();
                            }

                            if (pipe != null && pipe.IsConnected)
                            {
                                // Sends the host the full path of the part just written; the
                                // leading ':' marks a file name message.
                                byte[] data = Encoding.UTF8.GetBytes(":" + mergeFilename + "|");
                                pipe?.Write(data, 0, data.Length);

                                pipe.WaitForPipeDrain();
                            }

                            // Wipe C
                            tempC.Dispose();
                            // The page that would have overflowed becomes the first page of the
                            // next part, so no page is lost or repeated.
                            tempC = nC;
                            PdfPartCount++;
                            endedOnWrite = true;
                        }
                        else
                        {
                            // The merge writes into a fresh stream, and tempC and nC are only
                            // disposed after it succeeds.
                            MemoryStream tempD = new MemoryStream();
                            if (UseAltRenderer)
                            {
                                try
                                {
                                    PdfDocument doc = new PdfDocument();
                                    PdfDocumentBase.Merge(doc, pdfStreams.ToArray());
                                    // Syncfusion merges both streams into a new document, which is
                                    // then saved into tempD.
                                    doc.Save(tempD);
                                }
                                catch {
                                    // Try using Atalasoft instead, for extra good measure :)
                                    foreach(MemoryStream m2 in pdfStreams)
                                    {
                                        // The failed attempt may have left the inputs partly read,
                                        // so each is rewound before Atalasoft retries.
                                        m2.Seek(0, SeekOrigin.Begin);
                                    }

                                    Atalasoft.PdfDoc.PdfDocument.Combine(tempD, pdfStreams.ToArray());
                                }                            
                            }
                            else
                            {
                                try
                                {
                                    // Atalasoft is the default merger; Syncfusion is only tried if
                                    // Combine throws.
                                    Atalasoft.PdfDoc.PdfDocument.Combine(tempD, pdfStreams.ToArray());
                                }
                                catch
                                {
                                    // Try using Syncfusion instead, for extra good measure :)
                                    foreach (MemoryStream m2 in pdfStreams)
                                    {
                                        m2.Seek(0, SeekOrigin.Begin);
                                    }

                                    PdfDocument doc = new PdfDocument();
                                    PdfDocumentBase.Merge(doc, pdfStreams.ToArray());
                                    doc.Save(tempD);
                                }
                            }

                            
                            try
                            {
                                // Both inputs are disposed once their content lives in tempD,
                                // which becomes the new running document.
                                tempC.Dispose();
                                nC.Dispose();
                                tempC = tempD;
                            }
                            catch (Exception e) { /* Uh oh... */ }

                            GC.Collect();
                        }
                    }
                }

                // Do the leftovers
                if (tempC.Length > 0)
                {
                    // The pages left after the loop form the last part, numbered with the current
                    // PdfPartCount. tempC is empty only when files was empty; then nothing is
                    // written but 'y' is still sent.
                    RLog.Log("Leftover parts not written out, sorting now");

                    string mergeFilename = outputDirectory + "\\" + Path.GetFileNameWithoutExtension(outputFilename.Replace(".part1", "")) + $".part{PdfPartCount}.pdf";
                    if (string.IsNullOrEmpty(pdfPassword))
                    {
                        try
                        {
                            // Unlike the write inside the loop, an existing file is accepted here:
                            // if CreateNew fails, Create overwrites the file.
                            FileStream fsC2 = new FileStream(mergeFilename, FileMode.CreateNew);
                            fsC2.Write(tempC.ToArray(), 0, (int)tempC.Length);
                            fsC2.Close();
                        }
                        catch
                        {
                            FileStream fsC2 = new FileStream(mergeFilename, FileMode.Create);
                            byte[] fsC3 = tempC.ToArray();
                            fsC2.Write(fsC3, 0, fsC3.Length);
                            fsC2.Close();
                        }
                    }
                    else
                    {
                        PdfLoadedDocument ldoc = new PdfLoadedDocument(tempC);
                        PdfSecurity security = ldoc.Security;
                        security.Algorithm = PdfEncryptionAlgorithm.AES;
                        security.KeySize = PdfEncryptionKeySize.Key256BitRevision6;
                        security.OwnerPassword = pdfPassword;
                        security.UserPassword = pdfPassword;
                        ldoc.Save(mergeFilename);
                        ldoc.Close();
                    }

                    if (pipe != null && pipe.IsConnected)
                    {
                        byte[] data = Encoding.UTF8.GetBytes(":" + mergeFilename + "|");
                        pipe?.Write(data, 0, data.Length);

                        pipe.WaitForPipeDrain();
                    }
                }

                // A single 'y' byte marks success to the host.
                if (pipe != null)
                    pipe.WriteByte((byte)'y');
            }
            catch (Exception e)
            {
                RLog.Log("Exception encountered during mergefilestolimit");
                RLog.Log(e.ToString());
                // 'n' reports the failure. The exception does not propagate, so SplitPdf never
                // sees it.
                if(pipe != null)
                    pipe.WriteByte((byte)'n');
            }
        }

        /// <summary>
        /// Merges the encrypted cache files one by one into a running document. With maxPagesPerPdf
        /// &gt; 0 it first re-splits every source into single pages in a MergeTemp RenderCache and
        /// closes a part each time the limit is reached. With instantWrite, each part is stamped
        /// and written to disk here and the returned list stays empty; otherwise the parts come
        /// back in memory for Main to finish. Exceptions are logged and rethrown.
        /// </summary>
        static List<MemoryStream> MergePdfFiles(List<string> files, NamedPipeClientStream pipe, string encryptionKey, out int totalPageCount, int maxPagesPerPdf = 0, 
            bool instantWrite = true, InstantWriteOptions options = null)
        {
            GC.Collect();
            // Zero means 'not yet known'. It is replaced by the single-page count when pages are
            // re-split, or else by the page count of the final running document.
            totalPageCount = 0;

            try
            {
                RLog.Log("MergePdfFiles");
                RLog.Debug("InstantWriteOptions:");
                // options must not be null, because its fields are read here before any work is
                // done.
                RLog.Debug($"\tAddPageNumbers={options.AddPageNumbers}");
                RLog.Debug($"\tAddWatermark={options.AddWatermark}");
                RLog.Debug("\tOutputFilename=" + options.OutputFilename);
                RLog.Debug("\tWatermarkText=" + options.WatermarkText);
                RLog.Debug($"\tPassword?={options.EncryptionKeyBytes != null && options.EncryptionKeyBytes.Length > 0}");

                // The MergeTemp cache lives for the whole merge and is disposed when the method
                // returns or rethrows.
                using (RenderCache cache = new RenderCache("MergeTemp"))
                {
                    List<MemoryStream> writtenMergeFiles = new List<MemoryStream>();
                    MemoryStream tempC = new MemoryStream();

                    if (maxPagesPerPdf > 0)
                    {
                        // We have a better chance of hitting maxPagesPerPdf count if we split up all
                        // the source docs into single page, allowing it to be re-merged properly
                        RLog.Log($"MaxPagesPerPdf is set ({maxPagesPerPdf}), ensuring all parts are split into single page chunks");
                        RLog.Log($"Before: {files.Count}");

                        // Each source file is read, decrypted with the caller's key, and split
                        // page by page into the cache.
                        foreach (string file in files)
                        {
                            RLog.Debug("Processing " + file);

                            FileStream fs = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Write | FileShare.Delete);
                            MemoryStream tempStream = new MemoryStream();
                            fs.CopyTo(tempStream);
                            fs.Close();

                            MemoryStream tempStream2;
                            try
                            {
                                // GetBuffer may be longer than the data, so the stream length
                                // limits decryption. ToArray is used if the buffer cannot be
                                // exposed.
                                tempStream2 = new MemoryStream(Decrypt(tempStream.GetBuffer(), encryptionKey, (int)tempStream.Length));
                            }
                            catch
                            {
                                byte[] data = tempStream.ToArray();
                                tempStream2 = new MemoryStream(Decrypt(data, encryptionKey, data.Length));
                            }

                            tempStream.Dispose();

                            PdfLoadedDocument loadedDoc = new PdfLoadedDocument(tempStream2);

                            RLog.Debug($"Splitting into {loadedDoc.Pages.Count}");
                            for (int i = 0; i < loadedDoc.Pages.Count; i++)
                            {
                                using (MemoryStream pdfPage = new MemoryStream())
                                {
                                    PdfDocument singlePageDoc = new PdfDocument();
                                    // Each page becomes its own one-page document, so the merge
                                    // loop below handles exactly one page per file.
                                    singlePageDoc.ImportPage(loadedDoc, i);
                                    singlePageDoc.Save(pdfPage);
                                    cache.AddToCache(pdfPage.ToArray());
                                }
                            }
                        }

                        // Using the renders from cache (already split into 1 page chunks), let's get up to maxPagesPerPdf
                        string tempDirectory = Path.Combine(Path.GetTempPath(), "Niche", "talveVo", "MergeTemp");
                        // The files are read back from a fixed folder under the user's temp path,
                        // where the code expects the MergeTemp cache to keep them.
                        // Directory.GetFiles returns full paths, so the later Path.Combine with
                        // tempDirectory leaves them unchanged.
                        String[] renderFiles = Directory.GetFiles(tempDirectory);

                        if (renderFiles.Length > 1)
                        {
                            // Files are sorted by the number in each cache file name, not
                            // alphabetically, so x_10.bin comes after x_2.bin and page order is
                            // kept.
                            renderFiles = renderFiles.OrderBy(f => ExtractCachePartNumber(f)).ToArray();
                        }

                        RLog.Log($"After: {renderFiles.Count()}");

                        List<string> processedFiles = new List<string>();
                        for (int i = 0; i < renderFiles.Length; i++)
                        {
                            processedFiles.Add(Path.Combine(tempDirectory, renderFiles[i]));
                        }

                        files = processedFiles;
                        // From here on the files belong to the cache, so they are decrypted with
                        // the cache key instead of the caller's key.
                        encryptionKey = cache.Key;

                        // Each cache file holds one page, so the file count is the total N used in
                        // 'Page n of N'.
                        totalPageCount = processedFiles.Count;
                    }

                    RLog.Log("Now merging pages (total of " + files.Count + ")");
                    // pageCount counts merges into the running document, not pages. The first page
                    // of a part is assigned without a merge, so a part holds pageCount + 1 pages.
                    int pageCount = 0;
                    // Last page number stamped so far, carried from one part to the next.
                    int instantWriteOffset = 0;
                    // 0-based index of the next part; WritePdf turns it into the file suffix
                    // .part{index+1}.
                    int instantWritePart = 0;
                    int dynamicPartCount = 0;
                    for (int i = 0; i < files.Count; i++)
                    {
                        // Checked before the next page is added. With maxPagesPerPdf=3, page 0 is
                        // assigned and pages 1 and 2 are merged, so pageCount reaches 2. At i=3
                        // the test 2 == 2 closes a three-page part, and page 3 starts the next
                        // one.
                        if (maxPagesPerPdf > 0 && pageCount == maxPagesPerPdf - 1)
                        {
                            pageCount = 0;

                            if (instantWrite)
                            {
                                RLog.Log($"Hit page limit ({maxPagesPerPdf}), writing out part {instantWritePart}");

                                // Numbering continues from the previous part against files.Count,
                                // the number of single pages. For 7 pages in parts of 3, the first
                                // part is labelled 1 to 3 of 7 and instantWriteOffset becomes 3.
                                tempC = RenderPageNumbersAndWatermark(tempC, options.AddPageNumbers, instantWriteOffset, files.Count, options.WatermarkText, out instantWriteOffset);
                                // totalParts is the quotient rounded up, e.g. 7 pages / 3 per part
                                // gives ceil(2.33) = 3, so WritePdf uses .partN names instead of
                                // the plain output name.
                                WritePdf(tempC, options.OutputFilename, instantWritePart, (int)Math.Ceiling((float)files.Count / (float)maxPagesPerPdf), options.UseEncryption, options.EncryptionKeyBytes);
                                instantWritePart++;
                                // The part is already saved by WritePdf, so its stream is released
                                // before a new one is started.
                                tempC.Dispose();
                            }
                            else
                            {
                                // Without instant writing, the finished part stays in memory; Main
                                // stamps and writes it later.
                                writtenMergeFiles.Add(tempC);
                            }

                            // Wipe C
                            tempC = new MemoryStream();

                        }

                        // Progress message '{i}|' for each file, sent before the file is read.
                        string updateString = $"{i}|";

                        if (pipe != null)
                        {
                            byte[] data = Encoding.UTF8.GetBytes(updateString);
                            pipe.Write(data, 0, data.Length);
                        }

                        // Now let's merge everything.
                        List<MemoryStream> pdfStreams = new List<MemoryStream>();

                        // Read bytes
                        FileStream fsC = new FileStream(files[i], FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Write | FileShare.Delete);
                        RLog.Debug("Opened file (" + files[i] + "), success");

                        MemoryStream nC = new MemoryStream();
                        fsC.CopyTo(nC);
                        fsC.Close();
                        RLog.Debug("Copied whole file to memory, success");

                        byte[] dC;
                        try
                        {
                            RLog.Debug("Attempting to use internal MS buffer");
                            dC = nC.GetBuffer();
                        }
                        catch
                        {
                            RLog.Debug("Failed, making copy of buffer");
                            dC = nC.ToArray(); 
                        }

                        // encryptionKey is the cache key when pages were re-split, or otherwise
                        // the key Main read from the pipe.
                        MemoryStream nC2 = new MemoryStream(Decrypt(dC, encryptionKey, (int)nC.Length));
                        dC = new byte[0];
                        nC = nC2;

                        // An empty running document (the first file, or right after a part was
                        // closed) simply takes the page.
                        if (tempC.Length == 0)
                            tempC = nC;
                        else
                        {
                            pdfStreams.Add(tempC);
                            pdfStreams.Add(nC);

                            MemoryStream tempD = new MemoryStream();

                            try
                            {
                                // UseAltRenderer makes Syncfusion the first merger; otherwise
                                // Atalasoft goes first.
                                if (UseAltRenderer)
                                {
                                    PdfDocument doc = new PdfDocument();
                                    PdfDocumentBase.Merge(doc, pdfStreams.ToArray());
                                    doc.Save(tempD);
                                }
                                else
                                {
                                    Atalasoft.PdfDoc.PdfDocument.Combine(tempD, pdfStreams.ToArray());
                                }
                            }
                            catch(Exception ex)
                            {
                                if(RLog.IsDebug)
                                {
                                    string rendererAttempt = UseAltRenderer ? "SF" : "AS";
                                    RLog.Debug("Exception using default renderer, trying the other one (" + rendererAttempt + ")");
                                    RLog.Debug(ex.ToString());
                                }

                                // Try using the other renderer instead, for extra good measure :)
                                try
                                {
                                    // Every input is rewound because the failed merge may have
                                    // read part of it. If the retry with the other library also
                                    // throws, the exception reaches the outer catch and is
                                    // rethrown to Main.
                                    for(int x = 0; x < pdfStreams.Count; x++)
                                    {
                                        pdfStreams[x].Seek(0, SeekOrigin.Begin);
                                    }
                                }
                                catch { }


                                if (UseAltRenderer)
                                {
                                    Atalasoft.PdfDoc.PdfDocument.Combine(tempD, pdfStreams.ToArray());
                                }
                                else
                                {
                                    PdfDocument doc = new PdfDocument();
                                    PdfDocumentBase.Merge(doc, pdfStreams.ToArray());
                                    doc.Save(tempD);
                                }
                            }

                            
                            // Counted only after a real merge, which is why the part check
                            // compares against maxPagesPerPdf - 1.
                            pageCount++;
                            dynamicPartCount++;

                            try
                            {
                                tempC.Dispose();
                                nC.Dispose();
                                tempC = tempD;
                            }
                            catch (Exception e) { /* Uh oh... */ }

                            GC.Collect();
                        }
                    }

                    GC.Collect();

                    // No re-split happened, so the total is read from the finished document before
                    // the last part is numbered.
                    if(totalPageCount == 0)
                    {
                        PdfLoadedDocument loadedDoc = new PdfLoadedDocument(tempC);
                        totalPageCount = loadedDoc.Pages.Count;
                        loadedDoc.Close();
                    }

                    if (tempC.Length > 0)
                    {
                        if (instantWrite)
                        {
                            RLog.Log($"Leftover pages, writing out as last part");
                            int newPageCount = 0;
                            // The last part continues numbering from instantWriteOffset against
                            // totalPageCount; the last page number it returns is not needed.
                            tempC = RenderPageNumbersAndWatermark(tempC, options.AddPageNumbers, instantWriteOffset, totalPageCount, options.WatermarkText, out newPageCount);
                            // Without a page limit there is only one part, so totalParts is 1 and
                            // WritePdf saves under the output file name itself.
                            WritePdf(tempC, options.OutputFilename, instantWritePart, maxPagesPerPdf > 0 ? (int)Math.Ceiling((float)files.Count / (float)maxPagesPerPdf) : 1, options.UseEncryption, options.EncryptionKeyBytes);
                            instantWritePart++;
                            tempC.Dispose();
                            
                        }
                        else
                        {
                            writtenMergeFiles.Add(tempC);
                        }
                    }

                    RLog.Log($"Finished. Clearing {cache.GetTotalCacheSize()}");
                    Console.WriteLine($"Clearing : {cache.GetTotalCacheSize()}");

                    // With instantWrite this list is empty because every part was written, so Main
                    // gets null from FirstOrDefault.
                    return writtenMergeFiles;
                }
            }
            catch(Exception e)
            {
                RLog.Log("Exception during instantwrite MergePdfFiles");
                RLog.Log(e.ToString());
                Console.WriteLine(e.ToString());
                // 'throw;' keeps the original stack trace, and Main's handler then reports 'n' to
                // the host.
                throw;
            }
        }

        /// <summary>
        /// Encrypts with RijndaelManaged at its defaults (128-bit block, CBC, PKCS7 padding). The
        /// SHA-256 hash of the UTF-16 password is the 256-bit key, and the hash's first 16 bytes
        /// are the IV. Decrypt reverses it only with the same password, and the output is 1 to 16
        /// padding bytes longer than the input.
        /// </summary>
        public static byte[] EncryptData(byte[] inBytes, string password)
        {
            //Hash the password with SHA256
            byte[] passBytes = System.Security.Cryptography.SHA256.Create().ComputeHash(new UnicodeEncoding().GetBytes(password));

            // SHA-256 always yields 32 bytes, so the resize below never changes the key. The IV is
            // simply the first half of the same hash.
            byte[] saltBytes = passBytes.Take(16).ToArray();
            if (passBytes.Length < 32 || passBytes.Length > 32)
                Array.Resize<byte>(ref passBytes, 32);

            System.Security.Cryptography.RijndaelManaged AES = new System.Security.Cryptography.RijndaelManaged();
            GC.Collect();

            //Encrypt it and return the result
            MemoryStream ms = new MemoryStream();
            // The CryptoStream must be disposed before ms.ToArray so the final padded block is
            // flushed into ms.
            using (CryptoStream cs = new CryptoStream(ms, AES.CreateEncryptor(passBytes, saltBytes), CryptoStreamMode.Write))
            {
                cs.Write(inBytes, 0, inBytes.Length);
            }

            return ms.ToArray();
        }

        /// <summary>
        /// Stream overload: copies the data out, disposes the input stream, and returns the
        /// ciphertext in a new stream, so callers must not use inBytes afterwards.
        /// </summary>
        public static MemoryStream EncryptData(MemoryStream inBytes, string password)
        {
            byte[] data = inBytes.ToArray();
            inBytes.Dispose();
            return new MemoryStream(EncryptData(data, password));
        }

        /// <summary>
        /// Reverses EncryptData with the same key and IV derivation. length limits how many bytes
        /// of inBytes are decrypted, which matters when inBytes is a MemoryStream buffer longer
        /// than its data; 0 means the whole array. A wrong key or truncated data makes the padding
        /// check fail with a CryptographicException when the CryptoStream is disposed.
        /// </summary>
        static byte[] Decrypt(byte[] inBytes, string encryptPassword, int length = 0)
        {
            if (length == 0)
                length = inBytes.Length;

            //Hash the password with SHA256
            byte[] passBytes = System.Security.Cryptography.SHA256.Create().ComputeHash(new UnicodeEncoding().GetBytes(encryptPassword));

            byte[] saltBytes = passBytes.Take(16).ToArray();
            if (passBytes.Length < 32 || passBytes.Length > 32)
                Array.Resize<byte>(ref passBytes, 32);

            //Prepare whatever object is needed for encryption. Here we use RijndaelManaged object. We need a memory stream, specifically CryptoStream with that.
            System.Security.Cryptography.RijndaelManaged AES = new System.Security.Cryptography.RijndaelManaged();
            //Decrypt it and return the result;
            using (MemoryStream ms = new MemoryStream())
            {
                using (CryptoStream cs = new CryptoStream(ms, AES.CreateDecryptor(passBytes, saltBytes), CryptoStreamMode.Write))
                {
                    // Only the first length bytes are decrypted; for a 1,000-byte file in a
                    // 1,024-byte buffer, the 24 spare bytes are ignored.
                    cs.Write(inBytes, 0, length);
                }

                inBytes = null;

                return ms.ToArray();
            }
        }


        /// <summary>
        /// Split mode entry point. It splits every input PDF into single-page documents held in a
        /// SplitCache RenderCache, then passes the cached pages in order to MergePdfFilesLimit to
        /// rebuild parts under the size limit. The same password opens protected inputs and, when
        /// set, encrypts every output part. A failure while splitting or preparing the merge is
        /// logged and replaced by a generic exception.
        /// </summary>
        static void SplitPdf(List<string> inputFiles, int limit, string password, string outputDir, string pipename)
        {
            RLog.Log("Beginning SplitPdf");

            NamedPipeClientStream pipe = null;
            if (!string.IsNullOrEmpty(pipename))
            {
                RLog.Log("Pipe name provided, connecting to " + pipename);
                // The pipe is optional here; without a name, no progress messages or status bytes
                // are sent.
                pipe = new NamedPipeClientStream(".",//"." is the local computer
                                    pipename, 
                                    PipeDirection.InOut, 
                                    PipeOptions.None,
                                    TokenImpersonationLevel.Impersonation);


                //make an effort to wait for the 
                //client to connect.
                //This blocks the current Thread 
                //until it connects OR the timeout is reached.
                //The default is Timeout.Infinite ie -1 which means 
                //it will wait forever.
                pipe.Connect();
                // Set after Connect, since a pipe's read mode can only be changed once it is
                // connected.
                pipe.ReadMode = PipeTransmissionMode.Message;
                RLog.Log("Connected");
            }

            // First we split it.
            string outputDirectory = Path.Combine(Path.GetDirectoryName(inputFiles[0]), Path.GetFileNameWithoutExtension(inputFiles[0]));

            // The default output folder sits next to the first input and is named after it, e.g.
            // C:\docs\big.pdf gives C:\docs\big. An explicit outputDir is used as given and is not
            // created. If the default folder cannot be created, the later part writes fail inside
            // MergePdfFilesLimit, which sends 'n'.
            if (!string.IsNullOrEmpty(outputDir))
                outputDirectory = outputDir;
            else
            {
                try
                {
                    if (!Directory.Exists(outputDirectory))
                        Directory.CreateDirectory(outputDirectory);
                }
                catch { /* Ignore this if we can't create it. */ }
            }

            RLog.Log("Using " + outputDirectory + " as output directory");

            // Pages from all inputs go into one cache in input order, so output parts can span
            // input boundaries.
            using (RenderCache cache = new RenderCache("SplitCache"))
            {
                RLog.Log($"InputFile count: {inputFiles.Count}");
                if (RLog.IsDebug)
                {
                    foreach (string x in inputFiles)
                    {
                        RLog.Debug("\tfile: " + x);
                    }
                }

                // Load the file. Convert it.
                RLog.Log("Splitting input file into individual pages.");
                foreach (string inputFile in inputFiles)
                {
                    try
                    {
                        FileStream inputFileStream = new FileStream(inputFile, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Write | FileShare.Delete);
                        PdfLoadedDocument loadedDocument;
                        if (string.IsNullOrEmpty(password))
                        {
                            loadedDocument = new PdfLoadedDocument(inputFileStream);
                        }
                        else
                        {
                            // The password is only passed for protected inputs; an empty password
                            // loads the file without one.
                            loadedDocument = new PdfLoadedDocument(inputFileStream, password);
                        }


                        for (int i = 0; i < loadedDocument.Pages.Count; i++)
                        {
                            using (MemoryStream pdfPage = new MemoryStream())
                            {
                                PdfDocument singlePageDoc = new PdfDocument();
                                singlePageDoc.ImportPage(loadedDocument, i);
                                singlePageDoc.Save(pdfPage);
                                cache.AddToCache(pdfPage.ToArray());
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        RLog.Log("Exception encountered splitting input (" + inputFile + ") into individual pages");
                        RLog.Log(e.ToString());
                        // The original exception is only logged; callers see a generic message.
                        throw new Exception("Exception encountered splitting input file");
                    }
                }

                // Now we need to merge them one at a time until we hit the limit.
                RLog.Log("Finished initial split, beginning remerge prep");
                try
                {
                    // The code expects the SplitCache files in this folder under the temp path,
                    // with a number in each name that restores page order after sorting.
                    string cacheDirectory = Path.Combine(Path.GetTempPath(), "Niche", "talveVo", "SplitCache");
                    String[]files = Directory.GetFiles(cacheDirectory);
                    RLog.Log($"Files to remerge: {files.Length}, ordering...");
                    if(RLog.IsDebug)
                    {
                        foreach (string x in files)
                            RLog.Debug("\t=" + x);
                    }

                    if(files.Length > 1)
                    {
                        files = files.OrderBy(f => ExtractCachePartNumber(f)).ToArray();
                    }
                    RLog.Log("Files have been re-ordered");
                    if(RLog.IsDebug)
                    {
                        foreach (string x in files)
                            RLog.Debug("\t=" + x);
                    }

                    List<string> processedFiles = new List<string>();
                    for (int j = 0; j < files.Length;j++)
                    {
                        processedFiles.Add(Path.Combine(cacheDirectory, files[j]));
                    }

                    RLog.Log("Going to merge " + processedFiles.Count + " up to limit of " + limit);
                    // The first input's file name is the base for every part name, and pdfPassword
                    // also serves as the output password. MergePdfFilesLimit handles its own
                    // failures by sending 'n', so the catch below mostly covers listing and
                    // sorting the cache files.
                    MergePdfFilesLimit(pipe, processedFiles, cache, outputDirectory, Path.GetFileName(inputFiles[0]), limit, password);
                }
                catch(Exception e)
                {
                    RLog.Log("Exception encountered merging parts back up to limit");
                    RLog.Log(e.ToString());
                    throw new Exception("Exception encountered merging parts back together");
                }

                RLog.Log("Finished SplitPdf");
            }
        }

        /// <summary>
        /// Loads a PDF and stamps each page with 'Page n of total', a rotated translucent
        /// watermark, or both, then returns the result in a new stream. Numbering starts at
        /// pageNumberOffset + 1. lastPageNumber returns the offset plus this document's page count,
        /// so calls can be chained across parts: offset 3 on a 3-page part with total 7 gives pages
        /// 4, 5 and 6 of 7 and lastPageNumber 6.
        /// </summary>
        static MemoryStream RenderPageNumbersAndWatermark(MemoryStream inputPdfStream, bool addPageNumbers, int pageNumberOffset, int totalPageCount, string watermarkText, out int lastPageNumber)
        {
            // Now we have to add page numbers to the data
            
            if(inputPdfStream.Length <= 0)
            {
                // An empty stream has no pages, so it is returned as is and the numbering does not
                // advance.
                lastPageNumber = pageNumberOffset;
                return inputPdfStream;
            }

            PdfLoadedDocument loadedDoc = new PdfLoadedDocument(inputPdfStream);
            // A total of 0 means 'count this document only', used for a single merged output whose
            // page count is not known beforehand.
            if (totalPageCount == 0)
                totalPageCount = loadedDoc.Pages.Count;

            PdfStringFormat format = new PdfStringFormat(PdfTextAlignment.Center);
            PdfFont font = new PdfStandardFont(PdfFontFamily.Helvetica, 12);
            PdfFont hugeFont = null;

            if (!string.IsNullOrEmpty(watermarkText))
                hugeFont = new PdfStandardFont(PdfFontFamily.Helvetica, 56);

            // lastPageNumber also serves as the running counter inside the loop.
            lastPageNumber = pageNumberOffset;
            for (int i = 0; i < loadedDoc.Pages.Count; i++)
            {
                PdfGraphics pageGraphics = loadedDoc.Pages[i].Graphics;

                if (addPageNumbers)
                {
                    PdfTextElement textElement = new PdfTextElement($"Page {lastPageNumber + 1} of {totalPageCount}", font);
                    textElement.StringFormat = format;
                    // Centred text placed 20 points above the bottom edge and 20 points left of
                    // the page middle.
                    textElement.Draw(pageGraphics, new System.Drawing.PointF(loadedDoc.Pages[i].Size.Width / 2 - 20, loadedDoc.Pages[i].Size.Height - 20));
                }

                // The watermark is drawn after the page number because the transforms below change
                // the coordinate system for all later drawing on that page.
                if (!string.IsNullOrEmpty(watermarkText))
                {
                    // Alpha 0.25 draws the watermark at a quarter of full opacity over the page
                    // content.
                    pageGraphics.SetTransparency(0.25f);

                    // Moving the origin to the page centre and rotating by -40 degrees lets the
                    // text be drawn at (0, 0) with centre alignment, so it sits diagonally across
                    // the middle of any page size.
                    pageGraphics.TranslateTransform(loadedDoc.Pages[i].Size.Width / 2, loadedDoc.Pages[i].Size.Height / 2);
                    pageGraphics.RotateTransform(-40);
                    pageGraphics.DrawString(watermarkText, hugeFont, PdfBrushes.Black, new System.Drawing.PointF(0, 0), format);
                }

                lastPageNumber++;
            }

            // The stamped document is saved to a new stream, and callers replace their reference
            // with it.
            MemoryStream finalStream = new MemoryStream();
            loadedDoc.Save(finalStream);

            return finalStream;
        }

        /// <summary>
        /// Loads the merged PDF, sets best compression, and can apply AES-256 (revision 6) with the
        /// UTF-8 decoded bytes as both owner and user password. A single part is saved under
        /// outputFile itself. Otherwise the name becomes
        /// '&lt;dir&gt;\&lt;name&gt;.part{part+1}.pdf', so part is 0-based: C:\out\doc.pdf with
        /// part 0 of 3 becomes C:\out\doc.part1.pdf. Any '.part1' in outputFile is removed first.
        /// </summary>
        static void WritePdf(Stream data, string outputFile, int part, int totalParts, bool useEncryption, byte[] encryptionBytes)
        {
            RLog.Log("WritePdf called");
            RLog.Debug("\tOutputFile=" + outputFile);
            RLog.Debug($"\tPart={part}");
            RLog.Debug($"\tUseEncryption={useEncryption}");
            RLog.Debug($"\tUsing Password? {encryptionBytes != null && encryptionBytes.Length > 0}");

            PdfLoadedDocument loadedDocument = new PdfLoadedDocument(data);

            loadedDocument.Compression = PdfCompressionLevel.Best;

            if(useEncryption)
            {
                RLog.Log("Adding encryption...");

                PdfSecurity security = loadedDocument.Security;
                security.Algorithm = PdfEncryptionAlgorithm.AES;
                security.KeySize = PdfEncryptionKeySize.Key256BitRevision6;

                security.OwnerPassword = Encoding.UTF8.GetString(encryptionBytes);
                security.UserPassword = Encoding.UTF8.GetString(encryptionBytes);
            }

            if (totalParts == 1)
            {
                RLog.Log("[WritePdf] Single part, writing out.");
                loadedDocument.Save(outputFile);
                return;
            }

            RLog.Log($"[WritePdf] Multipart - writing out part {part} of {totalParts}");

            // Naming files as {filename}.partX.pdf
            outputFile = outputFile.Replace(".part1", "");
            loadedDocument.Save(Path.Combine(Path.GetDirectoryName(outputFile),Path.GetFileNameWithoutExtension(outputFile.Replace(".part1", ""))
                + $".part{part+1}" +".pdf"));
        }

        /// <summary>
        /// Returns the number after the first '_' in a cache file name, so cache files can be
        /// sorted numerically. For C:\tmp\x_12.bin the directory and '.bin' are removed, 'x_12'
        /// splits into 'x' and '12', and 12 is returned. An empty name, a name without '_' or a
        /// non-numeric second chunk gives 0, which sorts those files first.
        /// </summary>
        private static int ExtractCachePartNumber(string filename)
        {
            int number = 0;
            if (string.IsNullOrEmpty(filename))
            {
                RLog.Log("Input filename is empty.");
                return number;
            }

            filename = Path.GetFileName(filename);
            if(string.IsNullOrEmpty(filename))
            {
                RLog.Log("Intput filename is empty after stripping directory");
                return number;
            }

            // Replace removes every '.bin' in the name, not only a trailing one.
            string numberString = filename.Replace(".bin", "");

            if (string.IsNullOrEmpty(numberString))
            {
                RLog.Log("Failed to parse integer from filename (empty): " + filename);
                return number;
            }

            // Only the second chunk is parsed; anything after a further '_' is ignored, so
            // x_3_y.bin still yields 3.
            string[] chunks = numberString.Split('_');
            if(chunks.Length <= 1)
            {
                RLog.Log("Failed to parse integer from filename (split <= 1): " + filename);
                return number;
            }
            
            if(!int.TryParse(chunks[1], out number))
            {
                RLog.Log("Failed to parse integer from filename: " + filename);
            }
            
            return number;
        }

        /// <summary>
        /// Entry point: sets up licensing and logging, parses arguments, and runs either split mode
        /// or merge mode. In merge mode it connects to the host's pipe and reads the announced
        /// fields. It then merges, can number, watermark and encrypt the result, writes it to disk
        /// or sends it back, and reports 'y' or 'n'. Every exception is caught and logged here.
        /// </summary>
        static void Main(string[] args)
        {
            try
            {
                try
                {
                    // A failed registration is only logged, and processing continues.
                    SyncfusionLicenseProvider.RegisterLicense("YOUR-SYNCFUSION-LICENSE-KEY");
                }
                catch(Exception e)
                {
                    RLog.Log("Syncfusion startup issue");
                    RLog.Log(e.ToString());
                    Console.WriteLine(e.ToString());
                }

                RLog.Initialise("talveVo/merger_log.txt");

                // Debug logging (and optionally the alternative renderer) is switched on by a marker file next to the log
                string debugFile = Path.GetDirectoryName(RLog.LogFile) + "/merger_debug.txt";
                // The marker file's content must equal 'altrender' exactly. Any other content,
                // including that word with a trailing newline, only enables debug logging.
                if (File.Exists(debugFile))
                {
                    RLog.AllowDebug();
                    if (File.ReadAllText(debugFile) == "altrender")
                        UseAltRenderer = true;
                }

                // Parse command line params
                string pipeName = "";
                int dataCount = 0;
                int filenameLength = 0;
                int passwordLength = 0;
                bool sendBack = false;
                bool addPageNumbers = false;
                bool addWatermark = false;
                int watermarkLength = 0;
                string watermarkText = "";
                string encryptionPass = "";
                int pageNumber = 0;
                int encryptionLen = 0;
                string srcFilename = "";
                int srcFilenameLen = 0;
                bool splitMode = false;
                List<string> splitInputFiles = new List<string>();
                int splitLimit = 0;
                string splitOutputDir = "";
                string pdfPassword = "";
                int maxPagesPerPdf = 0;
                bool deferredRender = false;
                // Arguments are 'name=value' strings. Parse lowercases the names, so matching
                // ignores case, and unknown names are ignored.
                foreach (Parameter param in ParseParameters(args))
                {
                    switch (param.Name)
                    {
                        // Input Filename - length
                        case "-srcfilelength":
                            srcFilenameLen = param.IntValue;
                            break;

                        // Encryption key - length
                        case "-enckeylength":
                            encryptionLen = param.IntValue;
                            break;

                        // Watermark text - length
                        case "-watermarklength":
                            watermarkLength = param.IntValue;

                            addWatermark = true;
                            break;

                        // What pipe we connect to, to talk to WPF
                        case "-pipename":
                            pipeName = param.Value;
                            break;

                        // The other params define how many bytes follow in the pipe
                        case "-datacount":
                            // Byte length of the comma-separated list of PDF sizes sent first on
                            // the pipe. When it is 0, Main takes the render-cache path instead.
                            dataCount = param.IntValue;
                            break;

                        // Merged output filename
                        case "-filenamelength":
                            filenameLength = param.IntValue;
                            break;

                        // Output password length
                        case "-passlength":
                            passwordLength = param.IntValue;
                            break;

                        // You know, if we really have to send this back we can, but it could
                        // take upwards of 3 seconds to push 350mb over the pipe
                        case "-sendback":
                            sendBack = true;
                            break;

                        // Add the page numbers
                        case "-addpagenumbers":
                            addPageNumbers = true;
                            // pageNumber takes IntValue, which is -1 when the argument has no
                            // '=value' part.
                            pageNumber = param.IntValue;
                            break;

                        // Split an input file up into chunks
                        case "-split":
                            splitMode = true;
                            // -split may be repeated; each occurrence adds one input file, in
                            // argument order.
                            splitInputFiles.Add(param.Value);
                            break;

                        // Optional output directory :)
                        case "-splitoutput":
                            splitOutputDir = param.Value;
                            break;

                        // Max size for each part
                        case "-limit":
                            // Passed to MergePdfFilesLimit as sizeLimitMb, where it is multiplied
                            // by 1024 to get a byte threshold.
                            splitLimit = param.IntValue;
                            break;

                        // If the PDFs are password protected, we can decrypt them with this
                        case "-openpassword":
                            pdfPassword = param.Value;
                            break;

                        // Maximum number of pages in each output part
                        case "-maxpagesperpdf":
                            maxPagesPerPdf = param.IntValue;
                            break;

                        /// Main difference here is that we skip all page number/watermark events since we can just
                        /// render everything at once. This speeds up the process a lot.
                        case "-deferrender":
                            // Only the exact value 1 enables deferred rendering. MergePdfFiles
                            // then keeps the parts in memory, and Main stamps and writes them
                            // afterwards.
                            deferredRender = param.IntValue == 1;
                            break;

                        // Image quality, between 6 and 100
                        case "-imgquality":
                            // 'continue' moves on to the next argument, leaving PdfImageQuality
                            // unchanged for values outside 6 to 100.
                            if (param.IntValue <= 5 || param.IntValue > 100)
                                continue;
                            PdfImageQuality = param.IntValue;
                            break;

                        case "-usealtrenderer":
                            if(param.IntValue == 1)
                                UseAltRenderer = true;
                            break;

                    }
                }

                if (splitMode)
                {
                    // Split mode needs a non-zero limit and at least one input; otherwise the
                    // process exits without touching the pipe.
                    if(splitLimit == 0 || splitInputFiles == null || splitInputFiles.Count == 0)
                    {
                        Console.WriteLine("[SPLIT] Limit & valid file required for split mode.");
                        RLog.Log("Invalid split limit or no input files provided.");
                        RLog.Log($"Split limit={splitLimit}");
                        if(splitInputFiles != null)
                            RLog.Log($"SplitInputFiles={splitInputFiles.Count}");
                        else
                            RLog.Log("SplitInputFiles is null");

                        // Do nothing
                        return;
                    }

                    if(splitMode && splitInputFiles.Any(f => !File.Exists(f)))
                    {
                        Console.WriteLine("[SPLIT] Input file does not exist");
                        RLog.Log("The input file for split mode does not exist, turn on debug logging for more information");
                        if(RLog.IsDebug)
                        {
                            IEnumerable<string> missingFiles = splitInputFiles.Where(f => !File.Exists(f));
                            if (missingFiles != null)
                                foreach (string x in missingFiles)
                                    RLog.Debug("Missing filename=" + x);
                        }

                        // Send nothing, don't worry about sending N onto talveVo
                        return;
                    }

                    RLog.Log("Running in split mode.");
                    RLog.Debug("Parameters:");
                    RLog.Debug($"\tInputFileCt={splitInputFiles.Count}");
                    RLog.Debug("\tOutputDir=" + splitOutputDir);
                    RLog.Debug("\tPipename=" + pipeName);
                    // Split mode returns right after SplitPdf, so the merge-mode code below never
                    // runs.
                    SplitPdf(splitInputFiles, splitLimit, pdfPassword, splitOutputDir, pipeName);

                    return;
                }

                RLog.Log("Main routine started");

                // Merge mode cannot report anything without the pipe, so it stops here.
                if (string.IsNullOrEmpty(pipeName))
                {
                    RLog.Log("Missing or empty pipename parameter, exiting here");
                    // Can't do much without this param...
                    return;
                }

                RLog.Log("Connecting to " + pipeName);
                NamedPipeClientStream pipe = new NamedPipeClientStream(".",//"." is the local computer
                                    pipeName,
                                    PipeDirection.InOut,
                                    PipeOptions.None,
                                    TokenImpersonationLevel.Impersonation);


                //make an effort to wait for the 
                //client to connect.
                //This blocks the current Thread 
                //until it connects OR the timeout is reached.
                //The default is Timeout.Infinite ie -1 which means 
                //it will wait forever.
                pipe.Connect();
                RLog.Log("Connected");

                pipe.ReadMode = PipeTransmissionMode.Message;
                RLog.Debug("Set readmode to message");
                // Read all those goodies.
                try
                {
                    // The fields arrive on the pipe in a fixed order, with lengths given on the
                    // command line: size list, output file name, output password, source file
                    // name, encryption key, watermark text. Each is read only if its length is
                    // non-zero. The exception is the output file name, which is always read, so a
                    // zero length gives an empty name.
                    byte[] dataCounts = null;
                    if (dataCount > 0)
                    {
                        RLog.Log("Reading data counts from host process");
                        dataCounts = new byte[dataCount];
                        pipe.Read(dataCounts, 0, dataCount);
                    }

                    byte[] output = new byte[filenameLength];
                    pipe.Read(output, 0, filenameLength);
                    string fname = Encoding.UTF8.GetString(output);

                    RLog.Log($"Got {fname.Length} characters as an output file");
                    if(!string.IsNullOrEmpty(fname))
                    {
                        RLog.Debug("\tValue=" + fname);
                    }

                    // password stays null when no length was announced; later checks test both
                    // null and passwordLength.
                    byte[] password = null;
                    if (passwordLength > 0)
                    {
                        password = new byte[passwordLength];
                        pipe.Read(password, 0, passwordLength);
                    }

                    byte[] srcFile;
                    if (srcFilenameLen > 0)
                    {
                        srcFile = new byte[srcFilenameLen];
                        pipe.Read(srcFile, 0, srcFilenameLen);

                        srcFilename = Encoding.UTF8.GetString(srcFile);
                        
                    }

                    byte[] encryptionKey;
                    if (encryptionLen > 0)
                    {
                        encryptionKey = new byte[encryptionLen];
                        pipe.Read(encryptionKey, 0, encryptionLen);

                        // The key is kept as a string and used as the password for decrypting
                        // render-cache files.
                        encryptionPass = Encoding.UTF8.GetString(encryptionKey); 
                    }

                    byte[] watermark;
                    if (watermarkLength > 0)
                    {
                        watermark = new byte[watermarkLength];
                        pipe.Read(watermark, 0, watermarkLength);

                        watermarkText = Encoding.UTF8.GetString(watermark);
                    }

                    MemoryStream pdfMemoryStream = null;
                    List<MemoryStream> instantWriteParts = null;
                    int totalPageCount = 0;
                    if (dataCounts != null)
                    {
                        RLog.Log("Datacountstrings not null, reading data from host process");
                        // The size list is decoded before the array is replaced with an empty one.
                        // The replacement is still non-null, and later checks rely on that to
                        // recognise the piped-data path.
                        string dataCountStr = Encoding.UTF8.GetString(dataCounts);

                        // Don't need this anymore.
                        dataCounts = new byte[0];

                        // Sizes are decimal byte counts separated by commas, e.g. '1200,3400'
                        // announces two PDFs of 1,200 and 3,400 bytes sent back to back.
                        string[] dataCountStrings = dataCountStr.Split(',');
                        List<MemoryStream> pdfStreams = new List<MemoryStream>()
                        {
                            Capacity = dataCountStrings.Length
                        };

                        Console.WriteLine($"Got {dataCountStrings.Length} PDFs to merge");
                        foreach (string dataStr in dataCountStrings)
                        {
                            RLog.Log("Reading " + dataStr + " bytes");
                            // A non-numeric size makes int.Parse throw, which ends the run with
                            // 'n'.
                            int currentStreamLength = int.Parse(dataStr);
                            byte[] current = new byte[currentStreamLength];
                            int loadedSoFar = 0;
                            // Read can return fewer bytes than requested, so it is repeated until
                            // the whole PDF has arrived.
                            while (loadedSoFar < currentStreamLength)
                            {
                                int reading = pipe.Read(current, loadedSoFar, currentStreamLength - loadedSoFar);
                                loadedSoFar += reading;
                            }
                            RLog.Log("Done");

                            pdfStreams.Add(new MemoryStream(current));
                        }

                        // The piped PDFs are merged in the order they were sent, with progress
                        // messages going back on the same pipe.
                        pdfMemoryStream = MergePdfs(pdfStreams, pipe);
                    }
                    else
                    { 
                        // Without a size list, pages come from the render cache folder under the
                        // temp path and are decrypted with the key read from the pipe.
                        string cacheDirectory = Path.Combine(Path.GetTempPath(), "Niche", "talveVo", "RenderCache");
                        RLog.Log("Using render cache mode, reading files from " + cacheDirectory);

                        String[] files = Directory.GetFiles(cacheDirectory);
                        RLog.Log($"Found {files.Length} files/pages to render");
                        if (files.Length > 1)
                        {
                            files = files.OrderBy(f => ExtractCachePartNumber(f)).ToArray() ;
                        }

                        List<string> processedFiles = new List<string>();
                        for (int i = 0; i < files.Length; i++)
                        {
                            processedFiles.Add(Path.Combine(cacheDirectory, files[i]));
                        }

                        // Instant writing is the default; -deferrender=1 turns it off so Main can
                        // stamp and write the parts itself. Watermark text is passed only if a
                        // watermark length was given.
                        instantWriteParts = MergePdfFiles(processedFiles, pipe, encryptionPass, out totalPageCount, maxPagesPerPdf, !deferredRender,
                                new InstantWriteOptions()
                                {
                                    AddPageNumbers = addPageNumbers,
                                    AddWatermark = addWatermark,
                                    WatermarkText = addWatermark ? watermarkText : "",
                                    EncryptionKeyBytes = password,
                                    OutputFilename = fname,
                                    UseEncryption = password != null && passwordLength > 0
                                }
                            );
                        // With instant writing the list is empty, so pdfMemoryStream is null.
                        // Without a page limit, the single merged document is the first entry.
                        pdfMemoryStream = instantWriteParts.FirstOrDefault();
                    }

                    // Wow...
                    Console.WriteLine("Merged!");
                    Console.WriteLine("Writing to [" + fname + "]");

                    // Optionally add page number.
                    // HOLD ON. Duh - we only do this when we have files to merge
                    if (dataCounts != null || (deferredRender && (addPageNumbers || addWatermark)))
                    {
                        // Let's take this one at a time. Easier to work with page count deltas
                        if(maxPagesPerPdf > 0 && instantWriteParts != null)
                        {
                            // Parts are stamped in order with a running count, so numbering
                            // continues across them against the total from MergePdfFiles. Parts of
                            // 3, 3 and 1 pages with total 7 are numbered 1 to 3, 4 to 6, and 7.
                            int runningPageCount = 0;
                            for (int i = 0; i < instantWriteParts.Count;i++)
                            {
                                int newPageCount = 0;
                                instantWriteParts[i] = RenderPageNumbersAndWatermark(instantWriteParts[i], addPageNumbers, runningPageCount, totalPageCount, watermarkText, out newPageCount);
                                runningPageCount = newPageCount;
                            }    
                        }
                        else
                        {
                            int newPageCount = 0;
                            // A single document is numbered from 1 against its own page count,
                            // because a total of 0 makes RenderPageNumbersAndWatermark count the
                            // pages itself.
                            pdfMemoryStream = RenderPageNumbersAndWatermark(pdfMemoryStream, addPageNumbers, 0, 0, watermarkText, out newPageCount);
                        }
                    }
                    else
                    {
                        // Not doing this, we don't have anything to merge.
                    }

                    // Without -sendback the output is written to disk, but only when Main still
                    // holds the merged data: the piped-data path or a deferred render. Otherwise
                    // MergePdfFiles has already written every part.
                    if (!sendBack)
                    {
                        if (dataCounts != null || deferredRender)
                        {
                            if (password != null && passwordLength > 0)
                            {
                                Console.WriteLine("Encrypting data");

                                // Otherwise let's write files to disk. Read to RAM, write to disk :)
                                // We're going to try to write the merged PDF to disk now. This should solve any ram
                                // issues we run into. I have a feeling our size calculations aren't *quite* accurate

                                if (maxPagesPerPdf > 0 && instantWriteParts != null)
                                {
                                    // Each in-memory part goes to its own file; WritePdf turns the
                                    // 0-based index i into the suffix .part{i+1}.
                                    for (int i = 0; i < instantWriteParts.Count;i++)
                                        WritePdf(instantWriteParts[i], fname, i, instantWriteParts.Count, true, password);
                                }
                                else
                                {
                                    // If no page limit then the one merged part is in pdfMemoryStream
                                    WritePdf(pdfMemoryStream, fname, 1, 1, true, password);
                                }


                                Console.WriteLine("Done");
                                GC.Collect();
                            }
                            else
                            {
                                if (maxPagesPerPdf > 0 && instantWriteParts != null)
                                {
                                    for (int i = 0; i < instantWriteParts.Count; i++)
                                    {
                                        WritePdf(instantWriteParts[i], fname, i, instantWriteParts.Count, false, null);
                                        Console.WriteLine("Done");
                                        GC.Collect();
                                    }
                                }
                                else
                                {
                                    // A totalParts of 1 makes WritePdf save straight to fname and
                                    // ignore the part number.
                                    WritePdf(pdfMemoryStream, fname, 1, 1, false, null);
                                    Console.WriteLine("Done");
                                    GC.Collect();
                                }
                            }
                        }
                        else
                        {
                            RLog.Log($"Nothing left to do, render is not deferred");
                        }
                        
                    }
                    else
                    {
                        // Can be slow :(
                        pipe.Write(Encoding.UTF8.GetBytes("r"), 0, 1);

                        // Send-back framing: the single byte 'r' (written just before), then the
                        // length in decimal followed by ';', then the raw PDF bytes. The final 'y'
                        // comes after them.
                        string tempString = $"{pdfMemoryStream.Length};";
                        byte[] strBytes = Encoding.UTF8.GetBytes(tempString);
                        pipe.Write(strBytes, 0, strBytes.Length);
                        pipe.WaitForPipeDrain();

                        try
                        {
                            // GetBuffer avoids copying a possibly large PDF, and Length bounds the
                            // write because the buffer can be longer than the data. A stream built
                            // over an existing array, as MergePdfs returns for a single input,
                            // refuses GetBuffer, so ToArray is the fallback.
                            pipe.Write(pdfMemoryStream.GetBuffer(), 0, (int)pdfMemoryStream.Length);
                        }
                        catch
                        {
                            byte[] buffer = pdfMemoryStream.ToArray();
                            pipe.Write(buffer, 0, buffer.Length);
                        }

                        pipe.WaitForPipeDrain();
                    }

                    // 'y' is the success byte the host receives at the end of every merge-mode run
                    // that gets this far.
                    string ret = "y";
                    byte[] data = Encoding.UTF8.GetBytes(ret);
                    pipe.Write(data, 0, 1);


                    Console.WriteLine("Done");

                    pipe.Close();
                }
                catch (Exception e)
                {
                    RLog.Log("Exception encountered:");
                    RLog.Log(e.ToString());
                    try
                    {
                        // Any failure after connecting sends the host 'n'. If that write fails
                        // too, the error is only logged.
                        string ret = "n";
                        byte[] data = Encoding.UTF8.GetBytes(ret);
                        pipe.Write(data, 0, 1);
                        pipe.Close();
                    }
                    catch (Exception y)
                    {
                        // Do nothing.
                        RLog.Log("Exception writing status back to host process, has the host been killed?");
                        RLog.Log(y.ToString());
                        Console.WriteLine(y.ToString());
                    }
                }
            }
            catch(Exception e)
            {
                // Errors outside the pipe handling, such as in argument parsing or split mode, are
                // only logged and printed; no status byte is sent from here.
                RLog.Log("Unknown exception occurred:");
                RLog.Log(e.ToString());

                Console.WriteLine("Exception:");
                Console.WriteLine(e.ToString());
            }

            Console.WriteLine("Press enter to continue");
        }

        /// <summary>
        /// One parsed command-line argument: the lowercased name before the first '=', the raw text
        /// after it, and that text as an int.
        /// </summary>
        internal class Parameter
        {
            public enum ParamType
            {
                ParameterInt,
                ParameterStr
            }

            /// <summary>
            /// Splits on the first '=' only, so '-openpassword=a=b' gives the name '-openpassword'
            /// and the value 'a=b'. Without '=' the value stays empty and IntValue stays -1. With a
            /// value, TryParse sets IntValue to the parsed number, or to 0 when the text is not
            /// numeric.
            /// </summary>
            public static Parameter Parse(string value)
            {
                Parameter ret = new Parameter();

                string[] parsed = value.Split(new[] { '=' }, 2);
                ret.Name = parsed[0].ToLower();

                // Pull the value out and parse it as an int.
                // If this fails, assume every string parameter
                // is invalid.
                if (parsed.Length > 1)
                {
                    ret.Value = parsed[1];
                    int.TryParse(ret.Value, out ret.IntValue);
                }

                // The password value is masked in the debug log.
                if (ret.Name == "-openpassword")
                    RLog.Debug($"Argument, name={ret.Name}, value=***");
                else
                    RLog.Debug($"Argument, name={ret.Name}, value={ret.Value}, intvalue={ret.IntValue}");
                return ret;
            }

            /// <summary>
            /// The type depends only on whether IntValue still holds its -1 default.
            /// </summary>
            public Parameter.ParamType Type
            {
                get
                {
                    if (this.IntValue != -1)
                        return ParamType.ParameterStr;

                    return ParamType.ParameterInt;
                }
            }

            public string Name = string.Empty;
            public int IntValue = -1;
            public string Value = string.Empty;
        }

        /// <summary>
        /// Turns every argument into a Parameter in argument order and keeps duplicates. In Main's
        /// switch a repeated option therefore ends with its last value, except -split, which
        /// collects every occurrence.
        /// </summary>
        private static List<Parameter> ParseParameters(string[] args)
        {
            if(args != null)
                RLog.Log($"Parsing parameters, got {args.Length}");

            List<Parameter> ret = new List<Parameter>();
            foreach (string x in args)
                ret.Add(Parameter.Parse(x));

            RLog.Log("Parse successful");
            return ret;
        }
    }
}
