namespace App
{
    /// <summary>
    /// The group a redaction dictionary belongs to. The names are parsed from text
    /// (Enum.Parse in Request and EmbeddedPageChrome), so they must stay as they are.
    /// </summary>
    public enum RedactionDictionaryCategory
    {
        Names,
        PracticeDictionary,
        PracticeManual,
        Sensitive,
        ThirdParty
    }
}
