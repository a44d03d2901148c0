using System;
using System.Windows.Forms;

namespace App
{
    public static class ControlExtensionMethods
    {
        /// <summary>
        /// Runs the action on the control's UI thread: through Invoke when called from another
        /// thread, else directly.
        /// </summary>
        public static void InvokeIfRequired(this Control aControl, Action aAction)
        {
            if (aControl.InvokeRequired)
            {
                aControl.Invoke(aAction);
            }
            else
            {
                aAction();
            }
        }
    }
}
