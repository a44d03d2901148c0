// Stand-in for WindowsAPICodePack's PropertyKey and SystemProperties (Shell.PropertySystem): the shell
// property key (format id + property id) and the one well-known key iGPR names.
using System;
using System.Runtime.InteropServices;

namespace Microsoft.WindowsAPICodePack.Shell.PropertySystem
{
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct PropertyKey
    {
        private Guid formatId;
        private int propertyId;

        public PropertyKey(Guid formatId, int propertyId)
        {
            this.formatId = formatId;
            this.propertyId = propertyId;
        }
    }

    public static class SystemProperties
    {
        public static class System
        {
            public static class AppUserModel
            {
                /// <summary>PKEY_AppUserModel_ID.</summary>
                public static PropertyKey ID
                {
                    get { return new PropertyKey(new Guid("{9F4C2855-9F79-4B39-A8D0-E1D42DE1D5F3}"), 5); }
                }
            }
        }
    }
}
