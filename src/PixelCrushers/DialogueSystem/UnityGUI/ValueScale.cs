namespace PixelCrushers.DialogueSystem.UnityGUI
{
    /// <summary>
    /// Value scale: Pixel values or normalized 0..1 values.
    /// </summary>
    public enum ValueScale
    {
        /// <summary>
        /// Pixel values are absolute; normalized values are fractions from 0 to 1 of the screen.
        /// </summary>
        Pixel,
        Normalized
    }
}
