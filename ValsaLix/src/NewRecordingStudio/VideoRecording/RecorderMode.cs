namespace ValsaLix.NewRecordingStudio.VideoRecording
{
    /// <summary>
    /// Which streams Recorder2 writes into the file.
    /// </summary>
    public enum RecorderMode
    {
        AudioAndVideo,
        VideoOnly
    }
}
