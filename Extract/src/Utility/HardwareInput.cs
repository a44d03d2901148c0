/*
 * Sequential layout keeps one uint, then two ushort halves, in declared order for marshalling.
 */
using System.Runtime.InteropServices;

namespace Extract.Utility
{
    [StructLayout( LayoutKind.Sequential )]
    public struct HardwareInput
    {
        public uint uMsg;
        public ushort wParamL;
        public ushort wParamH;
    }
}
