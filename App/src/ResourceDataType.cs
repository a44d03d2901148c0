namespace App
{
    /// <summary>
    /// How a resource's data is held: strings and integers as UTF-8 text, images as PNG bytes
    /// shown to the page as base64. Unknown is decoded like an image.
    /// </summary>
    public enum ResourceDataType
    {
        Unknown,
        String,
        Integer,
        Image
    }
}
