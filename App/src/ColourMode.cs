namespace App
{
    /// <summary>
    /// Colour handling when redactions are burnt into attachment pages.
    /// </summary>
    public enum ColourMode
    {
        Retain
    }
}
