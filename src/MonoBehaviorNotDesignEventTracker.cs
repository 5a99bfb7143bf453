/*
 * Reports clicks on configured NGUI buttons to analytics as TooltipEvent game events carrying each
 * button's display name. It also offers a public helper for design events. Awake gets the event
 * manager and adds one shared click handler to every tracked button. On a click, that handler uses
 * UIButton.current to find which entry fired.
 */
using System;
using Assets.Modules.PopupManager;
using Assets.Modules.utils.singletone;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityUtils.GameEventModule;

/// <summary>
/// Класс предназначен для отслеживания нажатий пользователя на кнопки 
/// </summary>
public class MonoBehaviorNotDesignEventTracker : MonoBehaviour
{
    #region SerializeFields

    // Список кнопок, нажатие на которые следует отслеживать
    public ButtonClickTrack[] _buttonsToTrack;

    #endregion

    [Serializable]
    public struct ButtonClickTrack
    {
        public UIButton button;
        /// Имя, которое показывается в аналитике
        public string name;
    }

    protected GameEventManager _eventManager;

    protected virtual void Awake()
    {
        _eventManager = (GameEventManager)ComponentProvider.GetProviderComponent(typeof(GameEventManager));
        if (_buttonsToTrack != null)
        {
            for (int i = 0; i < _buttonsToTrack.Length; i++)
            {
                // All buttons share one handler, so the clicked button is found at click time
                // rather than captured here.
                _buttonsToTrack[i].button.onClick.Add(new EventDelegate(OnButtonClick));
            }
        }
    }

    protected virtual void OnButtonClick()
    {
        TrackButtonClick();
    }

    protected virtual void TrackButtonClick()
    {
        int buttonIndex = GetClickedButtonIndex();
        if (buttonIndex == -1) return;
        TrackTooltipEvent(null, _buttonsToTrack[buttonIndex].name);
    }

    protected int GetClickedButtonIndex()
    {
        for (int i = 0; i < _buttonsToTrack.Length; i++)
        {
            // If a button is listed twice, the first matching entry wins; -1 means the click came
            // from an untracked button.
            if (UIButton.current == _buttonsToTrack[i].button)
            {
                return i;
            }
        }
        return -1;
    }

    public void TrackDesignEvent(string eventName, string category, string subCategory, string outcome)
    {
        var eventArgs = new DesignEventArgs(category, subCategory, outcome);
        // The name is registered with the manager to get the event that Notify sends.
        _eventManager.Notify(_eventManager.RegisterGameEvent(eventName), eventArgs);
    }

    private void TrackTooltipEvent(string eventName, string buttonName)
    {
        var tooltipEventArgs = new GameEventsArgs();
        tooltipEventArgs.SetArg("Type", "TooltipEvent");
        // The event always goes out as TooltipEvent, and the Button argument tells the entries
        // apart.
        tooltipEventArgs.SetArg("Button", buttonName);
        _eventManager.Notify(_eventManager.RegisterGameEvent("TooltipEvent"), tooltipEventArgs);
    }

    protected virtual void OnDestroy()
    {
    }
}
