namespace App
{
    /// <summary>
    /// How well the patient's name was found on an OCR'd page. Stored as its int value in the
    /// page results, so the numbers must not change.
    /// </summary>
    public enum PatientNameStatus
    {
        Unknown = 0,
        NoMatch = 1,
        PartialMatch = 2,
        FullMatch = 3
    }
}
