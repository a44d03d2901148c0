// Font source for PDFsharp (which backs the Syncfusion and Atalasoft PDF stand-ins) where the platform has
// none it can use, as on Linux: every family maps to DejaVu Sans from Debian's fonts-dejavu-core.
// Internal, so that another stand-in can link this same file.
using System.IO;
using PdfSharp.Fonts;

namespace StandIn.Fonts
{
    internal class DejaVuFontResolver : IFontResolver
    {
        private const string FOLDER = "/usr/share/fonts/truetype/dejavu";
        private static readonly object iLock = new object();

        public static void Register()
        {
            lock (iLock)
            {
                if (GlobalFontSettings.FallbackFontResolver == null)
                    GlobalFontSettings.FallbackFontResolver = new DejaVuFontResolver();
            }
        }

        public FontResolverInfo ResolveTypeface(string familyName, bool isBold, bool isItalic)
        {
            string lFace = "DejaVuSans" + (isBold && isItalic ? "-BoldOblique" : isBold ? "-Bold" : isItalic ? "-Oblique" : "");
            return new FontResolverInfo(lFace);
        }

        public byte[] GetFont(string faceName)
        {
            return File.ReadAllBytes(Path.Combine(FOLDER, faceName + ".ttf"));
        }
    }
}
