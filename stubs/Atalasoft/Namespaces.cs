// Stand-in for Atalasoft.Imaging.ImageProcessing.Document (Atalasoft DotImage), of which the program
// names only the resampling method type (TiffDecoder.ScaledResampleMethod).
namespace Atalasoft.Imaging.ImageProcessing.Document
{
    /// <summary>Resampling method for document images (TiffDecoder.ScaledResampleMethod).</summary>
    public enum ResampleDocumentMethod
    {
        Default
    }
}
