namespace ValsaLix.Rendering2
{
    /// <summary>
    /// How the camera image and the slide are combined into one frame.
    /// </summary>
    public enum CompositingMode
    {
        ChromaKey,
        SplitScreen,
        PictureInPicture
    }
}
