// Stands in for Syncfusion.Pdf.Graphics.PdfStringFormat and PdfTextAlignment (Syncfusion Essential PDF).
namespace Syncfusion.Pdf.Graphics
{
    public enum PdfTextAlignment
    {
        Center
    }

    public class PdfStringFormat
    {
        public PdfStringFormat(PdfTextAlignment alignment)
        {
            Alignment = alignment;
        }

        public PdfTextAlignment Alignment { get; }
    }
}
