using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using App.Utility;

namespace App
{
    /// <summary>
    /// Temporary cache that stores rendered figures to disk to conserve memory
    /// </summary>
    /// <seealso cref="System.IDisposable" />
    public class RenderCache : IDisposable
    {
        internal List<RenderCacheEntry> Entries => _cacheEntries;

        /// <summary>
        /// Gets the filename.
        /// </summary>
        /// <value>
        /// The filename.
        /// </value>
        public string Filename => _filenameBase;

        /// <summary>
        /// Gets the key.
        /// </summary>
        /// <value>
        /// The key.
        /// </value>
        public string Key => _encryptionKey;

        private string _cacheDirectory = string.Empty;
        private List<RenderCacheEntry> _cacheEntries = new List<RenderCacheEntry>();
        private string _filenameBase = string.Empty;
        private string _encryptionKey = string.Empty;

        /// <summary>
        /// Internal entry to store chached.
        /// </summary>
        internal class RenderCacheEntry
        {
            public string Filename = string.Empty;
            public FileStream Stream;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RenderCache"/> class.
        /// </summary>
        public RenderCache()
        {
            // All instances share this directory. Constructing a cache deletes every file in it
            // that is not locked open.
            _cacheDirectory = Path.Combine(Path.GetTempPath(), "Niche", "talveVo", "RenderCache");
            _filenameBase = Guid.NewGuid().ToString();
            RNGCryptoServiceProvider cryptoProvider = new RNGCryptoServiceProvider();
            byte[] key = new byte[16];
            cryptoProvider.GetBytes(key);
            // The random 16-byte key is held only in memory and is used to encrypt every entry in
            // this cache.
            _encryptionKey = Helpers.ByteArrayToString(key);

            try
            {
                if (Directory.Exists(_cacheDirectory) == true)
                {
                    var files = Directory.GetFiles(_cacheDirectory);
                    foreach (var item in files)
                    {
                        File.Delete(item);
                    }
                }
                else
                {
                    Directory.CreateDirectory(_cacheDirectory);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Adds to cache.
        /// </summary>
        /// <param name="data">The data to store.</param>
        /// <returns>True if succesfully cached, false otherwise.</returns>
        public bool AddToCache(byte[] data)
        {
            try
            {
                // Entry names are the base GUID plus the running count, for example "<guid>_0.bin"
                // and then "<guid>_1.bin".
                var filename = string.Format("{0}_{1}", _filenameBase, _cacheEntries.Count);

                // Efficiently write to disk with a fixed buffer, use encryption because SSD can be recovered
                FileStream buffer = new FileStream(Path.Combine(_cacheDirectory, filename + ".bin"), FileMode.Create,
                    FileAccess.ReadWrite, FileShare.Read, 1024 / 2, FileOptions.DeleteOnClose | FileOptions.WriteThrough);
                var encryptedBytes = Helpers.Encrypt(data, Key);
                // The stream is left positioned at the end of the written data. A reader must seek
                // to the start before reading it back.
                buffer.Write(encryptedBytes, 0, encryptedBytes.Length);

                var entry = new RenderCacheEntry();
                entry.Filename = filename;
                entry.Stream = buffer;
                _cacheEntries.Add(entry);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Gets the total cached size.
        /// </summary>
        /// <returns></returns>
        public int GetTotalCacheSize()
        {
            // The total counts encrypted bytes. It is cast to int, so totals over 2 GB overflow.
            return (int)_cacheEntries.Sum((e) => e.Stream.Length);
        }

        /// <summary>
        /// Closes all the streams, automatically deletes the cache.
        /// </summary>
        public void Dispose()
        {
            foreach (var entry in _cacheEntries)
            {
                try
                {
                    // Closing the streams deletes the files. Errors are ignored so that every
                    // remaining entry still gets closed.
                    entry.Stream.Close();
                }
                catch { }
            }
            _cacheEntries.Clear();
        }
    }
}
