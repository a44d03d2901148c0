/*
 * Mirrors the Win32 INPUT structure and its mouse, keyboard and hardware variants for marshalling
 * to native input calls, so field order, types and layout must match the native definitions
 * exactly.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Threading;
using System.Windows.Forms;
using System.Windows;

namespace App.Utility {
    // https://msdn.microsoft.com/en-us/library/windows/desktop/ms646270(v=vs.85).aspx
    [StructLayout(LayoutKind.Sequential)]
    public struct Input {
        public int type;
        /// <summary>
        /// The type value tells the native side which union member to read.
        /// </summary>
        public InputUnion u;
    }

    // https://msdn.microsoft.com/en-us/library/windows/desktop/ms646274(v=vs.85).aspx
    [StructLayout(LayoutKind.Explicit)]
    public struct InputUnion {
        /// <summary>
        /// Every member starts at offset zero, so the union is as large as its biggest member,
        /// matching the native union; setting one overwrites the others.
        /// </summary>
        [FieldOffset(0)]
        public MouseInput mi;

        [FieldOffset(0)]
        public KeyboardInput ki;

        [FieldOffset(0)]
        public HardwareInput hi;
    }

    // https://msdn.microsoft.com/en-us/library/windows/desktop/ms646271(v=vs.85).aspx
    [StructLayout(LayoutKind.Sequential)]
    public struct KeyboardInput {
        public ushort wVk;
        public ushort wScan;
        public uint dwFlags;
        public uint time;
        public IntPtr dwExtraInfo;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct HardwareInput {
        public uint uMsg;
        public ushort wParamL;
        public ushort wParamH;
    }

    // https://msdn.microsoft.com/en-us/library/windows/desktop/ms646273(v=vs.85).aspx
    [StructLayout(LayoutKind.Sequential)]
    public struct MouseInput {
        public int dx;
        public int dy;
        public uint mouseData;
        public uint dwFlags;
        public uint time;
        public IntPtr dwExtraInfo;
    }
} // end namespace
