/*
 * Decides when the lobby scenario shows a first-purchase offer, and shows it. A player qualifies
 * only if they have spent nothing, haven't bought the offer and are at level 19 or above. The
 * offer runs for 48 hours from the first qualifying check, with at least 8 hours between shows.
 * Execute starts a one-hour persistent timer and opens the popup. Either close path then shows the
 * sale icon unless the purchase flag is set.
 */
using Assets.modules.utils;
using Assets.Modules.PopupManager;
using Assets.Modules.utils;
using Assets.Modules.utils.singletone;
using Assets.Scripts.Lobby;
using Assets.scripts.Controllers.UserProfileControllers;
using System;
using UnityEngine;

public class OffersController : AbstractScenarioItem
{
    [SerializeField] private GameObject saleObject;

    private const int showHours = 48;
    private const int delayHours = 8;

    private const string offerFirtsPurchasePrefFirstTime = "offerFirtsPurchasePrefFirstTime";
    private const string offerFirtsPurchasePrefLastShowTime = "offerFirtsPurchasePrefLastShowTime";
    private const string offerFirtsPurchasePref = "offerFirtsPurchasePref";
    private const string offerFirtsPurchaseTimerName = "SpecialOfferTimer";

    private const int timeDuration = 3600;

    private const string popupofferFirtsPurchase = "OfferFirstPurchase/offerFirstPurchase";

    private static UserDataBinder userDataBinder { get { return ComponentProvider.GetProviderComponent(typeof(UserDataBinder)) as UserDataBinder; } }

    public override bool CheckCondition()
    {
        if (Singleton<UserProfileController>.Instance.UserProfile.AmountMoneySpend > 0)
        {
            return false;
        }

        if (userDataBinder.GetInt(offerFirtsPurchasePref, -1) == 1)
        {
            return false;
        }

        AbstractGEManager gem = ComponentProvider.GetProviderComponent(typeof(AbstractGEManager)) as AbstractGEManager;
        AbstractGEUserDataManager udm = gem.getUserDataManager();
        if (udm.GetUserLevel() < 19)
        {
            return false;
        }

        int curTime = TimeUtils.GetUnixTimeStamp();

        // first time
        if (!userDataBinder.HasKey(offerFirtsPurchasePrefFirstTime))
        {
            // The 48-hour window starts at the first check that passes the spending, purchase and
            // level tests.
            userDataBinder.SetInt(offerFirtsPurchasePrefFirstTime, curTime);
        }


        // lastFirstTime timer
        var firstTime = userDataBinder.GetInt(offerFirtsPurchasePrefFirstTime, -1);
        double showSeconds = TimeSpan.FromHours(showHours).TotalSeconds;
        if (curTime - firstTime >= showSeconds)
        {
            return false;
        }


        // delay
        double showDelaySeconds = TimeSpan.FromHours(delayHours).TotalSeconds;
        var lastShowTime = userDataBinder.GetInt(offerFirtsPurchasePrefLastShowTime, -1);

        // With no show recorded, the stored -1 makes the gap huge, so the first qualifying check
        // passes. Example: after a show at T, the next is allowed only after T plus 28800 seconds.
        if (curTime - lastShowTime <= showDelaySeconds)
        {
            return false;
        }
        // The show time is recorded here, so any call that returns true counts as a show.
        userDataBinder.SetInt(offerFirtsPurchasePrefLastShowTime, curTime);

        return true;
    }

    public override void Execute()
    {
        ShowPopup();
    }

    private void ShowPopup()
    {
        PersistentNotMonoBehaviourTimer timer = PersistentNotMonoBehaviourTimer.GetTimerByName(offerFirtsPurchaseTimerName);
        timer.BeginCount(timeDuration);

        Singleton<PopupManager>.Instance.OpenPopup(popupofferFirtsPurchase, null,
            (popup) => { ShowSale(); },
            (popup) => { ShowSale(); }, null);
    }

    private void ShowSale()
    {
        if (userDataBinder.GetInt(offerFirtsPurchasePref, -1) != 1)
        {
            saleObject.SetActive(true);
        }
    }
}
