/*
 * Feedback popup that either emails the typed text to support or, on decline, raises a close game
 * event carrying that text. Both paths then close the popup.
 */
using Assets.Modules.PopupManager;
using Assets.Modules.utils.singletone;
using UnityEngine;
using UnityUtils.GameEventModule;

public class RateFeedbackPopup : BaseNGUIPopup
{
    public UIInput input;

    private GameEventManager gameEventManager;

    private const string RATE_FEEDBACK_CLOSE_EVENT = "RateFeedbackPopup.close";
    private const string RATE_FEEDBACK_SEND_EVENT = "RateFeedbackPopup.send";
    private const string TEXT_EVENT_ARG = "TypedText";

    protected override void Awake()
    {
        base.Awake();
        // Resolved in Awake, so the event manager is ready before any button handler runs.
        gameEventManager = ComponentProvider.GetProviderComponent(typeof(GameEventManager)) as GameEventManager;
    }

    public void OnSendButtonClick()
    {
        string text = input.value;
        string title = "Feedback.";
        // Sends with a fixed title and the input's text as the body, and raises no game event.
        EMailHelper.SendEMail("support@studio.example", title, text, string.Empty);


        onCloseButton();
    }

    public void OnDeclineButton()
    {
        SendCloseEvent();
        onCloseButton();
    }

    void SendCloseEvent()
    {
        GameEventsArgs args = new GameEventsArgs(null);
        // The typed text travels under the TypedText argument of the close event.
        args.SetArg(TEXT_EVENT_ARG, input.value);

        gameEventManager.Notify(RATE_FEEDBACK_CLOSE_EVENT, args);
    }

    void SendSendEvent()
    {
        GameEventsArgs args = new GameEventsArgs(null);
        args.SetArg(TEXT_EVENT_ARG, input.value);

        gameEventManager.Notify(RATE_FEEDBACK_SEND_EVENT, args);
    }
}
