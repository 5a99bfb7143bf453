namespace PixelCrushers.DialogueSystem
{
    /// <summary>
    /// Entrytag format for naming prefab instantiations.
    /// </summary>
    public enum EntrytagFormat
    {
        /// <summary>
        /// Format for names of instantiated prefabs.
        /// </summary>
        ActorName_ConversationID_EntryID,
        ConversationTitle_EntryID,
        ActorNameLineNumber
    }
}
