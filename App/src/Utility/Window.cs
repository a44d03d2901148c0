using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace App.Utility
{
    /// <summary>
    /// A top-level window of the desktop, found by its title through Win32: the exact title, or
    /// (exact false) the first visible window whose title contains the text.
    /// </summary>
    public class Window
    {
        private delegate bool EnumWindowsProc(IntPtr hWnd, IntPtr lParam);

        [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll")]
        private static extern bool EnumWindows(EnumWindowsProc lpEnumFunc, IntPtr lParam);

        [DllImport("user32.dll")]
        private static extern IntPtr FindWindowEx(IntPtr hwndParent, IntPtr hwndChildAfter, string lpszClass, string lpszWindow);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern int GetWindowText(IntPtr hWnd, StringBuilder lpString, int nMaxCount);

        [DllImport("user32.dll")]
        private static extern int GetWindowTextLength(IntPtr hWnd);

        [DllImport("user32.dll")]
        private static extern bool IsWindowVisible(IntPtr hWnd);

        [DllImport("user32.dll")]
        private static extern bool IsIconic(IntPtr hWnd);

        [DllImport("user32.dll")]
        private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("ntdll.dll", SetLastError = true)]
        public static extern int RtlGetVersion(ref OSVERSIONINFOEX versionInfo);

        private const int SW_RESTORE = 9;

        /// <summary>
        /// Pause taken before each look; shared by every window. Zero looks at once.
        /// </summary>
        private static int _sleepMs = 100;

        private readonly string _title;
        private readonly bool _exact;

        public Window(string title) : this(title, true)
        {
        }

        public Window(string title, bool exact)
        {
            _title = title;
            _exact = exact;
        }

        /// <summary>
        /// The handle found by the last IsOpen, or IntPtr.Zero.
        /// </summary>
        public IntPtr Handle { get; private set; }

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
                Handle = _exact ? FindWindow(null, _title) : FindByPart(_title);
                if (Handle != IntPtr.Zero)
                {
                    return true;
                }
            } while (DateTime.Now < end);

            return false;
        }

        /// <summary>
        /// The handles of the window's direct children.
        /// </summary>
        public List<IntPtr> GetDirectChildren()
        {
            var children = new List<IntPtr>();
            if (Handle == IntPtr.Zero)
            {
                return children;
            }
            IntPtr child = IntPtr.Zero;
            while ((child = FindWindowEx(Handle, child, null, null)) != IntPtr.Zero)
            {
                children.Add(child);
            }
            return children;
        }

        /// <summary>
        /// Restores the window if it is minimised and brings it to the front.
        /// </summary>
        public void ToForeground()
        {
            if (Handle == IntPtr.Zero)
            {
                return;
            }
            if (IsIconic(Handle))
            {
                ShowWindow(Handle, SW_RESTORE);
            }
            SetForegroundWindow(Handle);
        }

        /// <summary>
        /// True when the window's caption contains the text (a button's caption is its label).
        /// </summary>
        public static bool HasWindowCaption(IntPtr handle, string text)
        {
            var caption = GetCaption(handle);
            return caption.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        private static string GetCaption(IntPtr handle)
        {
            int length = GetWindowTextLength(handle);
            if (length <= 0)
            {
                return string.Empty;
            }
            var sb = new StringBuilder(length + 1);
            GetWindowText(handle, sb, sb.Capacity);
            return sb.ToString();
        }

        private static IntPtr FindByPart(string text)
        {
            IntPtr found = IntPtr.Zero;
            EnumWindows((hWnd, lParam) =>
            {
                if (IsWindowVisible(hWnd) && GetCaption(hWnd).IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    found = hWnd;
                    return false;
                }
                return true;
            }, IntPtr.Zero);
            return found;
        }

        public enum ProductType : byte
        {
            Workstation = 1,
            DomainController = 2,
            Server = 3
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct OSVERSIONINFOEX
        {
            public int OSVersionInfoSize;
            public int MajorVersion;
            public int MinorVersion;
            public int BuildNumber;
            public int PlatformId;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string CSDVersion;
            public ushort ServicePackMajor;
            public ushort ServicePackMinor;
            public short SuiteMask;
            public ProductType ProductType;
            public byte Reserved;
        }
    }
}
