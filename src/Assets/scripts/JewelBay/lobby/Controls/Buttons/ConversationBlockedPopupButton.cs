using PixelCrushers.DialogueSystem;

namespace Assets.scripts.JewelBay.lobby.Controls.Buttons
{
    /// <summary>
    /// Do <see cref="PopupButton.Click"/> only if no conversation is active.
    /// </summary>
    public class ConversationBlockedPopupButton : PopupButton
    {
        public override void Click()
        {
            // Taps made during an active conversation are dropped, not queued for later.
            if (DialogueManager.IsConversationActive) return;
            base.Click();
        }
    }
}
