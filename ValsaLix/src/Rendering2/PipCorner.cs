namespace ValsaLix.Rendering2
{
    /// <summary>
    /// The corner of the camera inset in picture in picture.
    /// </summary>
    public enum PipCorner
    {
        BottomLeft,
        BottomRight,
        TopLeft,
        TopRight
    }
}
