using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using CefSharp.JavascriptBinding;

namespace App.Utility
{
    /// <summary>
    /// Small shared helpers: hex keys, the stream encryption of cache and .igpr files, embedded
    /// resources and byte comparisons.
    /// </summary>
    public static class Helpers
    {
        /// <summary>
        /// Two lowercase hex digits per byte, so {0x0A, 0xFF} gives "0aff" (as lorneNix's RenderCache).
        /// </summary>
        public static string ByteArrayToString(byte[] ba)
        {
            StringBuilder hex = new StringBuilder(ba.Length * 2);
            foreach (byte b in ba)
                hex.AppendFormat("{0:x2}", b);
            return hex.ToString();
        }

        /// <summary>
        /// AES (Rijndael, CBC, PKCS7) with the key SHA256(UTF-16 password) and the first 16 bytes of
        /// that hash as IV: the scheme lorneNix's EncryptData/Decrypt use, so lorneNix reads what
        /// RenderCache writes.
        /// </summary>
        private static ICryptoTransform CreateTransform(string password, bool encrypt)
        {
            byte[] passBytes = SHA256.Create().ComputeHash(new UnicodeEncoding().GetBytes(password));
            byte[] saltBytes = passBytes.Take(16).ToArray();

            RijndaelManaged aes = new RijndaelManaged();
            return encrypt ? aes.CreateEncryptor(passBytes, saltBytes) : aes.CreateDecryptor(passBytes, saltBytes);
        }

        public static byte[] Encrypt(byte[] data, string password)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                using (CryptoStream cs = new CryptoStream(ms, CreateTransform(password, true), CryptoStreamMode.Write))
                {
                    cs.Write(data, 0, data.Length);
                }
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Encrypts what is written to it into aInner. Closing it writes the last block and closes
        /// aInner.
        /// </summary>
        public static Stream GetEncryptionStream(string password, Stream aInner)
        {
            return new CryptoStream(aInner, CreateTransform(password, true), CryptoStreamMode.Write);
        }

        /// <summary>
        /// Decrypts what is read from aInner.
        /// </summary>
        public static Stream GetDecryptionStream(string password, Stream aInner)
        {
            return new CryptoStream(aInner, CreateTransform(password, false), CryptoStreamMode.Read);
        }

        /// <summary>
        /// 3 when the bytes start with the UTF-8 byte order mark EF BB BF, else 0.
        /// </summary>
        public static int GetUTF8BOMOffset(byte[] data)
        {
            if (data != null && data.Length >= 3 && data[0] == 0xEF && data[1] == 0xBB && data[2] == 0xBF)
                return 3;
            return 0;
        }

        /// <summary>
        /// True when aPattern stands in aData at aOffset.
        /// </summary>
        public static bool FastMemCmp(byte[] aData, byte[] aPattern, int aOffset)
        {
            if (aData == null || aPattern == null || aOffset < 0 || aData.Length - aOffset < aPattern.Length)
                return false;
            for (int i = 0; i < aPattern.Length; i++)
            {
                if (aData[aOffset + i] != aPattern[i])
                    return false;
            }
            return true;
        }

        /// <summary>
        /// A readable stream, at its start, of the string's UTF-8 bytes.
        /// </summary>
        public static Stream StreamFromString(string aValue)
        {
            return new MemoryStream(Encoding.UTF8.GetBytes(aValue ?? ""));
        }

        /// <summary>
        /// The manifest resource of this program whose name is aName or ends with "." + aName, or
        /// null.
        /// </summary>
        private static string FindEmbeddedResource(string aName)
        {
            var names = Assembly.GetExecutingAssembly().GetManifestResourceNames();
            return names.FirstOrDefault(n => n == aName)
                ?? names.FirstOrDefault(n => n.EndsWith("." + aName, StringComparison.OrdinalIgnoreCase));
        }

        public static bool EmbeddedResourceExists(string aName)
        {
            return FindEmbeddedResource(aName) != null;
        }

        public static Stream GetEmbeddedResourceStream(string aName)
        {
            var name = FindEmbeddedResource(aName);
            return name == null ? null : Assembly.GetExecutingAssembly().GetManifestResourceStream(name);
        }

        public static string GetEmbeddedStringResource(string aName)
        {
            using (var stream = GetEmbeddedResourceStream(aName))
            {
                if (stream == null)
                    return null;
                using (var reader = new StreamReader(stream, Encoding.UTF8, true))
                {
                    return reader.ReadToEnd();
                }
            }
        }

        /// <summary>
        /// Keeps the .NET member names for the page script (the pages call main.GetReports, not
        /// main.getReports).
        /// </summary>
        public class LegacyNameConverter : IJavascriptNameConverter
        {
            public string ConvertToJavascript(MemberInfo memberInfo)
            {
                return memberInfo.Name;
            }

            public string ConvertReturnedObjectPropertyAndFieldToNameJavascript(MemberInfo memberInfo)
            {
                return memberInfo.Name;
            }
        }
    }
}
