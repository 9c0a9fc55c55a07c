namespace ValsaLix.View
{
    /// <summary>
    /// The answer to the unsaved-changes prompt; the values are the indices of the prompt's buttons
    /// (StringTable saveChangesButtonText).
    /// </summary>
    public enum UnsavedChangesResult
    {
        Save = 0,
        DontSave = 1,
        Cancel = 2
    }
}
