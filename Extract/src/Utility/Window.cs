using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace Extract.Utility
{
    /// <summary>
    /// A top-level window of the desktop, found by its exact title through the Win32 FindWindow
    /// call.
    /// </summary>
    public class Window
    {
        [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        /// <summary>
        /// Pause taken before each look; shared by every window. Zero looks at once.
        /// </summary>
        private static int _sleepMs = 100;

        private string _title;

        public Window(string title)
        {
            _title = title;
        }

        public static void SetSleepMs(int ms)
        {
            _sleepMs = ms;
        }

        /// <summary>
        /// Looks for the window until it is found or ms milliseconds have passed; with 0 it looks
        /// once.
        /// </summary>
        public bool IsOpen(int ms = 0)
        {
            DateTime end = DateTime.Now.AddMilliseconds(ms);
            do
            {
                if (_sleepMs > 0)
                {
                    Thread.Sleep(_sleepMs);
                }
                if (FindWindow(null, _title) != IntPtr.Zero)
                {
                    return true;
                }
            } while (DateTime.Now < end);

            return false;
        }
    }
}
