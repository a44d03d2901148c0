using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using App;
using Xunit;

namespace Tests.Shell
{
    /// <summary>
    /// Crypt keeps the settings that are imported from the legacy file, the practice's uploads and
    /// downloads (keyed by the practice key) and the reports for third parties.
    /// </summary>
    public class CryptTests
    {
        [Fact]
        public void LegacyConfigFileReadsBackWithTheUserKeyOnly()
        {
            var key = new byte[32];
            new Random(7).NextBytes(key);
            var xml = "<Config><Trip><Server>https://127.0.0.1/</Server><PracticeId>A81001</PracticeId></Trip></Config>";
            byte[] encrypted;
            Assert.True(Crypt.AesEncrypt(key, Encoding.UTF8.GetBytes(xml), out encrypted).IsSuccess());
            var path = Path.GetTempFileName();
            try
            {
                File.WriteAllBytes(path, encrypted);

                var doc = Config.LoadDirect(path, key);

                Assert.Equal("https://127.0.0.1/", Config.GetStringFromXml("Trip.Server", doc));
                Assert.Equal("A81001", Config.GetStringFromXml("Trip.PracticeId", doc));

                var otherKey = Enumerable.Reverse(key).ToArray();
                Assert.ThrowsAny<Exception>(() => Config.LoadDirect(path, otherKey));
            }
            finally
            {
                File.Delete(path);
            }
        }

        /// <summary>
        /// Request reads a download with the practice key in lower case, then in upper case, so
        /// the key's case matters.
        /// </summary>
        [Fact]
        public void PracticeKeyDecryptsOnlyInTheCaseItEncryptedWith()
        {
            var data = Encoding.UTF8.GetBytes("<Request><Id>1</Id></Request>");
            byte[] encrypted, decrypted;
            Crypt.AesEncrypt("0A1B2C3D", data, out encrypted);

            Assert.False(Crypt.AesDecrypt("0a1b2c3d", encrypted, out decrypted).IsSuccess());
            Assert.True(Crypt.AesDecrypt("0A1B2C3D", encrypted, out decrypted).IsSuccess());
            Assert.Equal(data, decrypted);
        }

        [Theory]
        [InlineData(0, Status.Codes.AES256_Failure_InputTooSmall)]
        [InlineData(40, Status.Codes.AES256_Failure_InputWrongLength)]
        public void ShortOrRaggedCipherTextFails(int length, Status.Codes code)
        {
            byte[] decrypted;

            var status = Crypt.AesDecrypt("key", new byte[length], out decrypted);

            Assert.Equal(code, status.Code);
            Assert.Null(decrypted);
        }

        [Fact]
        public void ThirdPartyReportDecryptsWithTheThirdPartysPrivateKey()
        {
            using (var rsa = new RSACryptoServiceProvider(2048))
            {
                var report = new byte[1000];
                new Random(3).NextBytes(report);
                byte[] encrypted;

                Assert.True(Crypt.RsaEncrypt(rsa.ToXmlString(false), report, out encrypted).IsSuccess());

                var decrypted = Enumerable.Range(0, encrypted.Length / 256)
                    .SelectMany(i => rsa.Decrypt(encrypted.Skip(i * 256).Take(256).ToArray(), false))
                    .ToArray();
                Assert.Equal(report, decrypted);
            }
        }

        [Theory]
        [InlineData("0", true)]
        [InlineData("ThirdPartyKey", true)]
        [InlineData("not base64!", false)]
        public void ThirdPartyPlaceholderKeysUseTheShippedCertificate(string key, bool succeeds)
        {
            byte[] encrypted;

            var status = Crypt.RsaEncrypt(key, new byte[300], out encrypted);

            Assert.Equal(succeeds, status.IsSuccess());
            if (succeeds)
                Assert.Equal(512, encrypted.Length);
            else
                Assert.Equal((Status.Codes)StatusApp.Codes.Encryption_KeyInvalidBase64, status.Code);
        }
    }
}
