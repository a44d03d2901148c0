/*
 * Carries three public settings with no behaviour of its own: a colour mode, a target width, and a
 * target bit depth that defaults to 1 when not set.
 */
using System.Security.Cryptography;
using System.Windows.Forms;
using Syncfusion.Pdf.Parsing;
using Atalasoft.Imaging;
using ExtractCore.Utility;
using Atalasoft.Imaging.Codec;
using System.Drawing.Printing;
using System.Drawing.Imaging;
using System.Security;
using System.Security.AccessControl;
using System.Reflection.Emit;
using Newtonsoft.Json;
using Atalasoft.Ocr;
using Atalasoft.Ocr.Tesseract;

namespace App
{
    public class AttachmentRealiseOptions
    {
        public ColourMode ColourMode;
        public int TargetWidth;
        public int TargetBitDepth = 1;
    }
}
