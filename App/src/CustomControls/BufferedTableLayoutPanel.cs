using System.ComponentModel;
using System.Windows.Forms;

namespace App.CustomControls
{
    /// <summary>
    /// A TableLayoutPanel drawn through a back buffer, so its cells do not flicker while the
    /// dialog lays out. The designer's container disposes it with the form.
    /// </summary>
    public class BufferedTableLayoutPanel : TableLayoutPanel
    {
        public BufferedTableLayoutPanel(IContainer container)
        {
            container.Add(this);
            DoubleBuffered = true;
        }
    }
}
