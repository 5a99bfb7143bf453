namespace PixelCrushers.DialogueSystem
{
    /// <summary>
    /// How to display subtitles for this bark if Dialogue Manager shows barks as 
    /// subtitles.
    /// </summary>
    public enum BarkSubtitleSetting
    {
        /// <summary>
        /// Per-bark override of the global subtitle setting.
        /// </summary>
        SameAsDialogueManager,
        Show,
        Hide
    }
}
