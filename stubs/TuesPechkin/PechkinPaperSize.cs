// Stands in for TuesPechkin.PechkinPaperSize (TuesPechkin, the .NET wrapper of wkhtmltopdf).
// Values are those of System.Drawing.Printing.PaperKind, which callers cast from.
namespace TuesPechkin
{
    public enum PechkinPaperSize
    {
        A4 = 9
    }
}
