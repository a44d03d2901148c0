using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace App
{
    /// <summary>
    /// AES-256 for settings, the page cache and request uploads, and RSA for third-party reports.
    /// AES output is the random 16-byte IV followed by the CBC/PKCS7 cipher text; a string password
    /// is turned into the key with SHA256 of its UTF-16 bytes.
    /// </summary>
    public static class Crypt
    {
        private const int KBlockSize = 16;

        private static byte[] KeyFromPassword(string aPassword)
        {
            return SHA256.Create().ComputeHash(new UnicodeEncoding().GetBytes(aPassword));
        }

        public static Status AesEncrypt(string aPassword, byte[] aData, out byte[] aEncrypted)
        {
            return AesEncrypt(KeyFromPassword(aPassword ?? ""), aData, out aEncrypted);
        }

        public static Status AesDecrypt(string aPassword, byte[] aData, out byte[] aDecrypted)
        {
            return AesDecrypt(KeyFromPassword(aPassword ?? ""), aData, out aDecrypted);
        }

        public static Status AesEncrypt(byte[] aKey, byte[] aData, out byte[] aEncrypted)
        {
            aEncrypted = null;
            try
            {
                using (var aes = new AesCryptoServiceProvider { Key = aKey, Mode = CipherMode.CBC, Padding = PaddingMode.PKCS7 })
                {
                    aes.GenerateIV();
                    using (var ms = new MemoryStream())
                    {
                        ms.Write(aes.IV, 0, aes.IV.Length);
                        using (var cs = new CryptoStream(ms, aes.CreateEncryptor(), CryptoStreamMode.Write))
                        {
                            cs.Write(aData, 0, aData.Length);
                        }
                        aEncrypted = ms.ToArray();
                    }
                }
                return Status.SuccessStatus();
            }
            catch (Exception ex)
            {
                return new Status(ex);
            }
        }

        public static Status AesDecrypt(byte[] aKey, byte[] aData, out byte[] aDecrypted)
        {
            aDecrypted = null;
            if (aData == null || aData.Length < 2 * KBlockSize)
            {
                return new Status(Status.Results.Failure, Status.Codes.AES256_Failure_InputTooSmall);
            }
            if (aData.Length % KBlockSize != 0)
            {
                return new Status(Status.Results.Failure, Status.Codes.AES256_Failure_InputWrongLength);
            }
            try
            {
                using (var aes = new AesCryptoServiceProvider { Key = aKey, IV = aData.Take(KBlockSize).ToArray(), Mode = CipherMode.CBC, Padding = PaddingMode.PKCS7 })
                using (var ms = new MemoryStream())
                {
                    using (var cs = new CryptoStream(ms, aes.CreateDecryptor(), CryptoStreamMode.Write))
                    {
                        cs.Write(aData, KBlockSize, aData.Length - KBlockSize);
                    }
                    aDecrypted = ms.ToArray();
                }
                return Status.SuccessStatus();
            }
            catch (Exception ex)
            {
                return new Status(ex);
            }
        }

        /// <summary>
        /// Encrypts the bytes with the RSA public key of aKey (PKCS#1 v1.5, block by block). aKey is
        /// a base64 X.509 certificate; as in ThirdPartyEncrypt.GetCert, the placeholders
        /// "ThirdPartyKey" and "0" stand for the certificate shipped in the resources.
        /// </summary>
        public static Status RsaEncrypt(string aKey, byte[] aData, out byte[] aEncrypted)
        {
            aEncrypted = null;
            try
            {
                byte[] encoded = (aKey == "ThirdPartyKey" || aKey == "0") ? Properties.Resources.Niche_Certificate : Convert.FromBase64String(aKey);

                using (var rsa = new X509Certificate2(encoded).GetRSAPublicKey())
                using (var ms = new MemoryStream())
                {
                    int blockSize = rsa.KeySize / 8 - 11;
                    for (int offset = 0; offset < aData.Length; offset += blockSize)
                    {
                        var block = new byte[Math.Min(blockSize, aData.Length - offset)];
                        Buffer.BlockCopy(aData, offset, block, 0, block.Length);
                        var enc = rsa.Encrypt(block, RSAEncryptionPadding.Pkcs1);
                        ms.Write(enc, 0, enc.Length);
                    }
                    aEncrypted = ms.ToArray();
                }
                return Status.SuccessStatus();
            }
            catch (FormatException ex)
            {
                return new StatusApp(Status.Results.Error, StatusApp.Codes.Encryption_KeyInvalidBase64).Wrap(new Status(ex));
            }
            catch (CryptographicException ex)
            {
                return new StatusApp(Status.Results.Error, StatusApp.Codes.Encryption_KeyInvalid).Wrap(new Status(ex));
            }
            catch (Exception ex)
            {
                return new Status(ex);
            }
        }
    }
}
