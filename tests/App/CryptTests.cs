using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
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
        /// EMIS PCS's EmisConfig.ini (in the system folder: the root under Mono) names its section
        /// in "Current="; the server is the IP of that section, also after a blank line.
        /// </summary>
        [Fact]
        public void PcsServerIsTheIpOfTheSectionThatCurrentNames()
        {
            var path = Environment.GetFolderPath(Environment.SpecialFolder.SystemX86) + @"\EmisConfig.ini";
            File.WriteAllText(path, "\r\n[Backup]\r\nIP=BACKUPSERVER\r\n[General]\r\nCurrent=Main\r\n[Main]\r\nIP=MAINSERVER\r\n");
            try
            {
                Assert.Equal("MAINSERVER", Config.PcsGetServer());
                Assert.Equal("MAINSERVER", TripThread.PcsGetServer());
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

        /// <summary>
        /// A third party's certificate with its private key (RSA 1024, PKCS#12, password "test"),
        /// made for this test.
        /// </summary>
        private const string ThirdPartyPfx =
            "MIIGDQIBAzCCBdcGCSqGSIb3DQEHAaCCBcgEggXEMIIFwDCCAr8GCSqGSIb3DQEHBqCCArAwggKsAgEAMIICpQYJKoZIhvcN"
            + "AQcBMBwGCiqGSIb3DQEMAQMwDgQIMApIgHdDOjMCAggAgIICeLlcJ/NZIcinpJyoL/p+srY5iUu8J39bcjidooXKXYCiUJtJ"
            + "K+H9lvIYYlZpBY76HLg64+WD+jzKauFBmhUkKmBwWkCCd4YqJ8VaK6rtAokmxy8r/UUZn0va/fOy6HDYNCZZ1ZtUe4MSE8f8"
            + "CqAQEeABWoS4oWdvsN6JpAOAWzVUtXZuho8kgzr6zcyMOToZ8r45oJAo4uDMnF+RgVB9WSkVQNpaxopO2r4E/ZhS773+zV4N"
            + "gy4vWTY+hxStruLGj+JxcBR3l5/0w58L4xytXZ66v82ACGH5pC4eMbVj+4dvN5ekScCrdmFF/bjqgtxITZvcK1QTcWJhyw9x"
            + "iCvijZ3JzhAcSmzWSNANIlbuSjSZAJN3yf0ON/jm0XQ08VMUEFSgSNugfNDVpruJtC+Gx0dpKlJPa2PZugkmrOUqdYa5zRVv"
            + "wjtiQKcg97hF6il+uOCn93hpJ3hUWYx2eHvU9uWv/gIAivdd6FhenX53c/frkPoBcrkksCalBHtkj1V/ULCMDg6TKhpmZel8"
            + "pmfnkOZ2cM1ImIlZGOR5b/MZURLZbPXrpp7AZtlkaQgpEMPREAoqwBTNSeC8N4f3I1GwSGOofPxqp5i5s185VdzNEbP5U4l+"
            + "pKFQxEy8xr51moyO+1ZptJSqL08W8mhRdocFD53enBTQXQndhM7pTksj/qGK6eer/zQntTLiXPC7N7CFWgCEPrR9b+FAmr15"
            + "mD6XdrHPL1GmZ5dY4/pHrLbkd1n/MBwGOTv35Hc0X+NL0cvf7/4PPGrjOprFUxkzYpFqXUCTc/Cwv/IwwcHpaNe6RrvAbjeW"
            + "Ml3VtWEd506JGmEmQZa2Pqc6ZxJHMIIC+QYJKoZIhvcNAQcBoIIC6gSCAuYwggLiMIIC3gYLKoZIhvcNAQwKAQKgggKmMIIC"
            + "ojAcBgoqhkiG9w0BDAEDMA4ECMQJ/8t8e0ahAgIIAASCAoCt6RSh8DKgHOmXUPC2kAgvvR4CXaDM17x0OKKRJAQhtQEoPNtg"
            + "VSqdVcDM/7gv0tlk38IOr7CobCR0J5zk8rNBCnB4SiB37+e4gKgBkPza2JOmJazrIM/GADWWNSiFRlE0r4mnYZy8eTQ7Ytvp"
            + "orUcoFKb+B6Eh9mCtyMNo/RQCK35oPyD6QkeV6WXCFWMEzbAV6BE0YE32JpH1oSa0agkNrDB/gzVrYMpDrkJ2UbGsDYm+IM3"
            + "Y+zROVKSooD//tJB7pvhFHCuMAKSxGbkOOHr+lNnGbwEXeeUbQXOAVjkHz99qSUgQEvUKqFy4+FgvI9fUevTC4bcneQcTxaz"
            + "E7grum6NPS2/Leq5bQrbiVTE/7psfcwsWokXuFi34aP/TmEjSlm/CWm7+i+96CM/ckD7ncUkoydERFMk+xc/lDZWgbnT0uYx"
            + "UpQfaaC582ja0Kem8/HUzndGmKbtJ4w9yxtO6ewUx/0Oc24fs2Pmd4Dk6pbn1qgRsVUaqlc3KcnuiHwRKQCdH0zTHZqw/XO+"
            + "djbIzXsHNgKmSkxULEaFcZWJRKNcjhETomb7c84Xq/WFR0/gyaAlh4N2CTjeQXH0Byui0TtrYWLuu31rbCv3j39DeXb8stZV"
            + "ygnDmELDGg0u3uC1DSf/FCyRVAnQolqLoMwq/H/co9EIelQ6zhegCntZSY4QkjPf3qex3G0mHQHoXURh+5mZWj4ZGXjr/RvB"
            + "GY6sPMKLcCarEFpGxmBQftQmQwDQYWkZzn+MnyY4Q5aAT88fTJavcFK+K6Mr/Ubcnqg+tUeexlwtVv9xRX8/90BttzOLag+/"
            + "pXblogm9TWaKqL69oHT4D3ARBTOOUfS5OVLHMSUwIwYJKoZIhvcNAQkVMRYEFELvu8OtTb6pr98cB79pudQCnnW7MC0wITAJ"
            + "BgUrDgMCGgUABBT0paW4i+W/aHv1rzpY6QncbTRtawQIF2QZbkEK1aM=";

        [Fact]
        public void ThirdPartyReportDecryptsWithTheThirdPartysPrivateKey()
        {
            var pfx = new X509Certificate2(Convert.FromBase64String(ThirdPartyPfx), "test");
            var report = new byte[1000];
            new Random(3).NextBytes(report);
            byte[] encrypted;

            Assert.True(Crypt.RsaEncrypt(Convert.ToBase64String(pfx.Export(X509ContentType.Cert)), report, out encrypted).IsSuccess());

            using (var rsa = pfx.GetRSAPrivateKey())
            {
                var decrypted = Enumerable.Range(0, encrypted.Length / 128)
                    .SelectMany(i => rsa.Decrypt(encrypted.Skip(i * 128).Take(128).ToArray(), RSAEncryptionPadding.Pkcs1))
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
