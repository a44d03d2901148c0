// Stands in for TuesPechkin.ObjectSettings and its LoadSettings, WebSettings and HeaderSettings (TuesPechkin):
// the per-page wkhtmltopdf settings and the HTML to convert.
namespace TuesPechkin
{
    public class ObjectSettings
    {
        public LoadSettings LoadSettings { get; } = new LoadSettings();
        public WebSettings WebSettings { get; } = new WebSettings();
        public HeaderSettings HeaderSettings { get; } = new HeaderSettings();
        public bool IncludeInOutline { get; set; }
        public byte[] RawData { get; set; }
    }

    public class LoadSettings
    {
        public bool StopSlowScript { get; set; } = true;
    }

    public class WebSettings
    {
        public bool EnableJavascript { get; set; } = true;
        public bool LoadImages { get; set; } = true;
        public bool PrintBackground { get; set; } = true;
        public bool PrintMediaType { get; set; }
        public bool EnableIntelligentShrinking { get; set; } = true;
    }

    public class HeaderSettings
    {
        public string RightText { get; set; }
    }
}
