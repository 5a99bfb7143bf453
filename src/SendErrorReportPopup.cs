/*
 * Hands EMailHelper the support address and the localized report subject, then disables the send
 * button and closes the popup.
 */
using Assets.Modules.PopupManager;

public class SendErrorReportPopup : BaseNGUIPopup
{
	public UIButton sendButton;

	public void OnSendButton()
	{
		EMailHelper.SendEMail("support@studio.example", Localization.Get("report_a_problem"), string.Empty, string.Empty);
		sendButton.isEnabled = false;
		onCloseButton();
	}
}
