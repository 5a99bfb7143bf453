namespace PixelCrushers.DialogueSystem
{
    /// <summary>
    /// In a conversation or bark context, the speaker is either the Player or an NPC.
    /// </summary>
    public enum CharacterType
    {
        /// <summary>
        /// Speaker role in a conversation.
        /// </summary>
        PC,	// Player character
        NPC	// Non-player character
    }
}
