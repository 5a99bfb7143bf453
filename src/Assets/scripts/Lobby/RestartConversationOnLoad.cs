/*
 * A lobby scenario item that restarts a conversation recorded in Lua as broken, using the title
 * and dialogue entry ID stored under the two variable keys.
 */
using Assets.Modules.utils.singletone;
using PixelCrushers;
using PixelCrushers.DialogueSystem;
using UnityEngine;

namespace Assets.Scripts.Lobby
{
    public class RestartConversationOnLoad : AbstractScenarioItem
    {
        public const string keyBrokenDialogueTitle = "dialogueBrokenTitle";
        public const string keyBrokenDialogueID = "dialogueBrokenID";

        /// <summary>
        /// Execute does not reset the stored title, so this condition stays true after a restart.
        /// </summary>
        public override bool CheckCondition()
        {
            return DialogueLua.GetVariable(keyBrokenDialogueTitle).AsString != "nil";
        }

        public override void Execute()
        {
            DialogueSystemController dialogueManager = DialogueManager.Instance;
            var title = DialogueLua.GetVariable(keyBrokenDialogueTitle).AsString;
            var ID = DialogueLua.GetVariable(keyBrokenDialogueID).AsInt;
            DebugConsole.Log("Restaring conversation " + title + " on load due to it being broken");
            // The fourth argument starts the conversation at the stored dialogue entry ID rather
            // than at its start entry.
            dialogueManager.StartConversation(title, null, null, ID);
        }
    }
}
