namespace ValsaLix.NewRecordingStudio.Controllers
{
    /// <summary>
    /// The studio screen that RSWindowController shows.
    /// </summary>
    public enum RSScreen
    {
        Setup,
        Recording,
        PostRecording
    }
}
