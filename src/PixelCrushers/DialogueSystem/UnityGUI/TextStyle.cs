namespace PixelCrushers.DialogueSystem.UnityGUI
{
    /// <summary>
    /// Text style.
    /// </summary>
    public enum TextStyle
    {
        /// <summary>
        /// Text drawing effect.
        /// </summary>
        None,
        Shadow,
        Outline
    }
}
