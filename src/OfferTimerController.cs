/*
 * Shows an offer icon with a minutes:seconds countdown while a named persistent timer runs, and
 * opens the offer popup on click. A stored offerPref value of 1 marks the offer as done. In that
 * case Start hides the icon and leaves the timer unset, so Update does nothing. Closing the popup
 * with the value set also hides the icon and ends the timer.
 */
using Assets.Modules.PopupManager;
using Assets.Modules.utils;
using Assets.Modules.utils.DeviceStatus;
using Assets.Modules.utils.singletone;
using UnityEngine;

public class OfferTimerController : MonoBehaviour
{
    [SerializeField]
    protected UILabel timerLabel;

    [SerializeField]
    public string salePopup = "Offers/FoundTreasure/OfferFoundTreasure";

    [SerializeField]
    protected GameObject saleObject;

    [SerializeField]
    protected string timerName;

    [SerializeField]
    protected string offerPref;

    protected PersistentNotMonoBehaviourTimer timer;
    protected DeviceStatus deviceStatus;

    private static UserDataBinder userDataBinder
    {
        get { return ComponentProvider.GetProviderComponent(typeof(UserDataBinder)) as UserDataBinder; }
    }

    protected virtual void Start()
    {
        if (userDataBinder.GetInt(offerPref, -1) == 1)
        {
            saleObject.SetActive(false);
            return;
        }

        timer = PersistentNotMonoBehaviourTimer.GetTimerByName(timerName);

        deviceStatus = DeviceStatus.Instance;
        // Without DeviceStatus the countdown still runs; only the orientation subscription is
        // skipped.
        if (deviceStatus == null)
            return;

        deviceStatus.OnOrientationChange += OrientationChange;
        OrientationChange(deviceStatus.Orientation);
    }

    protected virtual void Update()
    {
        if (timer == null)
            return;

        // The icon is hidden every frame while TimeToStop is zero or less.
        if (timer.TimeToStop > 0)
        {
            saleObject.SetActive(true);
            timerLabel.text = ShowTime();
        }
        else
        {
            saleObject.SetActive(false);
        }
    }

    public virtual void OnClick()
    {
        // Both close callbacks run the same check, so every way of closing the popup re-reads the
        // purchase flag.
        Singleton<PopupManager>.Instance.OpenPopup(salePopup,
            null,
            (popup) =>
            {
                OnPopupClose();
            },
            (popup) =>
            {
                OnPopupClose();
            }
        );
    }

    private void OnPopupClose()
    {
        if (userDataBinder.GetInt(offerPref, -1) == 1)
        {
            saleObject.SetActive(false);
            timer.EndCount();
        }
    }

    protected virtual string ShowTime()
    {
        float fTime = timer.TimeToStop;

        // Example: 125.7 seconds gives 2 minutes and 5 seconds, shown as 2:05, with fractions
        // dropped.
        int iMin = (int) (fTime/60);
        int iSec = (int) (fTime%60);
        string strSec = iSec < 10 ? "0" + iSec : iSec.ToString();

        return string.Format("{0}:{1}", iMin, strSec);
    }

    private void OrientationChange(DeviceOrientation orientation)
    {
        IOSDevicesFix(orientation);
    }

    private void IOSDevicesFix(DeviceOrientation orientation)
    {
    }
}
