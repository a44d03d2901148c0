using System.ComponentModel;
using System.Windows.Forms;

namespace App.CustomControls
{
    /// <summary>
    /// A Panel drawn through a back buffer, so the browser host behind it does not flicker on
    /// resize. The designer's container disposes it with the form.
    /// </summary>
    public class BufferedPanel : Panel
    {
        public BufferedPanel(IContainer container)
        {
            container.Add(this);
            DoubleBuffered = true;
        }
    }
}
