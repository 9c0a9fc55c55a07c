namespace ValsaLix.Model.Document
{
    /// <summary>
    /// Where a symbol's caption sits: on the image, or to its left or right.
    /// </summary>
    public enum SymbolTextPosition
    {
        Center,
        Left,
        Right
    }
}
