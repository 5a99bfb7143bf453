namespace PixelCrushers.DialogueSystem
{
    /// <summary>
    /// Supported emphasis tags.
    /// </summary>
    public enum EmTag
    {
        /// <summary>
        /// Emphasis tag levels used in subtitle text.
        /// </summary>
        None,
        Em1,
        Em2,
        Em3,
        Em4
    }
}
