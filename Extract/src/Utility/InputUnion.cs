/*
 * Overlays three input records at offset zero, so the union takes its largest member's size and
 * writing one member overwrites the others.
 */
using System.Runtime.InteropServices;

namespace Extract.Utility
{
    [StructLayout( LayoutKind.Explicit )]
    public struct InputUnion
    {
        [FieldOffset( 0 )]
        public MouseInput mi;
        [FieldOffset( 0 )]
        public KeyboardInput ki;
        [FieldOffset( 0 )]
        public HardwareInput hi;
    }
}
