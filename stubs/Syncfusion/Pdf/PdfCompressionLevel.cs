// Stands in for Syncfusion.Pdf.PdfCompressionLevel (Syncfusion Essential PDF).
namespace Syncfusion.Pdf
{
    public enum PdfCompressionLevel
    {
        Best
    }
}
