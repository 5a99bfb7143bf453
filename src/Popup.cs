/*
 * Base behaviour for popups that tracks a lifecycle state and raises an event on each change.
 * Awake sets Created, Start shows the popup only if it is still Created, and pause, resume and
 * hide move it to Paused, Resumed and Closed. Each of these calls a virtual hook with the previous
 * state before raising its matching event. Closing goes through the PopupManager singleton, after
 * which ClosedAction fires. Static helpers send analytics design events through the
 * GameEventManager.
 */
using System;
using Assets.Modules.utils.singletone;
using UnityEngine;
using UnityUtils.GameEventModule;
using Assets.Modules.PopupManager;
using UniversalAnalytics;

public class Popup : MonoBehaviour
{
    public enum PopupState
    {
        Created,
        Resumed,
        Paused,
        Closed
    }

    /// <summary>
    /// Changed only by Awake, Show, pause, resume and hide.
    /// </summary>
    private PopupState currentPopupState;

    public event Action<Popup> hidePopupEventHandler;
    public event Action<Popup> showPopupEventHandler;
    public event Action<Popup> resumePopupEventHandler;
    public event Action<Popup> pausePopupEventHandler;
    public virtual event Action<Popup> ClosedAction;

    public event Action<Popup> DestroyedEvent;

    [SerializeField]
    private bool _blackout = true;

    [SerializeField]
    private bool _collider = true;

    public bool IsBlackout { get { return _blackout; } }
    public bool IsCollider { get { return _collider; } }

    public virtual float PreHideDelay { get { return 0f; } }
    public virtual bool CloseOnSceneChanged { get { return true; } }

    public virtual bool CanBeClosed { get { return true; } }

    public PopupState CurrentPopupState { get { return currentPopupState; } }

    public virtual void ObjectiveInit(params object[] objects) { }
    public void pause()
    {
        // The old state is captured before assignment so the hook can tell, for example, the first
        // pause of a shown popup (Resumed) from a repeated pause (Paused).
        var oldState = currentPopupState;
        currentPopupState = PopupState.Paused;
        onPause(oldState);
        if (pausePopupEventHandler != null)
            pausePopupEventHandler(this);
    }

    public void resume()
    {
        var oldState = currentPopupState;
        currentPopupState = PopupState.Resumed;
        onResume(oldState);
        if (resumePopupEventHandler != null)
            resumePopupEventHandler(this);
    }

    public virtual void hide(bool isSilent)
    {
        var oldState = currentPopupState;
        currentPopupState = PopupState.Closed;
        // onHide runs even when silent; only the hide event is suppressed.
        onHide(oldState, isSilent);
        if (!isSilent && hidePopupEventHandler != null)
            hidePopupEventHandler(this);
    }

    public virtual void onCloseButtonWithOpenNewPopup()
    {
        ClosePopup(true);
    }

    public virtual void onCloseButton()
    {
        ClosePopup(false);
    }

    public void ClosePopup(bool isOpenNewPopup)
    {
        // The manager is asked to close first, so ClosedAction handlers run after it returns.
        Singleton<Assets.Modules.PopupManager.PopupManager>.Instance.closePopup(this, isOpenNewPopup);

        if (ClosedAction != null)
            ClosedAction(this);
    }

    protected virtual void Awake()
    {
        currentPopupState = PopupState.Created;
    }

    protected virtual void Start()
    {
        // If pause, resume or hide was called between Awake and Start, the state is no longer
        // Created and Show, along with its hook and event, is skipped.
        if (currentPopupState == PopupState.Created)
            Show();
    }

    protected virtual void OnDestroy()
    {
        // Raised from Unity's OnDestroy, so it fires on any destruction of the object, not only
        // after ClosePopup.
        if (DestroyedEvent != null)
            DestroyedEvent(this);
    }

    private void Show()
    {
        var oldState = currentPopupState;
        currentPopupState = PopupState.Resumed;
        onShow(oldState);
        if (showPopupEventHandler != null)
            showPopupEventHandler(this);
    }

    protected virtual void onShow(PopupState prevState) { }
    protected virtual void onPause(PopupState prevState) { }
    protected virtual void onResume(PopupState prevState) { }
    protected virtual void onHide(PopupState prevState, bool isSilent) { }

    protected static void SendDesignEvent(string eventName, string category, string subCategory, string result)
    {
        GameEventManager gameEvents = (GameEventManager)ComponentProvider.GetProviderComponent(typeof(GameEventManager));

        // The trailing null fills the last DesignEventArgs parameter; the event name is registered
        // with the manager on each call before Notify.
        DesignEventArgs evtArgs = new DesignEventArgs(category, subCategory, result, null );
        gameEvents.Notify(gameEvents.RegisterGameEvent(eventName), evtArgs, false);
    }

    protected static void SendDesignEvent(string eventName, string arg1, string arg2, string arg3, string arg4)
    {
        GameEventManager gameEvents = (GameEventManager)ComponentProvider.GetProviderComponent(typeof(GameEventManager));

        DesignEventArgs evtArgs = new DesignEventArgs( arg1, arg2, arg3, arg4, null );
        gameEvents.Notify( gameEvents.RegisterGameEvent( eventName ), evtArgs, false );
    }

    protected static void SendDesignEvent(string eventName, string arg1, string arg2, string arg3, string arg4, string arg5)
    {
        GameEventManager gameEvents = (GameEventManager)ComponentProvider.GetProviderComponent(typeof(GameEventManager));

        DesignEventArgs evtArgs = new DesignEventArgs( arg1, arg2, arg3, arg4, arg5, null );
        gameEvents.Notify( gameEvents.RegisterGameEvent( eventName ), evtArgs, false );
    }

    protected static void SendPopupSocialEvent(string eventName, string popupName, string socialTag, string result)
    {
        // The social tag is upper-cased before sending, so a null tag throws
        // NullReferenceException.
        SendDesignEvent(eventName, popupName, socialTag.ToUpper(), result);
    }

    protected static void SendPopupLoginEvent(string popupName, string socialTag, bool result)
    {
        // The result becomes "LoginSuccess" or "LoginFail".
        SendPopupSocialEvent("INITME", popupName, socialTag, "Login" + (result ? "Success" : "Fail"));
    }

    protected static void SendPopupLogoutEvent(string popupName, string socialTag)
    {
        SendPopupSocialEvent("INITME", popupName, socialTag, "Logout");
    }

    protected static void TrackPurchaseAttempt(string popupName, string context, string productName)
    {
        // Uses the five-argument overload with the current cart as the first argument, ahead of
        // popup name, context and product.
        SendDesignEvent("INITME",  GameAnalyticsConstants.BusinessEvents.GetCurrentCart() , popupName, context, productName);
    }

    protected static void TrackPopupOpening(string popupName, string context)
    {
        // Same layout as a purchase attempt, with the fixed result "Show" in place of the product.
        SendDesignEvent("INITME", GameAnalyticsConstants.BusinessEvents.GetCurrentCart(), popupName, context, "Show");
    }
}
