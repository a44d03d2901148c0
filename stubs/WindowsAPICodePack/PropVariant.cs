// Stand-in for WindowsAPICodePack's PropVariant (MS.WindowsAPICodePack.Internal): a PROPVARIANT holding a
// string (VT_LPWSTR), laid out for passing to IPropertyStore.SetValue.
using System;
using System.Runtime.InteropServices;

namespace MS.WindowsAPICodePack.Internal
{
    [StructLayout(LayoutKind.Explicit)]
    public sealed class PropVariant : IDisposable
    {
        private const ushort VT_EMPTY = 0;
        private const ushort VT_LPWSTR = 31;

        [FieldOffset(0)]
        private ushort valueType;

        [FieldOffset(8)]
        private IntPtr ptr;

        public PropVariant(string value)
        {
            if (value == null)
                throw new ArgumentException("Value cannot be null", "value");
            valueType = VT_LPWSTR;
            ptr = Marshal.StringToCoTaskMemUni(value);
        }

        public void Dispose()
        {
            if (valueType == VT_LPWSTR && ptr != IntPtr.Zero)
                Marshal.FreeCoTaskMem(ptr);
            ptr = IntPtr.Zero;
            valueType = VT_EMPTY;
            GC.SuppressFinalize(this);
        }

        ~PropVariant()
        {
            Dispose();
        }
    }
}
