/*
 * Shows the free booster popups configured for the level just won, one after another, then raises
 * Finished. Init must set the level before Run, which restarts at the first entry.
 * _freeBoosterIndex is shared by the scan and the popup callbacks, so each popup is set up from
 * the entry that opened it.
 */
using System;
using System.Collections.Generic;
using Assets.Modules.PopupManager;
using Assets.Modules.utils.singletone;
using Assets.scripts.lobby.popups;
using UnityEngine;

public class FreeBoostersScenario : MonoBehaviour
{
  [SerializeField]
  private string _freeBoosterPopupName = "FreeBoosterPopup/jb_FreeBoosterPopup";
  public event Action Finished;
  [SerializeField]
  private List<FreeBoostersScenario.FreeBoosterRotation> freeBoosters = new List<FreeBoostersScenario.FreeBoosterRotation>();
  private int _freeBoosterIndex;
  private LvlModel currentLevel;

  public void Init(LvlModel lvl)
  {
    currentLevel = lvl;
  }

  public void Run()
  {
    _freeBoosterIndex = 0;
    CheckNextFreeBooster();
  }

  private bool CheckForAppearanceOfBooster()
  {
    // An entry counts as new only while PlayerPrefs has no key made of its booster resource name
    // followed by its level name.
    return !PlayerPrefs.HasKey(FreeBoosterType.resourcesNames[(int) freeBoosters[_freeBoosterIndex].boosterType] + freeBoosters[_freeBoosterIndex].lvlOfAppearance);
  }

  private void OnBoosterPopupOpened(Popup sender)
  {
    sender.GetComponent<FreeBoosterPopup>().InitPopup(FreeBoosterType.CreateByEnum(freeBoosters[_freeBoosterIndex].boosterType), freeBoosters[_freeBoosterIndex].amount, freeBoosters[_freeBoosterIndex].lvlOfAppearance);
  }

  private void OnBoosterPopupClosed(Popup sender)
  {
    ++_freeBoosterIndex;
    // CheckNextFreeBooster raises Finished itself once the list is exhausted, so Finished is
    // raised here only when it is not called.
    if (_freeBoosterIndex < freeBoosters.Count || Finished == null)
    {
      CheckNextFreeBooster();
      return;
    }
    Finished();
  }

  private void CheckNextFreeBooster()
  {
    while (_freeBoosterIndex < freeBoosters.Count)
    {
      // Entries whose level name differs, or that were already recorded, are skipped.
      if (currentLevel.Name == freeBoosters[_freeBoosterIndex].lvlOfAppearance && CheckForAppearanceOfBooster())
      {
        WinPopup winPopup = FindObjectOfType<WinPopup>();
        // The win popup is moved far off to the side so it is out of view while the booster popup
        // shows.
        if (winPopup != null)
          winPopup.transform.position = new Vector3(10000.0f, 0.0f, 0.0f);
        Singleton<PopupManager>.Instance.OpenPopup(_freeBoosterPopupName, OnBoosterPopupOpened, OnBoosterPopupClosed);
        return;
      }
      else
        ++_freeBoosterIndex;
    }
    if (Finished == null)
      return;
    Finished();
  }

  [Serializable]
  public class FreeBoosterRotation
  {
    public FreeBoosterEnum boosterType;
    public int amount;
    public string lvlOfAppearance;
  }
}
