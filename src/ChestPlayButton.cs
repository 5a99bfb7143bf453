/*
 * Drives the chest play button. It shows a restore timer while the free-spin resource is empty,
 * schedules one of two local notifications depending on that resource, and opens the chests popup
 * on click. SetUp must run before Update or a click can do anything useful.
 */
using Assets.Modules.PopupManager;
using Assets.Modules.utils.singletone;
using Assets.Scripts.inGame;
using Assets.Scripts.GEManagerImpl.geModelManager.models;
using Assets.scripts.moduleImplementations.GEManagerImpl.geUserDataManager;
using UnityEngine;
using Random = UnityEngine.Random;
using System;
using Assets.scripts.inGame;
using GEM;

public class ChestPlayButton : MonoBehaviour
{
    [SerializeField]
    UILabel levelLabel;
    [SerializeField]
    GameObject timerGameObject;
    [SerializeField]
    UILabel timerLabel;
    int timerValue;
    bool clicked = false;

    /// <summary>
    /// Notification ids passed to StaticNotificationController. SetUp sends one of the two and
    /// cancels the other.
    /// </summary>
    [NonSerialized]
    public int haveChestsNotificationId = 101;

    [NonSerialized]
    public int chestAwaitingNotificationId = 100;

    private LvlModel lvlModel;
    private Assets.scripts.moduleImplementations.GEManagerImpl.geModelManager.models.ResourceModel resource;
    private ResourceTimer timer;

    public int levelsCompleteInEpisode;

    /// <summary>
    /// Seconds left until the resource restores, or 0 when SetUp has not created a timer.
    /// </summary>
    public float TimerValue
    {
        get
        {
            if (timer == null)
            {
                return 0;
            }
            return (float)timer.TimeToRestore.TotalSeconds;
        }
    }

    /// <summary>
    /// Static, so one format string is shared by every instance. It is set by SetUp and OnLocalize,
    /// and ToTimeFormat depends on it.
    /// </summary>
    private static string timeFormat;

    public void SetUp(LvlModel lvl)
    {
        // A null level hides the button and cancels both notifications.
        if (lvl == null)
        {
            StaticNotificationController.CancelNotification(chestAwaitingNotificationId);
            StaticNotificationController.CancelNotification(haveChestsNotificationId);
            gameObject.SetActive(false);
            return; 
        }   
        gameObject.SetActive(true);

        timeFormat = Localization.Get("time_h_m");
        var geManager = (AbstractGEManager)ComponentProvider.GetProviderComponent(typeof(AbstractGEManager));
        var modelManager = geManager.getModelManager() as CommonGEModelManager;
        var udManager = geManager.getUserDataManager() as QUAVATRAUserDataManger;

        resource = modelManager.FreeSpinOfFortuneWheelResource;

        // With a value of 0, the timer is shown and the waiting notification is scheduled for
        // TimeToRestore. Otherwise the have-chests notification is sent at once.
        if (resource.ResourceUserData.Value == 0)
        {
            timer = udManager.GetResourceTimer(resource);
            timerGameObject.SetActive(true);
            StaticNotificationController.CancelNotification(haveChestsNotificationId);
            StaticNotificationController.idToNotification[chestAwaitingNotificationId].Delay = resource.ResourceUserData.TimeToRestore;
            StaticNotificationController.SendNotification(chestAwaitingNotificationId);
        }
        else
        {
            StaticNotificationController.CancelNotification(chestAwaitingNotificationId);
            StaticNotificationController.SendNotification(haveChestsNotificationId);
        }

        lvlModel = lvl;
        if (levelLabel != null)
        {
            levelLabel.text = lvl.Title;
        }
    }

    public void Click()
    {
        if (Singleton<PopupManager>.Instance.popupCount > 0)
        { 
            return;
        }
        HardClick();
    }

    /// <summary>
    /// The clicked flag blocks repeat openings until the popup's second callback clears it. Clicks
    /// are also ignored while a dialogue conversation is running.
    /// </summary>
    public void HardClick()
    {
        if (clicked || PixelCrushers.DialogueSystem.DialogueManager.IsConversationActive)
        {
            return;
        }
        
        clicked = true;
        
        // A visible timer means the chests popup opens in its disabled state. Otherwise it is
        // given the episode progress and the level.
        if (timerGameObject.activeSelf)
        {
            Singleton<PopupManager>.Instance.OpenPopup(
            "ChestPopups/OpenChestsPopup",
            popup => { (popup as ChestsPopup).InitDisabled(this); },
            popup => { clicked = false; });
        }
        else
        {
            Singleton<PopupManager>.Instance.OpenPopup(
                "ChestPopups/OpenChestsPopup",
                popup =>
                {
                    var chestsPopup = (ChestsPopup)popup;

                    chestsPopup.InitStandart(levelsCompleteInEpisode, lvlModel);
                },
                popup => { clicked = false; });
        }
    }

    private void Update()
    {
        if (!timerGameObject.activeSelf)
        {
            return;
        }
        if (resource == null)
        {
            return;
        }

        // The label only updates while at least a minute remains. Example: 3725 s becomes 62 + 1 =
        // 63 minutes, shown as 1 hour and 3 minutes.
        if (timer.TimeToRestore.TotalSeconds >= 60)
        {
            timerLabel.text = ToTimeFormat((int) timer.TimeToRestore.TotalSeconds/60 + 1);
        }

        // Once the resource refills, the timer hides itself. The next click then opens the
        // standard popup.
        if (resource.ResourceUserData.Value > 0)
        {

            timerGameObject.SetActive(false);

        }
    }

    /// <summary>
    /// Pads 0 through 9 to two characters. For example, 7 becomes "07".
    /// </summary>
    public static string ToTwoDigFormat(int x)
    {
        if (x < 10)
        {
            return "0" + x.ToString();
        }
        return x.ToString();
    }

    /// <summary>
    /// Splits a count of minutes into hours and minutes for timeFormat.
    /// </summary>
    public static string ToTimeFormat(int t)
    {
        return String.Format(timeFormat, t/60, t%60);
    }

    private void Awake()
    {
        SceneComponentProvider.RegisterComponent(GetType(), this);
    }

    public virtual void OnLocalize()
    {
        timeFormat = Localization.Get("time_h_m");
    }

    private float sinceLastTick = 60;
}
