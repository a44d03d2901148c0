// Stands in for Syncfusion.Pdf.Security.PdfSecurity and its enums (Syncfusion Essential PDF): the passwords
// and cipher a document is saved with, applied through PDFsharp's security handler.
namespace Syncfusion.Pdf.Security
{
    public enum PdfEncryptionAlgorithm
    {
        AES
    }

    public enum PdfEncryptionKeySize
    {
        Key256BitRevision6
    }

    public class PdfSecurity
    {
        public PdfEncryptionAlgorithm Algorithm { get; set; }
        public PdfEncryptionKeySize KeySize { get; set; }
        public string OwnerPassword { get; set; }
        public string UserPassword { get; set; }

        internal void ApplyTo(PdfSharp.Pdf.PdfDocument document)
        {
            if (string.IsNullOrEmpty(OwnerPassword) && string.IsNullOrEmpty(UserPassword))
                return;

            document.SecuritySettings.OwnerPassword = OwnerPassword;
            document.SecuritySettings.UserPassword = UserPassword;
            // AES with a 256-bit key, revision 6, is PDFsharp's version 5 handler.
            document.SecurityHandler.SetEncryptionToV5();
        }
    }
}
