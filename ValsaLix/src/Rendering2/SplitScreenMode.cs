namespace ValsaLix.Rendering2
{
    /// <summary>
    /// The side that gets the camera third in split screen.
    /// </summary>
    public enum SplitScreenMode
    {
        VideoOnLeft,
        VideoOnRight
    }
}
