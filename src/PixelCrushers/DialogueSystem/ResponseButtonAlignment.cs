namespace PixelCrushers.DialogueSystem
{
    /// <summary>
    /// When responses are fewer than a UI's response buttons, where
    /// should the responses go:
    /// * ToFirst: First N buttons, where N = # of responses.
    /// * ToLast: Last N buttons, where N = # of responses.
    /// </summary>
    public enum ResponseButtonAlignment
    {
        /// <summary>
        /// ToFirst fills the first N buttons; ToLast fills the last N, where N is the response
        /// count.
        /// </summary>
        ToFirst,
        ToLast
    }
}
