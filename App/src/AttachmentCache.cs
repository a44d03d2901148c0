/*
 * Keeps attachment pages in an on-disk cache, one AES-encrypted file per page under a temp
 * directory, and hands them back as decrypted bytes, PNG thumbnails, a rebuilt multi-page TIFF or
 * base64 FileData nodes in an XML request. AttachmentCache owns a map from attachment Id to
 * AttachmentCacheEntry, and each entry holds the open FileStream for every page file plus its
 * thumbnails. Pages arrive in one of three ways: as a whole base64 TIFF that is split into pages,
 * one page at a time with an explicit index, or in sequence through an AttachmentCacheProgress
 * whose count names the next page. Page files are opened with DeleteOnClose, so closing a stream
 * removes its file, and the clearing and cleanup methods close streams before deleting.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Atalasoft.Imaging;
using Atalasoft.Imaging.Codec.Tiff;
using Atalasoft.Imaging.Codec;
using System.Linq;
using System.Xml;
using App.WebService;
using System.ServiceModel.Channels;

namespace App
{
    using ExtractCore.Patient;
    using ExtractCore.Utility;

    /// <summary>
    /// Per-attachment record: page files are named "{CacheFilename}_{page}.bin" in the cache
    /// directory, and their open streams are held here until something closes them.
    /// </summary>
    public class AttachmentCacheEntry
    {
        public string Id;
        /// <summary>
        /// Expected number of pages, taken from the source (progress total, attachment or decoded
        /// frame count), not from how many streams are stored.
        /// </summary>
        public int PageCount;
        /// <summary>
        /// A fresh GUID string per entry, so different entries get distinct page file names.
        /// </summary>
        public string CacheFilename;

        /// <summary>
        /// Open, encrypted page files keyed by zero-based page index.
        /// </summary>
        private Dictionary<int, FileStream> _pageStreams = new Dictionary<int, FileStream>();
        /// <summary>
        /// PNG thumbnails built from decrypted page data and keyed like _pageStreams; filled when a
        /// page is set or on first request.
        /// </summary>
        private Dictionary<int, MemoryStream> _thumbStreams = new Dictionary<int, MemoryStream>();

        /// <summary>
        /// Returns the cached thumbnail, building it first if only the page stream exists; a page
        /// known to neither map throws ArgumentException, and if building stores nothing the final
        /// lookup throws KeyNotFoundException.
        /// </summary>
        public MemoryStream GetThumbStream(int page)
        {
            if (!_thumbStreams.ContainsKey(page) && _pageStreams.ContainsKey(page))
            {
                var fs = _pageStreams[page];
                UpdatePageThumbnail(fs, page);
            }
            else if (!_thumbStreams.ContainsKey(page) && !_pageStreams.ContainsKey(page))
            {
                throw new ArgumentException(String.Format("Page {0} does not exist for attachment {1}", page, Id));
            }
            return _thumbStreams[page];
        }

        /// <summary>
        /// Reads the whole page stream from the start, decrypts it, resamples the image and stores
        /// the result as PNG in _thumbStreams[page], replacing any earlier thumbnail; a null
        /// decryption result leaves the map unchanged.
        /// </summary>
        private void UpdatePageThumbnail(Stream s, int page)
        {
            // Rewinds because the preceding write or read usually leaves the stream at its end.
            s.Seek(0, SeekOrigin.Begin);

            byte[] buffer = null;
            using (var ms = new MemoryStream())
            {
                s.CopyTo(ms);
                buffer = AttachmentCache.DecryptBytes(ms.ToArray());
            }
            if (buffer == null)
                return;

            var image = new AtalaImage(new MemoryStream(buffer));
            var cmd = new Atalasoft.Imaging.ImageProcessing.ResampleCommand(108, (Atalasoft.Imaging.ImageProcessing.ResampleMethod)13);
            Atalasoft.Imaging.ImageProcessing.ImageResults result = cmd.Apply(image);

            // Not disposed here: this stream is kept as the thumbnail and later rewound and copied
            // by GetAttachmentThumbData.
            var outms = new MemoryStream();
            result.Image.Save(outms, new Atalasoft.Imaging.Codec.PngEncoder(), null);
            _thumbStreams[page] = outms;
        }

        /// <summary>
        /// The ArgumentException for an unknown page is what WriteAttachmentPage and
        /// GetAttachmentData catch as their "not cached" test.
        /// </summary>
        public FileStream GetPageStream(int page)
        {
            if (!_pageStreams.ContainsKey(page))
            {
                throw new ArgumentException(String.Format("Page {0} does not exist for attachment {1}", page, Id));
            }
            return _pageStreams[page];
        }

        /// <summary>
        /// Registers a new page stream and immediately builds its thumbnail, so the stream must
        /// already hold the encrypted page; setting the same page twice throws.
        /// </summary>
        public void SetPageStream(int page, FileStream fs)
        {
            if (_pageStreams.ContainsKey(page))
            {
                throw new ArgumentException("Page already exists");
            }
            _pageStreams[page] = fs;

            UpdatePageThumbnail(fs, page);
        }

        /// <summary>
        /// Overwrites any stream for the page without checks, closes nothing and leaves the
        /// thumbnail as it was.
        /// </summary>
        public void ReplacePageStream(int page, FileStream fs)
        {
            _pageStreams[page] = fs;
        }

        /// <summary>
        /// Returns the entry's own dictionary, so callers iterate and close the live streams.
        /// </summary>
        public Dictionary<int, FileStream> GetFilestreams()
        {
            return _pageStreams;
        }
    }

    /// <summary>
    /// Tracks an attachment arriving page by page: CachedPageCount is both the number written so
    /// far and the index of the next page file.
    /// </summary>
    public class AttachmentCacheProgress
    {
        public Attachment Attachment;
        public int TotalPageCount = 0;
        public int CachedPageCount = 0;
    }

    public class AttachmentCache
    {
        private const string COMPANY_DIR = "Fabrikam";
        private const string CACHE_SUBDIRECTORY = "iGPR/AttachmentCache";
        /// <summary>
        /// Raised at the start of ClearCache, before any stream is closed.
        /// </summary>
        public event EventHandler ClearCacheEvent;

        /// <summary>
        /// Absolute directory fixed by the constructor; every page file lives directly in it.
        /// </summary>
        string _cacheDirectory = "";
        Dictionary<string, AttachmentCacheEntry> _attachmentMap = new Dictionary<string, AttachmentCacheEntry>();
        object _attachmentMapLock = new object();

        /// <summary>
        /// A non-empty cacheDirectory is combined under the temp folder's company directory in
        /// place of the default subdirectory, e.g. "Test" gives {temp}/{company}/Test; construction
        /// then empties that directory of files.
        /// </summary>
        public AttachmentCache(string cacheDirectory = "")
        {
            if (!string.IsNullOrEmpty(cacheDirectory))
            {
                _cacheDirectory = Path.Combine(Path.GetTempPath(), COMPANY_DIR, cacheDirectory);
            }
            else
            {
                _cacheDirectory = Path.Combine(Path.GetTempPath(), COMPANY_DIR, CACHE_SUBDIRECTORY);
            }

            InitializeDirectory();
        }

        /// <summary>
        /// Ensures the directory exists, then deletes any files left in it, so a new cache starts
        /// without stray page files; failures are logged and rethrown as the cache's own create or
        /// delete exceptions.
        /// </summary>
        void InitializeDirectory()
        {
            CreateDirectoryIfMissing();
            // CreateDirectoryIfMissing has just run, so in the usual case this check finds the
            // directory and the else branch empties it.
            if (false == Directory.Exists(_cacheDirectory))
            {
                try
                {
                    Directory.CreateDirectory(_cacheDirectory);
                }
                catch (IOException ex)
                {
                    RLog.Log("Exception initializing AttachmentCache Directory: " + ex);
                    throw new Utility.AttachmentCacheCreateException(ex);
                }
            }
            else
            {
                foreach (string filename in Directory.GetFiles(_cacheDirectory))
                {
                    try
                    {
                        File.Delete(filename);
                    }
                    catch (IOException ex)
                    {
                        RLog.Log("Exception cleaning AttachmentCache Directory: " + ex);
                        throw new Utility.AttachmentCacheDeleteException(ex);
                    }
                }
            }
        }

        /// <summary>
        /// Called before most writes and after clearing, so a directory removed from outside is
        /// recreated; only IOException is wrapped, while other errors such as access denial
        /// propagate unchanged.
        /// </summary>
        void CreateDirectoryIfMissing()
        {
            if (false == Directory.Exists(_cacheDirectory))
            {
                try
                {
                    var dInfo = Directory.CreateDirectory(_cacheDirectory);
                }
                catch (IOException ex)
                {
                    RLog.Log("Exception initializing AttachmentCache Directory: " + ex);
                    throw new Utility.AttachmentCacheCreateException(ex);
                }
            }
        }

        /// <summary>
        /// Encrypts under Config.UserKey; DecryptBytes needs the same key to read pages back,
        /// including for the thumbnails AttachmentCacheEntry builds.
        /// </summary>
        public static byte[] EncryptBytes(byte[] data)
        {
            byte[] result;
            Crypt.AesEncrypt(Config.UserKey, data, out result);
            return result;
        }

        public static byte[] DecryptBytes(byte[] data)
        {
            byte[] result;
            Crypt.AesDecrypt(Config.UserKey, data, out result);
            return result;
        }

        /// <summary>
        /// Removes an attachment's entry and tries to delete each page file, swallowing deletion
        /// errors; an unknown Id is a no-op.
        /// </summary>
        public void ClearAttachment(Attachment a)
        {
            if ( false == _attachmentMap.ContainsKey(a.Id))
            {
                return;
            }

            AttachmentCacheEntry e = _attachmentMap[a.Id];

            for (int i = 0; i < e.PageCount; ++i)
            {
                var filename = String.Format("{0}_{1}.bin", Path.Combine(_cacheDirectory, e.CacheFilename), i);
                if (File.Exists(filename))
                {
                    // Attempt to delete, ignoring failures, since we're only doing housekeeping
                    try { File.Delete(filename); }
                    catch { }
                }
            }

            _attachmentMap.Remove(a.Id);
        }

        /// <summary>
        /// Splits a multi-frame TIFF into one single-page TIFF per frame, writes each as an
        /// encrypted page file and returns the frame count; e.g. 3 frames with CacheFilename g
        /// write g_0.bin, g_1.bin and g_2.bin, and the method returns 3.
        /// </summary>
        int WriteAttachmentPages(AttachmentCacheEntry entry, byte[] data)
        {
            var decoder = new TiffDecoder();
            var encoder = new TiffEncoder((Atalasoft.Imaging.Codec.TiffCompression)6, false);
            var pageCount = 1;

            using (var ms = new System.IO.MemoryStream(data))
            {
                // The decoder's frame count replaces the initial value of 1.
                pageCount = decoder.GetFrameCount(ms);
                decoder.GetImageInfo(ms);

                for (int i = 0; i < pageCount; ++i)
                {
                    var image = decoder.Read(ms, i, null);
                    var filename = Path.Combine(_cacheDirectory, String.Format("{0}_{1}.bin", entry.CacheFilename, i));

                    using (var msPage = new System.IO.MemoryStream())
                    {
                        image.Save(msPage, encoder, null);
                        var pageData = msPage.ToArray();
                        WriteAttachmentPage(entry, i, filename, pageData);
                        msPage.Dispose();
                    }
                    // Rewinds the source so that the next frame read starts from the beginning of
                    // the TIFF data.
                    ms.Seek(0, SeekOrigin.Begin);
                }

            }
            return pageCount;
        }

        /// <summary>
        /// Registers one page file with the entry. If the file exists and the entry already has
        /// that page, nothing is written; if it exists but is unregistered, it is reopened as it
        /// is; otherwise the data is encrypted into a new file.
        /// </summary>
        void WriteAttachmentPage(AttachmentCacheEntry entry, int page, string filename, byte[] data)
        {
            try
            {
                if (File.Exists(filename))
                {
                    bool existsInCache = false;
                    try
                    {
                        entry.GetPageStream(page);
                        existsInCache = true;
                    }
                    catch (ArgumentException)
                    {
                        existsInCache = false;
                    }

                    if (existsInCache)
                    {
                        return;
                    }

                    // Existing content is kept, so the file must already hold encrypted page data
                    // for the thumbnail step in SetPageStream to work.
                    var fs = new FileStream(filename, FileMode.Open, FileAccess.ReadWrite, FileShare.None, 512, FileOptions.WriteThrough | FileOptions.DeleteOnClose);
                    entry.SetPageStream(page, fs);
                }
                else
                {
                    // FileShare.None denies other handles while the cache holds the file, and
                    // DeleteOnClose removes it once the stream closes.
                    var fs = new FileStream(filename, FileMode.CreateNew, FileAccess.ReadWrite, FileShare.None, 512, FileOptions.WriteThrough | FileOptions.DeleteOnClose);
                    byte[] encryptedData = EncryptBytes(data);
                    fs.Write(encryptedData, 0, encryptedData.Length);
                    // Flushes before SetPageStream rereads the stream from the start to build the
                    // thumbnail.
                    fs.Flush();
                    entry.SetPageStream(page, fs);
                }
            }
            catch (IOException ex)
            {
                // IOException is logged and rethrown wrapped; an ArgumentException from
                // SetPageStream passes through unchanged.
                RLog.Log("Exception trying to create cache: "+ex.ToString());
                throw new Utility.AttachmentCacheWriteException(ex);
            }
        }

        public int Count
        {
            get { return _attachmentMap.Count; }
        }

        /// <summary>
        /// A null attachment counts as not cached.
        /// </summary>
        public bool AttachmentExistsInCache(Attachment a)
        {
            if (a == null)
            {
                return false;
            }

            return _attachmentMap.ContainsKey(a.Id);
        }

        /// <summary>
        /// Rebuilds the whole attachment as one multi-page TIFF from the decrypted page files and
        /// returns it base64-encoded; a null or uncached attachment gives an empty string.
        /// </summary>
        string LoadFullAttachment(Attachment a)
        {
            if (a == null)
            {
                return String.Empty;
            }
            if (!_attachmentMap.ContainsKey(a.Id))
            {
                return String.Empty;
            }

            var file = new TiffFile();
            var encoder = new TiffEncoder((Atalasoft.Imaging.Codec.TiffCompression)6);

            var entry = _attachmentMap[a.Id];

            for (int i = 0; i < entry.PageCount; ++i)
            {
                var data = GetAttachmentData(a, i);
                // A page without a stream makes GetAttachmentData return null, which is reported
                // here with the file name that page would have.
                if (data == null)
                {
                    throw new FileNotFoundException("Attachment cache file is missing.",
                                                    String.Format("{0}_{1}.bin", Path.Combine(_cacheDirectory, entry.CacheFilename), i));
                }

                using (var msImg = new System.IO.MemoryStream(data))
                {
                    var image = new AtalaImage(msImg);
                    var page = new TiffDirectory(image, (Atalasoft.Imaging.Codec.TiffCompression)6);
                    file.Images.Add(page);
                    image.Dispose();
                    msImg.Dispose();
                }
            }

            string result = String.Empty;

            using (var msFile = new System.IO.MemoryStream())
            {
                file.Save(msFile);
                result = System.Convert.ToBase64String(msFile.ToArray());
                msFile.Dispose();
            }

            // The page directories are disposed only after saving, since the saved file is built
            // from them.
            for (int i = 0; i < file.Images.Count; ++i)
            {
                file.Images[i].Dispose();
            }

            return result;
        }

        /// <summary>
        /// Replaces every FileData node with one base64 node per ticked page, in page order, each
        /// made by Ocr.RealiseRedactionsPage and appended under the first Attachment element; e.g.
        /// PageCount 4 with ticked {1,3} yields nodes for pages 1 and 3. An uncached attachment
        /// makes the map lookup throw KeyNotFoundException.
        /// </summary>
        public void PopulateAttachmentXml(XmlDocument root, Attachment a, AttachmentRealiseOptions options, Request request)
        {
            // Removes existing FileData anywhere in the document, so repeated calls on the same
            // document do not accumulate pages.
            var fileDatas = root.SelectNodes("//FileData");
            if (fileDatas.Count > 0)
            {
                foreach (XmlNode data in fileDatas)
                {
                    data.ParentNode.RemoveChild(data);
                }
            }

            var entry = _attachmentMap[a.Id];

            XmlNode att = root.SelectSingleNode("//Attachment");

            var tickedPageSet = a.TickedPages();
            for (int i = 0; i < entry.PageCount; ++i)
            {
                if (tickedPageSet.Contains(i))
                {
                    var elmFileData = root.CreateNode(XmlNodeType.Element, "FileData", "");
                    var ms = Ocr.RealiseRedactionsPage(a, GetAttachmentData(a, i), i, true, options, request);
                    elmFileData.InnerText = System.Convert.ToBase64String(ms.ToArray());
                    ms.Dispose();
                    att.AppendChild(elmFileData);
                }
            }
        }

        [LogData("PopulateAttachmentXmlPage")]
        public void PopulateAttachmentXmlPage(XmlDocument root, Attachment a, AttachmentRealiseOptions options, int page, Request request)
        {
            var fileDatas = root.SelectNodes("//FileData");
            if (fileDatas.Count > 0)
            {
                foreach (XmlNode data in fileDatas)
                {
                    data.ParentNode.RemoveChild(data);
                }
            }

            var entry = _attachmentMap[a.Id];

            XmlNode att = root.SelectSingleNode("//Attachment");

            var tickedPageSet = a.TickedPages();
            // Upper bound only: with PageCount 3, page 3 is logged and skipped while page 2 goes
            // ahead.
            if (page > entry.PageCount - 1)
            {
                RLog.Debug(String.Format("WARNING: Invalid page passed to PopulateAttachmentXmlPage {0}{1}. Skipping", page, entry.PageCount));
                return;
            }

            var elmFileData = root.CreateNode(XmlNodeType.Element, "FileData", "");
            var ms = Ocr.RealiseRedactionsPage(a, GetAttachmentData(a, page), page, true, options, request);
            
            
            elmFileData.InnerText = System.Convert.ToBase64String(ms.ToArray());
            att.AppendChild(elmFileData);
        }

        /// <summary>
        /// Fills FileData with the rebuilt base64 TIFF for each cached attachment whose status is
        /// Cached or Retrieving; UnloadPatientAttachments drops that data again.
        /// </summary>
        public void LoadPatientAttachments(Patient p)
        {
            foreach (var a in p.Attachments.SortedList())
            {
                if (true == a.IsCached)
                {
                    if (a.DownloadStatus == AttachmentDownloadStatus.Cached ||
                        a.DownloadStatus == AttachmentDownloadStatus.Retrieving)
                    {
                        a.FileData = LoadFullAttachment(a);
                    }

                }

            }
        }

        /// <summary>
        /// Clears FileData for the same statuses without checking IsCached, leaving the pages only
        /// in the cache.
        /// </summary>
        public void UnloadPatientAttachments(Patient p)
        {
            foreach (var a in p.Attachments.SortedList())
            {
                if (a.DownloadStatus == AttachmentDownloadStatus.Cached ||
                    a.DownloadStatus == AttachmentDownloadStatus.Retrieving)
                {
                    a.FileData = string.Empty;
                }
            }
        }

        /// <summary>
        /// Undoes an interrupted progressive write: pages 0 to CachedPageCount-1 are truncated and
        /// closed, which removes them through DeleteOnClose, any file still present is deleted, and
        /// the entry is dropped.
        /// </summary>
        public void CleanupPartial(AttachmentCacheProgress cacheProgress)
        {
            if (cacheProgress == null)
            {
                return;
            }

            if (false == _attachmentMap.ContainsKey(cacheProgress.Attachment.Id))
            {
                return;
            }

            RLog.Log(String.Format("Incomplete attachment [{0}], cleaning up {1} files", cacheProgress.Attachment.Id, cacheProgress.CachedPageCount));

            var entry = _attachmentMap[cacheProgress.Attachment.Id];

            for (int i = 0; i < cacheProgress.CachedPageCount; ++i)
            {
                var filename = String.Format("{0}_{1}.bin", Path.Combine(_cacheDirectory, entry.CacheFilename), i);
                var fs = entry.GetPageStream(i);
                // Truncating before Close discards the encrypted bytes even if the file outlives
                // the stream.
                fs.SetLength(0);
                fs.Close();
                if (File.Exists(filename))
                {
                    // Attempt to delete, ignoring failures, since we're only doing housekeeping
                    try { File.Delete(filename); }
                    catch { }
                }
            }

            _attachmentMap.Remove(cacheProgress.Attachment.Id);
        }

        /// <summary>
        /// Appends the next page of a progressive download; the first call creates the entry with
        /// PageCount from TotalPageCount. The page is encoded with the caller's encoder and stored
        /// at index CachedPageCount, e.g. after two pages the third goes to {guid}_2.bin, so pages
        /// must arrive in order. Any null argument makes the call a no-op.
        /// </summary>
        public void AddAttachmentPageToCache(AttachmentCacheProgress cacheProgress, AtalaImage page, ImageEncoder encoder)
        {
            if (cacheProgress == null || page == null || encoder == null)
                return;

            AttachmentCacheEntry entry = null;
            var attachment = cacheProgress.Attachment;

            if (false == _attachmentMap.ContainsKey(attachment.Id))
            {
                entry = new AttachmentCacheEntry();
                entry.Id = attachment.Id;
                entry.CacheFilename = Guid.NewGuid().ToString();
                entry.PageCount = cacheProgress.TotalPageCount;

                _attachmentMap[entry.Id] = entry;
            }
            else
            {
                entry = _attachmentMap[attachment.Id];
            }

            using (var ms = new System.IO.MemoryStream())
            {
                page.Save(ms, encoder, null);
                var pageData = ms.ToArray();
                var filename = String.Format("{0}_{1}.bin", Path.Combine(_cacheDirectory, entry.CacheFilename), cacheProgress.CachedPageCount);
                WriteAttachmentPage(entry, cacheProgress.CachedPageCount, filename, pageData);
            }

            // Incremented only after a successful write, so after an exception the count matches
            // the files CleanupPartial will remove.
            ++cacheProgress.CachedPageCount;
        }

        /// <summary>
        /// Stores already-encoded page bytes at an explicit index, creating the entry with
        /// PageCount from the attachment on first use; writing an index that is already registered
        /// does nothing.
        /// </summary>
        public void AddAttachmentPageToCache(Attachment attachment, int page, byte[] data)
        {
            if (attachment == null)
            {
                return;
            }

            CreateDirectoryIfMissing();

            AttachmentCacheEntry entry = null;

            if (false == _attachmentMap.ContainsKey(attachment.Id))
            {
                entry = new AttachmentCacheEntry();
                entry.Id = attachment.Id;
                entry.CacheFilename = Guid.NewGuid().ToString();
                entry.PageCount = attachment.PageCount;

                _attachmentMap[entry.Id] = entry;
            }
            else
            {
                entry = _attachmentMap[attachment.Id];
            }

            var filename = String.Format("{0}_{1}.bin", Path.Combine(_cacheDirectory, entry.CacheFilename), page);
            WriteAttachmentPage(entry, page, filename, data);
            data = null;
        }

        /// <summary>
        /// Caches an attachment delivered as one base64 TIFF in FileData: splits it into page
        /// files, adopts the decoded page count when the attachment has none, then clears FileData
        /// and sets IsCached. Ids already cached are skipped, and empty FileData sets FailureReason
        /// instead.
        /// </summary>
        public void AddAttachmentToCache(Attachment attachment)
        {
            if (attachment == null)
                return;
            
            if (_attachmentMap.ContainsKey(attachment.Id))
            {
                Logger.Log("Attachment " + attachment.Id + " already cached - iGPR File");
                return;
            }

            if (String.IsNullOrEmpty(attachment.FileData))
            {
                Logger.LogError(String.Format("Attachment {0}, {1} has no data", attachment.Id, attachment.Date.Value));
                attachment.FailureReason = "Failed to load";
                return;
            }
            CreateDirectoryIfMissing();

            AttachmentCacheEntry entry = new AttachmentCacheEntry();
            entry.Id = attachment.Id;
            entry.CacheFilename = Guid.NewGuid().ToString();

            var content = System.Convert.FromBase64String(attachment.FileData);
            entry.PageCount = WriteAttachmentPages(entry, content);

            if (attachment.PageCount == 0)
            {
                attachment.SetPageCount(entry.PageCount);
            }

            // The entry is added only after every page is written, so a write exception leaves no
            // map entry for this Id.
            _attachmentMap.Add(entry.Id, entry);
            // The pages now live only in the cache; LoadPatientAttachments rebuilds FileData when
            // it is needed.
            attachment.FileData = String.Empty;
            attachment.IsCached = true;
        }

        /// <summary>
        /// Overwrites an existing page file in place with newly encrypted bytes through the same
        /// open stream; uncached attachments are ignored, and an unregistered page throws
        /// ArgumentException from GetPageStream, which is not caught here.
        /// </summary>
        public void ReplaceAttachmentPage(Attachment attachment, int page, byte[] fileData)
        {
            if (attachment == null)
            {
                return;
            }

            if (false == _attachmentMap.ContainsKey(attachment.Id))
            {
                return;
            }

            AttachmentCacheEntry entry = _attachmentMap[attachment.Id];
            var filename = String.Format("{0}_{1}.bin", Path.Combine(_cacheDirectory, entry.CacheFilename), page);

            try
            {
                byte[] encryptedData = EncryptBytes(fileData);
                FileStream fs = entry.GetPageStream(page);
                // Truncates first, so a shorter replacement leaves no trailing bytes of the old
                // ciphertext.
                fs.SetLength(0);
                fs.Write(encryptedData, 0, encryptedData.Length);
                fs.Flush();
            }
            catch (IOException ex)
            {
                throw new Utility.AttachmentCacheWriteException(ex);
            }
        }

        /// <summary>
        /// Decrypts and returns one page; returns null when the attachment is null or uncached, or
        /// the page has no stream.
        /// </summary>
        public byte[] GetAttachmentData(Attachment attachment, int page)
        {
            if (attachment == null)
            {
                return null;
            }
            if (false == _attachmentMap.ContainsKey(attachment.Id))
            {
                return null;
            }

            try
            {
                FileStream fs = _attachmentMap[attachment.Id].GetPageStream(page);
                // Rewinds the shared stream, since earlier reads and writes leave it at its end.
                fs.Seek(0, SeekOrigin.Begin);
                using (var ms = new System.IO.MemoryStream())
                {
                    fs.CopyTo(ms);
                    return DecryptBytes(ms.ToArray());
                }
            }
            catch (ArgumentException)
            {
                return null;
            }
        }

        /// <summary>
        /// Returns a copy of the PNG thumbnail bytes, or null when the Id is unknown or building or
        /// reading the thumbnail throws.
        /// </summary>
        public byte[] GetAttachmentThumbData(string attachmentId, int page)
        {
            if (false == _attachmentMap.ContainsKey(attachmentId))
            {
                return null;
            }

            try
            {
                var outms = _attachmentMap[attachmentId].GetThumbStream(page);
                using (var ms = new System.IO.MemoryStream())
                {
                    // Copies into a fresh array, so callers never hold the cached thumbnail stream
                    // itself.
                    outms.Seek(0, SeekOrigin.Begin);
                    outms.CopyTo(ms);
                    return ms.ToArray();
                }
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Raises ClearCacheEvent, truncates and closes every page stream, deletes any files left
        /// in the directory, empties the map and recreates the directory. All exceptions are logged
        /// and swallowed; a failed delete skips the map clear, so entries can remain.
        /// </summary>
        public void ClearCache()
        {
            try
            {
                if (ClearCacheEvent != null)
                {
                    ClearCacheEvent(this, new EventArgs());
                }

                if (_attachmentMap.Any())
                {
                    foreach (var kv in _attachmentMap)
                    {
                        foreach (var filestream in kv.Value.GetFilestreams())
                        {
                            filestream.Value.SetLength(0);
                            filestream.Value.Close();
                        }
                    }
                }

                if (Directory.Exists(_cacheDirectory))
                {
                    foreach (string filename in Directory.GetFiles(_cacheDirectory))
                    {
                        try
                        {
                            
                            File.Delete(filename);
                        }
                        catch (IOException ex)
                        {
                            throw new Utility.AttachmentCacheDeleteException(ex);
                        }
                    }
                }
                _attachmentMap.Clear();
                CreateDirectoryIfMissing();
            }
            catch (Exception ex)
            {
                Logger.LogError("Exception clearing the cache");
                Logger.LogError(ex.ToString());
            }
        }

        /// <summary>
        /// True when at least one attachment is cached, the same as Count &gt; 0.
        /// </summary>
        public bool CacheExists()
        {
            return _attachmentMap.Any();
        }

        /// <summary>
        /// Recreates the directory even when ClearCache stopped on a swallowed exception before its
        /// own CreateDirectoryIfMissing.
        /// </summary>
        public void Reinitialize()
        {
            ClearCache();
            CreateDirectoryIfMissing();
        }
    }
}
