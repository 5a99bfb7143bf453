/*
 * Shows a locked bonus level with a countdown to its unlock and a purchase that unlocks it. SetUp
 * stores the level, sends the show event, builds the character view and starts the countdown. A
 * completed purchase sets IsBonusLvlUnlocked and closes the popup, which the caller's close
 * callback then reads.
 */
using System;
using System.Collections;
using Assets.modules.BillingModule_git.ProductControllers;
using Assets.Modules.PopupManager;
using Assets.Modules.utils.singletone;
using Assets.scripts.lobby.popups;
using Assets.scripts.lobby.popups.bonusCharacterViewFactory;
using BillingModule;
using UnityEngine;

namespace Assets.subProjects.PlushCrush.Popups
{
  public class PCBonusLevelTimeLockPopup : BaseNGUIPopup
  {
    [SerializeField]
    private BonusCharacterViewFactory _characterFactory;
    [SerializeField]
    private Transform _characterParent;
    [SerializeField]
    private UILabel TimeLabel;
    [SerializeField]
    private string _localizationKey;

    public bool IsBonusLvlUnlocked { get; private set; }
    protected LvlModel bonusLvlModel;

    public BaseProductController bonusLvlUnlockProductController;


    public void SetUp(int seconds, LvlModel lvlModel)
    {
      // Must be set first, because the show and click events read its Name.
      bonusLvlModel = lvlModel;
      SendShowEvent();
      SetCharacter(lvlModel);
      StartCoroutine(TimeChange(seconds));
    }

    /// <summary>
    /// The label first shows seconds minus one, then counts down once per real-time second,
    /// unaffected by time scale; for example, 3 shows 2, 1, 0 and then stops. It stops early if the
    /// object is deactivated, and shows nothing for zero or negative input.
    /// </summary>
    private IEnumerator TimeChange(int seconds)
    {
      TimeSpan time = TimeSpan.FromSeconds(seconds);
      if(time.TotalSeconds <= 0)
        yield break;
      while(gameObject.activeSelf)
      {
        if(time.TotalMilliseconds <= 0)
          yield break;
        time = time.Subtract(TimeSpan.FromSeconds(1));
        TimeLabel.text = GetTimeString(time);
        yield return new WaitForSecondsRealtime(1.0f);
      }
    }

    /// <summary>
    /// With a localized format, minutes are rounded up: 2h10m5s gives 2 and 11, and 2h59m30s gives
    /// 3 and 0. Without one, hours, minutes and seconds are shown as two-digit fields.
    /// </summary>
    protected string GetTimeString(TimeSpan t)
    {
      if(_localizationKey != null)
      {
        string timeString = Localization.Get(_localizationKey);
        if(timeString != null)
        {
          if(t.Minutes >= 59)
            return string.Format(timeString, t.Hours + 1, 0);
          else
            return string.Format(timeString, t.Hours, t.Minutes + 1);
        }
      }

      return string.Format("{0:D2}:{1:D2}:{2:D2}", t.Hours, t.Minutes, t.Seconds);
    }

    #region BaseNGUIPopup
    protected override void Start()
    {
      base.Start();
      if(bonusLvlUnlockProductController != null)
      {
        bonusLvlUnlockProductController.PurchasingCompleted += OnPurchaseSuccessCompletedEvent;
      }
    }

    /// <summary>
    /// The flag is set before closing so the close callback sees it.
    /// </summary>
    private void OnPurchaseSuccessCompletedEvent(BaseProductController sender)
    {
      IsBonusLvlUnlocked = true;
      Singleton<PopupManager>.Instance.closePopup(this, false);
    }
    #endregion

    protected void SetCharacter(LvlModel lvl)
    {
      if (_characterParent == null)
        return;

      var characterView = _characterFactory.CreateCharacterView(lvl, _characterParent);
      if (characterView == null)
        return;

      characterView.gameObject.transform.localScale = Vector3.one;
      characterView.gameObject.SetActive(true);
    }
    protected void SendShowEvent()
    {
      Popup.SendDesignEvent("INITME", "BonusLevel_TimeLock", bonusLvlModel.Name, "Show");
    }

    public void SendClickEvent()
    {
      Popup.SendDesignEvent("INITME", "BonusLevel_TimeLock", bonusLvlModel.Name, "Click");
    }
  }
}
