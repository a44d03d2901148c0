/*
 * Turns a request into encrypted payloads for a third party. EncryptGeneric renders the report and
 * RSA-encrypts it whole with the request's key. Encrypt builds one or two PDFs, wraps each in a
 * file element, encrypts each through EncryptXml and assembles a SAR document around the results.
 * EncryptXml loads the certificate via GetCert and hands the document to EncryptXmlElement, which
 * encrypts the file element with a fresh AES-256 session key that is itself wrapped with the
 * certificate's RSA public key. Failures come back as Status values.
 */
using System;
using System.Text;
using System.Xml;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;

using ExtractCore.Utility;
using System.ComponentModel;

namespace App.WebService
{
    class ThirdPartyEncrypt
    {
        /// <summary>
        /// A rendered main file larger than this (2 MiB) triggers a separate front page, and on the
        /// XML path also adds the BigSAR marker.
        /// </summary>
        private const int KMaxSizeSinglePdf = 2 * 1024 * 1024;
        public const int KMaxSizePayload = 18350080;
        private Redacter _redacter;

        public ThirdPartyEncrypt(Redacter redacter)
        {
            _redacter = redacter;
        }

        /// <summary>
        /// Converts the request with ConvertXml and no stylesheet, then encrypts the bytes with
        /// Crypt.RsaEncrypt under aRequest.ThirdPartyKey. Attachment-cache exceptions are logged
        /// apart from other errors, but both return a status built from the exception.
        /// </summary>
        public Status EncryptGeneric(Request aRequest, out byte[] aEncryptedData, BackgroundWorker worker = null)
        {
            aEncryptedData = null;

            try
            {
                if (worker != null) worker.ReportProgress(1, "Generating report...");

                var report = new ReportRenderer(_redacter);
                byte[] pdf = null;

                var status = report.ConvertXml(aRequest, null, out pdf, worker);
                if (!status.IsSuccess())
                {
                    return status;
                }

                return Crypt.RsaEncrypt(aRequest.ThirdPartyKey, pdf, out aEncryptedData);
            }
            catch (App.Utility.AttachmentCacheException ace)
            {
                RLog.Log("AttachmentCacheException occurred during EncryptGeneric, likely cache mismatch");
                RLog.Log(ace.ToString());
                return new Status(ace);
            }
            catch (Exception ex)
            {
                RLog.Log("Unknown exception occurred during EncryptGeneric:");
                RLog.Log(ex.ToString());
                return new Status(ex);
            }
        }

        /// <summary>
        /// With aSendXml, the main file is the request converted through an XSLT stylesheet, and a
        /// front-page PDF is always rendered as a second file. Otherwise the main file is the full
        /// PDF, and a front page is rendered only when that PDF exceeds KMaxSizeSinglePdf.
        /// </summary>
        public Status Encrypt(Request aRequest, out string aEncryptedXml, BackgroundWorker worker = null, bool aSendXml = false)
        {
            aEncryptedXml = "";
            bool isSarFileBig = false;

            if (worker != null) worker.ReportProgress(1, "Generating report...");

            var report = new ReportRenderer(_redacter);
            
            byte[] pdf = null;
            
            if (aSendXml)
            {
                var xslt = @"\\fileserver.example\Shared\Repository\XSLT\niche.xsl";

                var status = report.ConvertXml(aRequest, xslt, out pdf, worker);
                if (!status.IsSuccess()) return status;
                // isSarFileBig is set only on this path and later adds the BigSAR element.
                if (pdf.Length > KMaxSizeSinglePdf)
                    isSarFileBig = true;
            }
            else
            {
                var status = report.RenderRequest(aRequest, ReportRenderer.RenderFormat.PDF, false, out pdf, worker);
                if (!status.IsSuccess()) return status;
            }

            byte[] pdf2 = null;
            
            if (worker != null) worker.ReportProgress(2, "Generating separate frontpage");

            // A 3 MiB rendered PDF exceeds the 2 MiB limit, so a second PDF is rendered with the
            // front-page flag set. A 1 MiB PDF on the PDF path gets no second file, and pdf2 stays
            // null.
            if (pdf.Length > KMaxSizeSinglePdf || aSendXml)
            {
                var status = report.RenderRequest(aRequest, ReportRenderer.RenderFormat.PDF, true, out pdf2, worker);
                if (!status.IsSuccess()) return status;
            }

            if (worker != null) worker.ReportProgress(3, "Building XML");

            StringBuilder xmlData = new StringBuilder();

            // Each payload is base64 text inside a single file element, because EncryptXmlElement
            // encrypts the first element named file.
            xmlData.AppendLine("<file>");
            xmlData.AppendLine(Convert.ToBase64String(pdf));
            xmlData.AppendLine("</file>");

            string encryptedFile;
            Status status0 = EncryptXml(aRequest, xmlData.ToString(), out encryptedFile);
            if (!status0.IsSuccess()) return status0;

            string encryptedFile2 = "";
            if (pdf2 != null)
            {
                StringBuilder xmlData2 = new StringBuilder();

                xmlData2.AppendLine("<file>");
                xmlData2.AppendLine(Convert.ToBase64String(pdf2));
                xmlData2.AppendLine("</file>");

                Status status1 = EncryptXml(aRequest, xmlData2.ToString(), out encryptedFile2);
                if (!status1.IsSuccess()) return status1;

                // An encrypted front page that is blank after trimming is treated as a PDF
                // generation failure.
                if (string.IsNullOrEmpty(encryptedFile2.Trim()))
                    return new StatusApp(Status.Results.Error, StatusApp.Codes.Pdf_Failure_GenerationFailed);
            }

            StringBuilder sb = new StringBuilder();

            // SmartReport requests get a marker element placed before the SAR element.
            if (aRequest.Type == Request.Types.SmartReport)
            {
                sb.AppendLine("<SmartReport />");
            }

            sb.AppendLine("<SAR>");

            // On the XML path the front page comes first under an upper-case ID attribute, then
            // the XML file, and a missing front page fails. On the PDF path, a filetype element
            // carrying both id and ID is followed by the front page, which is an empty line when
            // none was rendered, and then the main file.
            if (aSendXml)
            {
                if (isSarFileBig)
                {
                    sb.AppendLine("<BigSAR ID=\"Y\" />");
                }

                if (string.IsNullOrEmpty(encryptedFile2))
                    return new StatusApp(Status.Results.Error, StatusApp.Codes.Pdf_Failure_GenerationFailed);
    
                sb.AppendLine("<filetype ID=\"PDF\" />");
                sb.AppendLine(encryptedFile2);
                sb.AppendLine("<filetype ID=\"XML\" />");
                sb.AppendLine(encryptedFile);
            }
            else
            {
                sb.AppendLine("<filetype id=\"PDF\" ID=\"PDF\" />");
                sb.AppendLine(encryptedFile2);
                sb.AppendLine(encryptedFile);
            }
            sb.AppendLine("</SAR>");

            aEncryptedXml = sb.ToString();

            sb.Clear();

            return new Status(Status.Results.Success, Status.Codes.Success);
        }

        /// <summary>
        /// Encrypts a rejection reason: its XML form is UTF-8 encoded, base64-wrapped in a file
        /// element and passed to EncryptXml. The result is that single encrypted element, without
        /// the SAR wrapper.
        /// </summary>
        public Status Encrypt(Request aRequest, RejectionReason aReason, out string aEncryptedXml)
        {
            
            byte[] data = Encoding.UTF8.GetBytes(aReason.ToXml(0, ""));

            StringBuilder xmlData = new StringBuilder();

            xmlData.AppendLine("<file>");
            xmlData.AppendLine(Convert.ToBase64String(data));
            xmlData.AppendLine("</file>");

            return EncryptXml(aRequest, xmlData.ToString(), out aEncryptedXml);
        }
        
        /// <summary>
        /// Uses the certificate embedded in the application resources when ThirdPartyKey is the
        /// literal "ThirdPartyKey" or "0"; otherwise it base64-decodes the key and loads the
        /// certificate from those bytes. Bad base64 and unreadable certificates get their own app
        /// codes wrapping the exception. aCert is null whenever the status is not a success.
        /// </summary>
        protected Status GetCert(Request aRequest, out X509Certificate2 aCert)
        {
            Status status = new Status(Status.Results.Success, Status.Codes.Success);

            try
            {
                byte[] encoded = (aRequest.ThirdPartyKey == "ThirdPartyKey" || aRequest.ThirdPartyKey == "0") ? 
                                 App.Properties.Resources.Niche_Certificate : Convert.FromBase64String(aRequest.ThirdPartyKey);
                
                aCert = new X509Certificate2(encoded);
            }
            catch (FormatException ex)
            {
                aCert = null;
                status = new StatusApp(Status.Results.Error, StatusApp.Codes.Encryption_KeyInvalidBase64).Wrap(new Status(ex));
            }
            catch (CryptographicException ex)
            {
                aCert = null;
                status = new StatusApp(Status.Results.Error, StatusApp.Codes.Encryption_KeyInvalid).Wrap(new Status(ex));
            }
            catch (Exception ex)
            {
                aCert = null;
                return new Status(ex);
            }

            return status;
        }

        protected Status EncryptXml(Request aRequest, string aPlainXml, out string aEncryptedXml)
        {
            GC.Collect();

            aEncryptedXml = "";

            XmlDocument doc = new XmlDocument();
            
            try
            {
                // Whitespace is preserved, so the newlines around the base64 text pass through the
                // load unchanged.
                doc.PreserveWhitespace = true;
                doc.LoadXml(aPlainXml);
            }
            catch (Exception ex)
            {
                return new Status(ex);
            }

            X509Certificate2 cert = null;

            Status status = GetCert(aRequest, out cert);

            if (!status.IsSuccess()) return status;
            
            // The public key is used as an RSACryptoServiceProvider, and the finally block clears
            // it after the attempt whether or not encryption succeeded.
            RSACryptoServiceProvider aKey = cert.PublicKey.Key as RSACryptoServiceProvider;

            try
            {                
                EncryptXmlElement(doc, "EncryptedElement1", aKey);

                // After encryption the document holds EncryptedData in place of the file element,
                // and its InnerXml is the result.
                aEncryptedXml = doc.InnerXml;
            }
            catch (Exception ex)
            {
                return new Status(ex);
            }
            finally
            {
                aKey.Clear();
            }

            GC.Collect();

            return new Status(Status.Results.Success, Status.Codes.Success);
        }

        protected void EncryptXmlElement(XmlDocument Doc,
                                                string ElementToEncrypt,
                                                RSA aKey)
        {
            // Find the file element in the XmlDocument object.
            XmlElement elementToEncrypt = Doc.GetElementsByTagName("file")[0] as XmlElement;
            
            // Create a new instance of the EncryptedXml class 
            EncryptedXml eXml = new EncryptedXml();

            // Encrypt the element. 
            AesManaged sessionKey = new AesManaged() { KeySize = 0x100 };
            // Passing false encrypts the whole element, tags included, rather than only its
            // content; the session key is a new 256-bit AES key for each call.
            Byte[] encryptedElement = eXml.EncryptData(elementToEncrypt, sessionKey, false);

            // Construct an EncryptedData object and populate
            // it with the desired encryption information. 
            EncryptedData edElement = new EncryptedData();
            // Type is Element to match the whole-element encryption above, and the method URL
            // records AES-256 for the receiver.
            edElement.Type = EncryptedXml.XmlEncElementUrl;
            edElement.EncryptionMethod = new EncryptionMethod(EncryptedXml.XmlEncAES256Url);

            EncryptedKey ek = new EncryptedKey();
            ek.Recipient = "name:recipient-server.example-cert";
                                    
            // Passing true selects OAEP padding, which matches the RSA-OAEP method recorded on the
            // EncryptedKey.
            Byte[] encryptedKey = EncryptedXml.EncryptKey(sessionKey.Key, aKey, true);

            ek.CipherData = new CipherData(encryptedKey);

            ek.EncryptionMethod = new EncryptionMethod(EncryptedXml.XmlEncRSAOAEPUrl);

            edElement.KeyInfo.AddClause(new KeyInfoEncryptedKey(ek));

            ek.KeyInfo.AddClause(new KeyInfoName() { Value = "//sar:file" });

            edElement.CipherData.CipherValue = encryptedElement;

            // Passing false replaces the whole element rather than only its content, consistent
            // with how it was encrypted.
            EncryptedXml.ReplaceElement(elementToEncrypt, edElement, false);
        }
    }
}
