using System;
using System.Runtime.InteropServices;

namespace App
{
    /// <summary>
    /// The COM IPersistFile interface (with IPersist's GetClassID first), returning HRESULTs.
    /// </summary>
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("0000010b-0000-0000-C000-000000000046")]
    internal interface IPersistFile
    {
        uint GetClassID(out Guid pClassID);
        uint IsDirty();
        uint Load([In, MarshalAs(UnmanagedType.LPWStr)] string pszFileName, [In] uint dwMode);
        uint Save([In, MarshalAs(UnmanagedType.LPWStr)] string pszFileName, [In] bool fRemember);
        uint SaveCompleted([In, MarshalAs(UnmanagedType.LPWStr)] string pszFileName);
        uint GetCurFile([MarshalAs(UnmanagedType.LPWStr)] out string ppszFileName);
    }
}
