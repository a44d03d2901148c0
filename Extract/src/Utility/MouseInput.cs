/*
 * Sequential mouse input record: signed dx and dy, then unsigned data, flags and time, then a
 * pointer-sized dwExtraInfo whose width follows process bitness.
 */
using System.Runtime.InteropServices;

namespace Extract.Utility
{
    [StructLayout( LayoutKind.Sequential )]
    public struct MouseInput
    {
        public int dx;
        public int dy;
        public uint mouseData;
        public uint dwFlags;
        public uint time;
        public System.IntPtr dwExtraInfo;
    }
}
