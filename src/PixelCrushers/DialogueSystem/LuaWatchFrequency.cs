namespace PixelCrushers.DialogueSystem
{
    /// <summary>
    /// Frequency at which items should be checked by LuaWatcher's OnUpdate() function.
    /// </summary>
    public enum LuaWatchFrequency
    {

        /// This item should be checked on every Update().
        EveryUpdate,

        /// <summary>
        /// This item should be checked every time a dialogue entry plays, 
        /// but not on every Update().
        /// </summary>
        EveryDialogueEntry,

        /// <summary>
        /// This item should only be checked at the end of a conversation.
        /// </summary>
        EndOfConversation
    }
}
