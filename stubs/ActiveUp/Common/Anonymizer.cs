// Stand-in for the ActiveUp.Net.Common.Anonymizer namespace, which the program names only in a using line.
namespace ActiveUp.Net.Common.Anonymizer
{
    internal static class NamespaceHolder
    {
    }
}
