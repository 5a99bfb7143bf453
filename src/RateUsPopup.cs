/*
 * Runs a star-rating popup in which clicking a star lights that many stars, stores a 1-based
 * rating and, from 4 stars up, swaps the help-us buttons for rate buttons. Confirming saves the
 * rating through UserDataBinder and raises a game event. A rating below 4 then opens a feedback
 * popup, and 4 or more opens a platform-specific review path. ObjectiveInit takes a bool in
 * objects[0] that picks the layout with or without the never-ask button. Awake must run first,
 * because it wires the star buttons and fetches the event manager that SendOnRateEvent uses.
 */
using System.Collections.Generic;
using Assets.Modules.PopupManager;
using Assets.Modules.utils.singletone;
using UnityEngine;
using UnityUtils.GameEventModule;

public class RateUsPopup : BaseNGUIPopup
{
    public string ratingFeedbackResource = "RatingFeedback/RatingFeedback";

    [SerializeField] private string gameroomURL;
    [SerializeField] private GameObject withNeverAskButton;
    [SerializeField] private GameObject withoutNeveAskButton;
    [SerializeField] private List<GameObject> activeRateButtons;
    [SerializeField] private List<GameObject> helpUsButtons;
    [SerializeField] private List<GameObject> inactiveRateButtons;
    [SerializeField] private List<GameObject> stars;
    [SerializeField] private List<UIButton> buttons;

    private GameEventManager eventManager;

    public const string RATE_EVENT_NAME = "RateUsPopup.RateClick";
    public const string CURRENT_RATING_ARG = "CurrentRaing";

    /// <summary>
    /// Stays -1 until a star is clicked, so confirming before any click takes the below-4 feedback
    /// branch.
    /// </summary>
    private int rating = -1;

    protected override void Awake()
    {
        base.Awake();

        for (int i = 0; i < buttons.Count; i++)
        {
            // Copies the loop variable so each lambda keeps its own index, because a for loop
            // shares one variable across iterations; for example, the third button passes 2.
            int index = i;
            buttons[i].onClick.Add(new EventDelegate(() => { OnStarButtonClick(index); }));
        }

        eventManager = (GameEventManager) ComponentProvider.GetProviderComponent(typeof(GameEventManager));

        for (int i = 0; i < inactiveRateButtons.Count; i++)
        {
            inactiveRateButtons[i].SetActive(true);
        }

        for (int i = 0; i < activeRateButtons.Count; i++)
        {
            activeRateButtons[i].SetActive(false);
        }
    }

    private void OnStarButtonClick(int starNum)
    {
        for (int i = 0; i < stars.Count; i++)
        {
            // Star i shows when i <= starNum, so clicking index 2 shows stars 0, 1 and 2.
            stars[i].SetActive(i <= starNum);
        }

        // Clicking index 3 gives rating 4, which shows the rate buttons and hides the help-us
        // buttons.
        rating = starNum + 1;

        bool isActive = rating >= 4;

        for (int i = 0; i < activeRateButtons.Count; i++)
        {
            activeRateButtons[i].SetActive(isActive);
        }

        for (int i = 0; i < helpUsButtons.Count; i++)
        {
            helpUsButtons[i].SetActive(!isActive);
        }

        for (int i = 0; i < inactiveRateButtons.Count; i++)
        {
            inactiveRateButtons[i].SetActive(false);
        }
    }

    public override void ObjectiveInit(object[] objects)
    {
        base.ObjectiveInit(objects);
        // The cast throws unless objects[0] is a bool.
        var showAskButton = (bool) objects[0];
        withNeverAskButton.SetActive(showAskButton);
        withoutNeveAskButton.SetActive(!showAskButton);
    }

    public void OnRateButton()
    {
        SendOnRateEvent(rating);

        UserDataBinder.Instance.SetInt("RateLastStars", rating);

        // A rating of 1–3, or the unset -1, closes this popup and opens the feedback popup instead
        // of a store page.
        if (rating < 4)
        {
            onCloseButtonWithOpenNewPopup();
            Singleton<PopupManager>.Instance.OpenPopup(ratingFeedbackResource);
        }
        else
        {
            if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                iOSReviewRequest.Request();
            }
            else if (Application.platform == RuntimePlatform.WindowsPlayer && CustomBuildSettings.Instance.gameroom)
            {
                Application.OpenURL(gameroomURL);
            }
            else
            {
                // Every other platform opens a market link built from the application identifier.
                Application.OpenURL($"market://details?id={Application.identifier}");    
            }
            
            UserDataBinder.Instance.SetInt("RateButtonClicked", 1);
            onCloseButton();
        }
    }

    public void OnNeverAskClick()
    {
        UserDataBinder.Instance.SetInt("RateNeverAsk", 1);
        onCloseButton();
    }

    private void SendOnRateEvent(int stars)
    {
        var args = new GameEventsArgs(null);
        // The value comes from the rating field, not from the stars parameter.
        args.SetArg(CURRENT_RATING_ARG, rating);
        eventManager.Notify(eventManager.RegisterGameEvent(RATE_EVENT_NAME), args, false);
    }
}
