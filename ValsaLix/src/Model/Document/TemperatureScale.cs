namespace ValsaLix.Model.Document
{
    /// <summary>
    /// Project files store these names as text, so renaming a member breaks reading existing files.
    /// </summary>
    public enum TemperatureScale
    {
        Celsius,
        Fahrenheit
    }
}
