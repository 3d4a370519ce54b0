namespace LorlaVan.Shared.ClientMessaging
{
    /// <summary>
    /// The tool that drew an annotation: a coloured pen, a highlighter, or the eraser.
    /// </summary>
    public enum AnnotationType
    {
        Pen,
        Highlighter,
        Eraser
    }
}
