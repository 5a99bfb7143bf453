namespace PixelCrushers.DialogueSystem
{
    /// <summary>
    /// Used for specifying whether something's always true, always false, or toggled.
    /// </summary>
    public enum Toggle
    {

        /// <summary>
        /// True.
        /// </summary>
        True,

        /// <summary>
        /// False.
        /// </summary>
        False,
        
        /// <summary>
        /// Toggle the state.
        /// </summary>
        Flip
    }
}
