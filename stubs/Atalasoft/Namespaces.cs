// Stand-in for Atalasoft namespaces that the program names only in using lines.
namespace Atalasoft.Imaging.ColorManagement
{
    internal static class NamespaceHolder { }
}

namespace Atalasoft.Imaging.UI
{
    internal static class NamespaceHolder { }
}

namespace Atalasoft.dotImage
{
    internal static class NamespaceHolder { }
}

namespace Atalasoft.dotImage.PdfReader
{
    internal static class NamespaceHolder { }
}

namespace Atalasoft.dotImage.Lib
{
    internal static class NamespaceHolder { }
}

namespace Atalasoft.Imaging.ImageProcessing.Document
{
    /// <summary>Resampling method for document images (TiffDecoder.ScaledResampleMethod).</summary>
    public enum ResampleDocumentMethod
    {
        Default,
        NearestNeighbor,
        BiLinear,
        BiCubic
    }
}
