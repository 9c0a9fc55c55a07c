namespace ValsaLix.MessageDialog
{
    /// <summary>
    /// Picks the icon and sound of a message box.
    /// </summary>
    public enum MessageBoxType
    {
        Warning,
        Error
    }
}
