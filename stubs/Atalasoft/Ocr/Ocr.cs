// Stand-in for Atalasoft.Ocr (Atalasoft DotImage OCR): the recognised page structure
// (regions, lines, words with pixel bounds) and the engine's event arguments.
using System;
using System.Collections.Generic;
using System.Drawing;
using Atalasoft.Imaging;

namespace Atalasoft.Ocr
{
    public class OcrWord
    {
        public string Text { get; internal set; }
        public Rectangle Bounds { get; internal set; }
    }

    public class OcrLine
    {
        public List<OcrWord> Words { get; } = new List<OcrWord>();
    }

    public class OcrTextRegion
    {
        public Rectangle Bounds { get; internal set; }
        public List<OcrLine> Lines { get; } = new List<OcrLine>();
    }

    public class OcrPage
    {
        public List<OcrTextRegion> Regions { get; } = new List<OcrTextRegion>();
    }

    public class OcrPreprocessingOptions
    {
        public bool Deskew { get; set; }
        public bool Despeckle { get; set; }
        public bool AutoRotate { get; set; }
    }

    public class OcrImagePreprocessingEventArgs : EventArgs
    {
        public AtalaImage ImageIn { get; internal set; }

        /// <summary>The preprocessed image, or null when the input was used as it is.</summary>
        public AtalaImage ImageOut { get; set; }
    }

    public delegate void OcrImagePreprocessingEventHandler(object sender, OcrImagePreprocessingEventArgs e);

    public class OcrPageProgressEventArgs : EventArgs
    {
    }
}
