/*
 * Starts a named Dialogue System conversation once its condition holds, and defers the start until
 * no other conversation is active. TryStart schedules a coroutine on the immortal CoroutineRunner.
 * When the coroutine resumes, it calls Fire, which checks the condition again, starts the
 * conversation and marks the trigger fired.
 */
using System.Collections;
using System.Collections.Generic;
using Assets.Modules.utils;
using PixelCrushers.DialogueSystem;
using UnityEngine;

[System.Serializable]
public class NotMonoBehaviourConversationTrigger : NotMonoBehaviourTrigger
{
    public string conversation;
    public bool skipIfNoValidEntries;
    
    public override void TryStart()
    {
        if (fired)
            return;

        base.TryStart();

        if (condition == null || condition.IsTrue(null))
        {
            CoroutineRunner.ImmortalInstance.RunCoroutine(ConversationStartCoroutine());
        }
    }

    private IEnumerator ConversationStartCoroutine()
    {
        while (DialogueManager.IsConversationActive)
        {
            yield return null;
        }
        Fire();

    }

    public override void Fire()
    {
        // tryingToStart blocks re-entry while a start is in progress; the finally block resets it
        // even if starting throws.
        if (tryingToStart)
            return;

        tryingToStart = true;

        try
        {
            if (condition == null || condition.IsTrue(null))
            {
                if (DialogueManager.IsConversationActive && DialogueDebug.LogWarnings)
                {
                    Debug.LogWarning(string.Format("{0}: Conversation :{1}: triggered, but another conversation is already active.", new System.Object[] { DialogueDebug.Prefix, conversation }));
                }

                StartConversation();
                // The trigger is marked fired even when StartConversation skipped the conversation
                // because no entries were valid.
                base.Fire();
            }

        }
        finally 
        {
            tryingToStart = false;
        }
    }

    private void StartConversation()
    {
        // With skipIfNoValidEntries off, the entry check is not made and the conversation is
        // started.
        var validEntry = !skipIfNoValidEntries || DialogueManager.ConversationHasValidEntry(conversation);

        if (validEntry)
        {
            DialogueManager.StopConversation();
            DialogueManager.StartConversation(conversation);
        }
        else
        {
            if (DialogueDebug.LogInfo)
            {
                Debug.Log(string.Format("{0}: Conversation triggered on {1}, but skipping because no entries are currently valid.", new System.Object[] { DialogueDebug.Prefix, string.Empty }));
            }
        }
    }
}
