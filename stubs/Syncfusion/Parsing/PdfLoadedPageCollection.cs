// Stands in for Syncfusion.Pdf.Parsing.PdfLoadedPageCollection (Syncfusion Essential PDF): the pages of a
// loaded document, one PdfPageBase per page.
using System.Collections.Generic;

namespace Syncfusion.Pdf.Parsing
{
    public class PdfLoadedPageCollection
    {
        private readonly PdfSharp.Pdf.PdfDocument iDocument;
        private readonly Dictionary<int, PdfPageBase> iPages = new Dictionary<int, PdfPageBase>();

        internal PdfLoadedPageCollection(PdfSharp.Pdf.PdfDocument document)
        {
            iDocument = document;
        }

        public int Count => iDocument.PageCount;

        public PdfPageBase this[int index]
        {
            get
            {
                if (!iPages.TryGetValue(index, out PdfPageBase lPage))
                    iPages[index] = lPage = new PdfPageBase(iDocument.Pages[index]);
                return lPage;
            }
        }

        internal void CloseGraphics()
        {
            foreach (PdfPageBase lPage in iPages.Values)
                lPage.CloseGraphics();
        }
    }
}
