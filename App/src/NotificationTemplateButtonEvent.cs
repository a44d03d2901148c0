namespace App
{
    /// <summary>
    /// What a button of a server notification template does when pressed (IGPRConfig reads it from
    /// the template's Action: a URL, an .exe path, or one of the names below).
    /// </summary>
    public enum NotificationTemplateButtonEvent
    {
        None,
        Cancel,
        Inbox,
        Settings,
        Url,
        Exe
    }
}
