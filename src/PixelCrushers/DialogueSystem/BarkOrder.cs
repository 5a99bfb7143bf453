using System;

namespace PixelCrushers.DialogueSystem
{
    /// <summary>
    /// Order in which to play barks.
    /// </summary>
    public enum BarkOrder
    {
        /// <summary>
        /// Order in which a character's barks are played.
        /// </summary>
        Random,
        Sequential,
        FirstValid
    }
}
