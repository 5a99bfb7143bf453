namespace PixelCrushers.DialogueSystem
{
    /// <summary>
    /// Called when a dialogue entry is spoken.
    /// </summary>
    public delegate void DialogueEntrySpokenDelegate(Subtitle subtitle);
}
