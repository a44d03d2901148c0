/*
 * Holds display styling for a named tag and renders it as an inline CSS declaration, with colours
 * written either as rgba or as hex.
 */
using System;
using System.Drawing;

namespace App.WebService
{
    public class Tag
    {
        public Tag()
        {
            ForeColour = Color.White;
            ForeOpacity = 1.0f;
            BackColour = Color.Black;
            Font = "Arial";
            Size = 12.0f;
            Weight = "Normal";
        }

        /// <summary>
        /// ForeOpacity is scaled to an alpha byte first: 0.5 gives (int)127.5 = 127. An opacity
        /// outside 0 to 1 produces an alpha that Color.FromArgb rejects with an exception. Size is
        /// truncated, so 12.9 is written as 12pt, and Weight is lower-cased.
        /// </summary>
        public string ToCssStyle()
        {
            return string.Format(
                "background: {0}; color: {1}; font-weight: {2}; font-size: {3}pt;",
                this.BackColour.ToRgbaString(),
                (Color.FromArgb((int)(this.ForeOpacity * 255.0), this.ForeColour).ToRgbaString()),
                this.Weight.ToLower(),
                (int)this.Size);
        }

        /// <summary>
        /// Same declaration as ToCssStyle, but with both colours as hex strings.
        /// </summary>
        public string ToCssStyleHex()
        {
            return string.Format(
                "background: {0}; color: {1}; font-weight: {2}; font-size: {3}pt;",
                this.BackColour.ToHexString(),
                (Color.FromArgb((int)(this.ForeOpacity * 255.0), this.ForeColour).ToHexString()),
                this.Weight.ToLower(),
                (int)this.Size);
        }

        public string Name;
        public Color ForeColour;
        public float ForeOpacity;
        public Color BackColour;
        public string Font;
        public float Size;
        public string Weight;

        private static SystemInfo systemInfo;

        const float DEFAULT_FONT_SIZE = 13.0f;
    }
}
