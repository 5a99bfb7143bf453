/*
 * Debug tool that starts the conversation named in the input field. Empty text, or a name absent
 * from the master database, returns without completing the action.
 */
using PixelCrushers.DialogueSystem;

namespace Assets.Scripts.DebugTools
{
    public class ConversationStarter : BaseDebugTool
    {
        public UIInput input;

        protected override void ToolAction()
        {
            if (string.IsNullOrEmpty(input.value)) return;
            if (DialogueManager.MasterDatabase.GetConversation(input.value) == null) return;
            DialogueManager.StartConversation(input.value);
            CompleteAction();
        }
    }
}
