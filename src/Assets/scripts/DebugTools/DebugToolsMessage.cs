/*
 * Debug popup that shows a message for the tool that asked for it. Closing clears and hides the
 * popup, then calls back that tool and forgets it, so Show must come before Close.
 */
namespace Assets.Scripts.DebugTools
{
    public class DebugToolsMessage : BaseDebugComponent
    {
        public UILabel msgLabel;

        private BaseDebugTool tool;

        public void Show(string msg, BaseDebugTool from)
        {
            tool = from;
            msgLabel.text = msg;
            gameObject.SetActive(true);
        }

        public void Close()
        {
            msgLabel.text = string.Empty;
            gameObject.SetActive(false);
            tool.OnMessageClosed();
            tool = null;
        }
    }
}
