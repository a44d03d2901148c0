// Stand-in for the ECGConversion.Utility namespace, which the program names only in using lines.
namespace ECGConversion.Utility
{
    internal static class NamespaceHolder
    {
    }
}
