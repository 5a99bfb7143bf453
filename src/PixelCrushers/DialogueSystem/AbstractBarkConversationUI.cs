/*
 * Keeps at most one speech blob per speaker and one intention blob per character name, creating
 * new ones through abstract factory methods that subclasses supply and hiding any blob a new call
 * would replace. ShowSubtitle and HideSubtitle drive subtitle blobs keyed by the speaker's actor
 * ID and pass the caller's timeout callback on to the blob. ShowIntentionBlob,
 * ShowIntentionBlobFromPrefab and HideIntentionBlob drive intention blobs keyed by database name.
 * A null value in either map means that key has no active blob. On Start the component registers
 * itself as the dialogue manager's bark UI, and the remaining IDialogueUI members do nothing.
 */
using System.Collections.Generic;
using UnityEngine;

namespace PixelCrushers.DialogueSystem
{
    public abstract class AbstractBarkConversationUI : MonoBehaviour, IDialogueUI
    {
        /// <summary>
        /// Subtitle blobs keyed by speaker actor ID; HideSubtitle sets the value to null rather
        /// than removing the key.
        /// </summary>
        private Dictionary<int, AbstractBarkBlob> activeBlobsByCharacter = new Dictionary<int, AbstractBarkBlob>();
        /// <summary>
        /// Intention blobs keyed by the character's database name; a speaker's subtitle uses the
        /// same name to find and hide its intention blob.
        /// </summary>
        private Dictionary<string, AbstractBarkIntentionBlob> activeIntentionBlobsByCharacter = new Dictionary<string, AbstractBarkIntentionBlob>();

        public event System.EventHandler<SelectedResponseEventArgs> SelectedResponseHandler;

        public AbstractBarkBlob subtitleBlob;
        public AbstractBarkIntentionBlob intentionBlob;

        /// <summary>
        /// Each factory returns a new blob. ShowSubtitle checks for a null result, but the
        /// intention paths call Show on it directly, so those two factories must return a blob.
        /// </summary>
        protected abstract AbstractBarkBlob CreateSubtitleBlob();
        protected abstract AbstractBarkIntentionBlob CreateIntentionBlob();
        protected abstract AbstractBarkIntentionBlob CreateIntentionBlobFromPrefab();

        public void ShowSubtitle(Subtitle subtitle, System.Action onBlobTimeOut)
        {
            DialogueManager.LogSomeDebugConversationMessage("AbstractBarkConversationUI.ShowSubtitle");
            // Unity's overloaded equality makes this true once the component has been destroyed,
            // so a call arriving after destruction does nothing.
            if (this == null)
                return;
            if (subtitle == null || subtitle.speakerInfo == null)
                return;

            // A speaker has only one subtitle blob, so an older one still showing is logged and
            // hidden before it is replaced.
            if (IsCharacterBlobActive(subtitle.speakerInfo.id))
            {
                DebugConsole.Log("TODO resolve character bark conflict " + activeBlobsByCharacter[subtitle.speakerInfo.id].Subtitle?.entrytag + ", " + subtitle.entrytag, LogType.Error, false);
                if (activeBlobsByCharacter[subtitle.speakerInfo.id] != null)
                {
                    activeBlobsByCharacter[subtitle.speakerInfo.id].Hide();
                }
            }

            // Starting to speak also hides the speaker's intention blob, matched by
            // nameInDatabase.
            if (IsCharacterIntentionBlobActive(subtitle.speakerInfo.nameInDatabase))
            {
                if (activeIntentionBlobsByCharacter[subtitle.speakerInfo.nameInDatabase] != null)
                {
                    activeIntentionBlobsByCharacter[subtitle.speakerInfo.nameInDatabase].Hide();
                }
            }

            activeBlobsByCharacter[subtitle.speakerInfo.id] = CreateSubtitleBlob();
            // The new blob is already stored at this point, so if IdleManager is missing it stays
            // in the map unshown and still counts as active.
            if (activeBlobsByCharacter[subtitle.speakerInfo.id] == null || DialogueManager.Instance.IdleManager == null)
                return;

            // The main character's blob is adjusted before Show is called on it.
            if (subtitle.speakerInfo.nameInDatabase == DialogueManager.Instance.IdleManager.mainCharacterName
                && activeBlobsByCharacter[subtitle.speakerInfo.id] != null)
            {
                activeBlobsByCharacter[subtitle.speakerInfo.id].ModifiForMainCharacter();
            }
            if (activeBlobsByCharacter[subtitle.speakerInfo.id] == null)
                return;
            activeBlobsByCharacter[subtitle.speakerInfo.id].Show(subtitle, onBlobTimeOut);
        }

        public void HideSubtitle(Subtitle subtitle)
        {
            DialogueManager.LogSomeDebugConversationMessage("AbstractBarkConversationUI.HideSubtitle");
            if (this == null)
                return;
            if (subtitle == null || subtitle.speakerInfo == null)
                return;

            // A speaker with no entry or a null entry has nothing to hide, so a second call for
            // the same speaker returns here.
            if (!IsCharacterBlobActive(subtitle.speakerInfo.id))
                return;

            activeBlobsByCharacter[subtitle.speakerInfo.id].Hide();
            activeBlobsByCharacter[subtitle.speakerInfo.id] = null;
        }

        public void ShowIntentionBlob(string characterName, string iconName)
        {
            if (string.IsNullOrEmpty(characterName))
            {
                DebugConsole.Log("Character name is null or empty", LogType.Error, true);
                return;
            }

            // A previous blob for the same name is hidden and then overwritten by the new one.
            if (IsCharacterIntentionBlobActive(characterName))
            {
                activeIntentionBlobsByCharacter[characterName].Hide();
            }

            activeIntentionBlobsByCharacter[characterName] = CreateIntentionBlob();
            activeIntentionBlobsByCharacter[characterName].Show(characterName, iconName);
        }

        public void ShowIntentionBlobFromPrefab(string characterName, string iconName)
        {
            if (string.IsNullOrEmpty(characterName))
            {
                DebugConsole.Log("Character name is null or empty", LogType.Error, true);
                return;
            }

            if (IsCharacterIntentionBlobActive(characterName))
            {
                activeIntentionBlobsByCharacter[characterName].Hide();
            }

            activeIntentionBlobsByCharacter[characterName] = CreateIntentionBlobFromPrefab();
            activeIntentionBlobsByCharacter[characterName].Show(characterName, iconName);
        }

        public void HideIntentionBlob(string characterName)
        {
            // Unlike HideSubtitle, this leaves the entry in place, so
            // IsCharacterIntentionBlobActive stays true for this name until a later show replaces
            // it.
            if (!IsCharacterIntentionBlobActive(characterName))
                return;

            activeIntentionBlobsByCharacter[characterName].Hide();
        }

        public bool IsCharacterBlobActive(int actorId)
        {
            // A key mapped to null counts as inactive, so this covers both speakers that were
            // never shown and speakers that were hidden.
            return activeBlobsByCharacter.ContainsKey(actorId) && activeBlobsByCharacter[actorId] != null;
        }

        public bool IsCharacterIntentionBlobActive(string characterName)
        {
            return activeIntentionBlobsByCharacter.ContainsKey(characterName) && activeIntentionBlobsByCharacter[characterName] != null;
        }

        protected void Start()
        {
            // Requires DialogueManager.Instance to exist by the time Start runs.
            DialogueManager.Instance.displaySettings.barkConversationUI = this;
        }

        public void ShowSubtitle(Subtitle subtitle)
        {
            // Bark blobs need a timeout callback, so only the two-parameter overload shows
            // anything; this one just logs an error.
            DebugConsole.Log("Do not use ShowSubtitle(Subtitle subtitle) for barkConversation", LogType.Error, false);
        }

        public void Open()
        {
            // Do nothing.
        }

        public void Close()
        {
            // Do nothing.
        }

        public void ShowAlert(string message, float duration)
        {
            // Do nothing.
        }

        public void HideAlert()
        {
            // Do nothing.
        }

        public void ShowQTEIndicator(int index)
        {
            // Do nothing.
        }

        public void HideQTEIndicator(int index)
        {
            // Do nothing.
        }

        public void ShowResponses(Subtitle subtitle, Response[] responses, float timeout)
        {
            // Do nothing.
        }

        public void HideResponses()
        {
            // Do nothing.
        }

        public void StopSubtitleTypewriterEffect()
        {
        }
    }
}
