// Stands in for TuesPechkin.GlobalSettings (TuesPechkin): the document-wide wkhtmltopdf settings.
namespace TuesPechkin
{
    public class GlobalSettings
    {
        public PechkinPaperSize PaperSize { get; set; } = PechkinPaperSize.A4;
        public bool UseCompression { get; set; } = true;
        public string DocumentTitle { get; set; }
    }
}
