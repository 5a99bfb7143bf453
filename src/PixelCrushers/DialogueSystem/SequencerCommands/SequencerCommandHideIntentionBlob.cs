/*
 * Hides the intention blob over the character named in parameter 0 through the bark conversation
 * UI, then ends at once. An empty name logs an error and ends without hiding anything.
 */
namespace PixelCrushers.DialogueSystem.SequencerCommands
{
    using Assets.Modules.utils.singletone;
    using Lobby;
    using UnityEngine;

    public class SequencerCommandHideIntentionBlob : SequencerCommand
    {
        public SequencerCommandHideIntentionBlob()
        {
        }

        public void Start()
        {
            // The null default makes a missing parameter go to the same error branch as an empty
            // one.
            var characterName = GetParameter(0, null);
            if (string.IsNullOrEmpty(characterName))
            {
                SendErrorLog("Character name is null or empty");
                Stop();
                return;
            }

            DialogueManager.Instance.displaySettings.barkConversationUI.HideIntentionBlob(characterName);

            Stop();
        }
    }
}
