/*
 * Runs a rewarded purchase button with a usage limit. Completing the product's purchase records a
 * reward in PlayerPrefs, and the on/off button pair is switched from that record. Start subscribes
 * and sets the first button state, and OnDestroy unsubscribes. NeedToShowAds and AdsShowen share
 * two PlayerPrefs keys: a Unix timestamp of the last reward and a reward count. The limit
 * therefore survives restarts and applies to any instance that uses the same keys.
 */
using BillingModule;
using UnityEngine;
using Assets.modules.utils;

public class AdsRewardController : MonoBehaviour
{
    [SerializeField]
    [Header("Контроллер с продуктом рекламы")]
    BaseProductController adsProductController;

    [Header("Включенная и выключенная кнопки")]
    [SerializeField]
    GameObject adsButtonOn;
    [SerializeField]
    GameObject adsButtonOff;

    [Header("Количество раз в N часов показа")]
    [SerializeField]
    int adsShowTimes = 3;
    [SerializeField]
    [Header("Промежуток времени показа")]
    int adsShowHours = 4;


    [SerializeField]
    [Header("Константы ключей для сохранения")]
    protected string prefsDateKey = "movesRewardDate";
    [SerializeField]
    protected string prefsCountKey = "movesRewardCount";




    /// <summary>
    /// With no product controller assigned, nothing is subscribed and both buttons keep their scene
    /// state; NeedToShowAds would otherwise dereference the missing controller.
    /// </summary>
    void Start()
    {
        if (adsProductController == null)
        {
            return;
        }
        adsProductController.PurchasingCompleted += OnPurchaseComplete;
        CheckShowAds();
    }

    void OnDestroy()
    {
        if (adsProductController == null)
        {
            return;
        }
        adsProductController.PurchasingCompleted -= OnPurchaseComplete;
    }

    void OnPurchaseComplete(BaseProductController controller)
    {
        AdsShowen();
    }

    /// <summary>
    /// Allows the button when the product can be bought and either adsShowHours have passed since
    /// the last reward or fewer than adsShowTimes rewards are counted. Example with the defaults:
    /// three quick rewards give a count of 3, so the button stays off until 14400 s after the third
    /// reward, because each reward moves the stored time. The first check after that resets the
    /// count to 0.
    /// </summary>
    protected virtual bool NeedToShowAds()
    {
        if(!adsProductController.IsPurchaseAvailable()) {
            return false;
        }
        int cureTime = TimeUtils.GetUnixTimeStamp();
       
        //Если время еще не проставлялось, сохраняем его.
        if (!PlayerPrefs.HasKey(prefsDateKey))
        {
            // Seeding the time on first use starts a window now; the count key is still absent, so
            // GetInt reads it as 0.
            PlayerPrefs.SetInt(prefsDateKey, cureTime);
        }

        //Время в секундах в соответствии с характеристиками
        double seconds = System.TimeSpan.FromHours(adsShowHours).TotalSeconds;
       
        //Время последнего показа рекламы
        int saveTime = PlayerPrefs.GetInt(prefsDateKey);
        
        if (cureTime - saveTime >= seconds)
        {
            //Сбрасываем количество показов рекламы, если проходит определенное время
            PlayerPrefs.SetInt(prefsCountKey, 0);
            return true;
        }
        else {
            //показываем, если показывали меньше, чем было время
            if (PlayerPrefs.GetInt(prefsCountKey) < adsShowTimes)
            {
                return true;
            }
        }
        return false;
    }

    //Тут проверяем и устанавливаем кнопки, на показ.
    void CheckShowAds()
    {
        // Button state is decided only here, called from Start and after each reward.
        if(NeedToShowAds())
        {
            if (adsButtonOff != null)
            {
                adsButtonOff.SetActive(false);
            }
            if (adsButtonOn != null)
            {
                adsButtonOn.SetActive(true);
                // The UIButton is enabled together with activating the object so the on button
                // also accepts clicks.
                UIButton owner = adsButtonOn.GetComponent<UIButton>();
                owner.isEnabled = true;
            }
        }else
        {
            if(adsButtonOff != null)
            {
                adsButtonOff.SetActive(true);
            }
            if(adsButtonOn != null)
            {
                adsButtonOn.SetActive(false);
                UIButton owner = adsButtonOn.GetComponent<UIButton>();
                owner.isEnabled = false;
            }
        }
    }

    //Реклама показана, заносим данные в prefs
    void AdsShowen()
    {
        // Stores the reward time and increments the count, treating a missing key as 0, then
        // re-evaluates the buttons so reaching the limit switches to the off button at once.
        int cureTime = TimeUtils.GetUnixTimeStamp();
        PlayerPrefs.SetInt(prefsDateKey, cureTime);

        int count = 0;
        if (PlayerPrefs.HasKey(prefsCountKey))
        {
            count = PlayerPrefs.GetInt(prefsCountKey);
        }
        count++;
        PlayerPrefs.SetInt(prefsCountKey, count);
        CheckShowAds();
    }
}
