using System.Windows.Forms;

using System.Drawing;

using System.Drawing.Drawing2D;



/// <summary>
/// Sets high-quality smoothing on the Graphics before the base paint draws the Image, so scaled
/// images are drawn with bicubic interpolation.
/// </summary>
public class SmoothPictureBox : PictureBox

{

    protected override void OnPaint(PaintEventArgs pe)

    {

        // Smooth at the draw time

        pe.Graphics.SmoothingMode = SmoothingMode.AntiAlias;

        pe.Graphics.CompositingQuality = CompositingQuality.HighQuality;

        pe.Graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;

        // Trigger the base (Image drawing)

        base.OnPaint(pe);

    }

}
