namespace ValsaLix.Model.Document
{
    /// <summary>
    /// The corner of the slide that holds the watermark image.
    /// </summary>
    public enum WatermarkLocation
    {
        TopLeft,
        TopRight,
        BottomLeft,
        BottomRight
    }
}
