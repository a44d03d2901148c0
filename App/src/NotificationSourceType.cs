namespace App
{
    /// <summary>
    /// Whether an inbox update was started by the timer (Auto) or by the user (Manual).
    /// </summary>
    public enum NotificationSourceType
    {
        Auto,
        Manual
    }
}
