/*
 * Sequential keyboard input record; dwExtraInfo is pointer-sized, so the struct's size differs
 * between 32-bit and 64-bit processes.
 */
using System.Runtime.InteropServices;

namespace Extract.Utility
{
    [StructLayout( LayoutKind.Sequential )]
    public struct KeyboardInput
    {
        public ushort wVk;
        public ushort wScan;
        public uint dwFlags;
        public uint time;
        public System.IntPtr dwExtraInfo;
    }
}
