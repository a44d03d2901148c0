// Stands in for Syncfusion.Pdf.Parsing.PdfLoadedDocument (Syncfusion Essential PDF): an existing PDF opened
// (with its password, if it has one) by PDFsharp, to draw on, secure, compress and save, or to import pages from.
using System.IO;
using PdfSharp.Pdf.IO;
using Syncfusion.Pdf.Security;

namespace Syncfusion.Pdf.Parsing
{
    public class PdfLoadedDocument : PdfDocumentBase
    {
        private readonly byte[] iData;
        private readonly string iPassword;
        private PdfSharp.Pdf.PdfDocument iImportDocument;

        public PdfLoadedDocument(Stream file) : this(file, null)
        {
        }

        public PdfLoadedDocument(Stream file, string password)
        {
            MemoryStream lData = new MemoryStream();
            file.Position = 0;
            file.CopyTo(lData);
            iData = lData.ToArray();
            iPassword = password;
            iDocument = Open(PdfDocumentOpenMode.Modify);
            Pages = new PdfLoadedPageCollection(iDocument);
        }

        public PdfLoadedPageCollection Pages { get; }

        public PdfSecurity Security { get; } = new PdfSecurity();

        public PdfCompressionLevel Compression { get; set; }

        internal PdfSharp.Pdf.PdfDocument ImportDocument
        {
            get
            {
                if (iImportDocument == null)
                    iImportDocument = Open(PdfDocumentOpenMode.Import);
                return iImportDocument;
            }
        }

        private PdfSharp.Pdf.PdfDocument Open(PdfDocumentOpenMode mode)
        {
            MemoryStream lStream = new MemoryStream(iData);
            return string.IsNullOrEmpty(iPassword) ? PdfReader.Open(lStream, mode) : PdfReader.Open(lStream, iPassword, mode);
        }

        public void Save(Stream stream)
        {
            Prepare();
            iDocument.Save(stream, false);
        }

        public void Save(string fileName)
        {
            Prepare();
            iDocument.Save(fileName);
        }

        public void Close()
        {
            iDocument.Dispose();
            iImportDocument?.Dispose();
        }

        private void Prepare()
        {
            Pages.CloseGraphics();
            if (Compression == PdfCompressionLevel.Best)
            {
                iDocument.Options.CompressContentStreams = true;
                iDocument.Options.FlateEncodeMode = PdfSharp.Pdf.PdfFlateEncodeMode.BestCompression;
            }
            Security.ApplyTo(iDocument);
        }
    }
}
