/*
 * Extension methods that format a System.Drawing.Color as CSS-style rgb or rgba text or as hex
 * text, or convert it to a WPF media colour with the same channels.
 */
namespace App
{
    using System;
    using System.Drawing;
    using System.Globalization;

    public static class ColorExtensionMethods
    {
        public static String ToRgbString(this Color color)
        {
            return String.Format("rgb({0}, {1}, {2})", color.R.ToString(), color.G.ToString(), color.B.ToString());
        }

        public static String ToRgbaString(this Color color)
        {
            // Alpha is scaled to the range 0 to 1 and formatted with the invariant culture, so the
            // decimal separator is always a dot; A = 128 gives about 0.502.
            return String.Format(CultureInfo.InvariantCulture, "rgba({0}, {1}, {2}, {3})", color.R.ToString(), color.G.ToString(), color.B.ToString(), (float)(color.A / 255.0));
        }

        public static String ToHexString(this Color color)
        {
            // The alpha pair is written only when the colour is not fully opaque, so opaque red
            // gives #FF0000 and red with A = 128 gives #80FF0000.
            return String.Format("#{0}{1:X2}{2:X2}{3:X2}", color.A == 255 ? "" : color.A.ToString("X2"), color.R, color.G, color.B);
        }

        public static String ToHexOpaqueString(this Color color)
        {
            return String.Format("#{0:X2}{1:X2}{2:X2}", color.R, color.G, color.B);
        }

        public static System.Windows.Media.Color ToMediaColour(this Color color)
        {
            return System.Windows.Media.Color.FromArgb(color.A, color.R, color.G, color.B);
        }
    }
}
