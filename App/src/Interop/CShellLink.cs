using System.Runtime.InteropServices;

namespace App
{
    /// <summary>
    /// The shell's ShellLink COM class (CLSID_ShellLink); cast it to IShellLinkW, IPropertyStore or
    /// IPersistFile.
    /// </summary>
    [ComImport]
    [Guid("00021401-0000-0000-C000-000000000046")]
    [ClassInterface(ClassInterfaceType.None)]
    internal class CShellLink
    {
    }
}
