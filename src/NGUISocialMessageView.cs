using Assets.subProjects.JewelBay.Resources.Popups.SocialMessages.Scripts;
using UnityEngine;

/// <summary>
/// One incoming request in the social messages popup: who sent it and what it is. Accepting it
/// marks it for deletion, which the popup does when it closes, and hides the row.
/// </summary>
public class NGUISocialMessageView : NGUISocialPlayerView
{
    public UILabel MessageLabel;

    public UserRequest Request { get; private set; }

    public bool UserInteracted { get; private set; }

    /// <summary>
    /// The message text is the localization of the request type, such as "ask_life".
    /// </summary>
    public void Setup(UserRequest request)
    {
        Request = request;
        UserInteracted = false;
        user = request.fromUser;
        if (MessageLabel != null)
        {
            MessageLabel.text = Localization.Get(request.requestType);
        }
    }

    public void OnAcceptButton()
    {
        UserInteracted = true;
        JbSocialMessagesPopup popup = GetComponentInParent<JbSocialMessagesPopup>();
        gameObject.SetActive(false);
        if (popup != null)
        {
            popup.HodeMessages();
        }
    }
}
