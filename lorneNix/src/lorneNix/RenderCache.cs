/*
 * Keeps encrypted byte blobs in temporary files that exist only while their streams are open. The
 * constructor picks a folder under the temp path, a GUID base name and a random 16-byte key.
 * AddToCache encrypts each blob with Program.EncryptData and writes it to a new file whose stream
 * stays open in the entry list. Dispose closes every stream, and DeleteOnClose then removes the
 * files.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.IO;

namespace lorneNix
{
    public class RenderCache : IDisposable
    {
        private string _cacheDirectory = string.Empty;
        private List<RenderCacheEntry> _cacheEntries = new List<RenderCacheEntry>();
        private string _filenameBase = string.Empty;
        private string _encryptionKey = string.Empty;

        public string Filename
        {
            get { return this._filenameBase; }
        }

        public string Key
        {
            get { return _encryptionKey; }
        }

        public RenderCache(string overrideFolder = "")
        {
            // Find the iGPR cache root folder
            _cacheDirectory = Path.Combine(Path.GetTempPath(), "Niche", "talveVo");

            // Then add a subfolder
            if (string.IsNullOrEmpty(overrideFolder))
                _cacheDirectory = Path.Combine(_cacheDirectory, "RenderCache");
            else
                _cacheDirectory = Path.Combine(_cacheDirectory, overrideFolder);

            // Create a new filename for all the cache files
            _filenameBase = System.Guid.NewGuid().ToString();
            // The 16 random bytes become a 32-character lowercase hex key; for example, bytes 0x0A
            // and 0xFF give "0aff".
            RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider();
            byte[] ba = new byte[16];
            rng.GetBytes(ba);
            _encryptionKey = ByteArrayToString(ba);

            // Create the cache directory
            try
            {
                if (!Directory.Exists(_cacheDirectory))
                    Directory.CreateDirectory(_cacheDirectory);
            }
            catch(Exception)
            { }
            
        }

        public bool AddToCache(byte[] data)
        {
            try
            {
                // Files are numbered by entry count, giving "<guid>_0", "<guid>_1" and so on.
                // After Dispose clears the list, numbering starts again at 0.
                string filename = string.Format("{0}_{1}", _filenameBase, _cacheEntries.Count);
                // DeleteOnClose deletes the file as soon as its stream closes, so the stream must
                // stay open in the entry. FileShare.Read lets other handles read it meanwhile, and
                // WriteThrough pushes writes to disk.
                FileStream fs = new FileStream(Path.Combine(this._cacheDirectory, filename + ".bin"), FileMode.Create, System.IO.FileAccess.ReadWrite, FileShare.Read, 512, FileOptions.WriteThrough | FileOptions.DeleteOnClose);
                byte[] outData = Program.EncryptData(data, this.Key);
                fs.Write(outData, 0, outData.Length);

                RenderCacheEntry rce = new RenderCacheEntry();
                rce.Filename = filename;
                rce.Stream = fs;
                // The entry is recorded only after encryption and the write succeed. Any exception
                // is reported as false instead.
                _cacheEntries.Add(rce);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public int GetTotalCacheSize()
        {
            // Sums the current lengths of the open streams, which hold encrypted data, and casts
            // the result to int.
            return (int)_cacheEntries.Sum(e => e.Stream.Length);
        }

        private class RenderCacheEntry
        {
            public string Filename = string.Empty;
            public FileStream Stream;
        }

        public void Dispose()
        {
            foreach(var entry in _cacheEntries)
            {
                try
                {
                    // Closing each stream deletes its file. Errors are ignored so that the
                    // remaining streams still close.
                    entry.Stream.Close();
                }
                catch
                { }
            }

            _cacheEntries.Clear();
        }

        public static string ByteArrayToString(byte[] ba)
        {
            // The capacity is set to two hex characters per byte, the exact output length.
            StringBuilder hex = new StringBuilder(ba.Length * 2);
            foreach (byte b in ba)
                hex.AppendFormat("{0:x2}", b);
            return hex.ToString();
        }

    }


}
