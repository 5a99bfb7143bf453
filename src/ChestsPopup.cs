/*
 * Popup that shows three chests in one of two setups. InitStandart shows opened and closed chests,
 * the next award and the key count. InitDisabled greys all chests out and shows a countdown that
 * Update copies from a ChestPlayButton; when the countdown reaches zero, the popup calls
 * onCloseButton. Play opens the level-targets popup, but only after InitStandart has stored a
 * level model.
 */
using Assets.Modules.utils.singletone;
using Assets.scripts.lobby.popups;
using PixelCrushers.DialogueSystem;
using System;
using UnityEngine;

public class ChestsPopup : Assets.Modules.PopupManager.BaseNGUIPopup
{

    public const string prefabName = "ChestPopups/OpenChestsPopup";

    [SerializeField]
    [Header("Сундучки")]
    private  GameObject[] chestsDisabled;
    [SerializeField]
    private  GameObject[] chestsClosed;
    [SerializeField]
    private  GameObject[] chestsOpened;

    [SerializeField]
    [Header("награды за сундуки")]
    private GameObject awardArea;
    [SerializeField]
    private GameObject[] awardKinds;
    [SerializeField]
    private UILabel keyCountLabel;

    [SerializeField]
    [Header("Для схемы с таймером")]
    private UIButton playButton;

    [SerializeField]
    private GameObject timerArea;

    [SerializeField]
    private UILabel timerLabel;

    LvlModel lvlModel;

    /// <summary>
    /// A chest opens when keyCount reaches its threshold in ChestProgressController.awardAt;
    /// otherwise it stays closed. An award icon shows on a closed chest if it is chest 0 or if the
    /// previous chest's threshold is met. The label's denominator is fixed at 15. Each array needs
    /// at least three entries.
    /// </summary>
    public void InitStandart(int keyCount, LvlModel model)
    {
        lvlModel = model;

        awardArea.SetActive(true);
        keyCountLabel.text =keyCount.ToString()+"/"+15;
        for (int i = 0; i < 3; i++)
        {
            if (keyCount >= ChestProgressController.awardAt[i])
            {
                chestsOpened[i].SetActive(true);
            }
            else
            {
                chestsClosed[i].SetActive(true);
                if (i == 0 || keyCount>= ChestProgressController.awardAt[i-1])
                {
                    awardKinds[i].SetActive(true);
                }
            }
        }
    }

    /// <summary>
    /// Storing the button is what makes Update start tracking the timer. lvlModel stays null here,
    /// so Play does nothing in this setup.
    /// </summary>
    public void InitDisabled(ChestPlayButton button)
    {
        for(int i=0;i<3;i++)
        {
            chestsDisabled[i].SetActive(true);
        }

        playButton.isEnabled = false;
        timerArea.SetActive(true);
        chestPlayButton = button;
    }


    public void Play()
    {
        if(lvlModel==null)
        {
            return;
        }
        popupManger.OpenPopup("LevelTargets/pc_LevelTargetsPopup", p => (p as CatsLevelTargetsPopup).Setup(lvlModel));
    }


    Assets.Modules.PopupManager.PopupManager cachedPopupManager;
    /// <summary>
    /// Looks up the PopupManager singleton on first use and caches it.
    /// </summary>
    Assets.Modules.PopupManager.PopupManager popupManger { get { if (cachedPopupManager == null) cachedPopupManager = Singleton<Assets.Modules.PopupManager.PopupManager>.Instance; return cachedPopupManager; } }

    ChestPlayButton chestPlayButton;

    /// <summary>
    /// Starts at -1, so the first Update with any timer value more than half a second away from -1
    /// refreshes the label.
    /// </summary>
    float myTimerValue = -1;
    void Update()
    {
        if(chestPlayButton==null)
        {
            return;
        }

        // Refreshes only when the button's timer has moved more than 0.5 from the cached value.
        // The label gets whole minutes plus one: 125 seconds gives 125/60+1 = 3.
        if(Math.Abs(myTimerValue-chestPlayButton.TimerValue)>0.5f)
        {
            myTimerValue = chestPlayButton.TimerValue;
            timerLabel.text = ChestPlayButton.ToTimeFormat((int)myTimerValue/60+1);
        }

        // A timer at or below zero calls onCloseButton on every Update from then on.
        if(myTimerValue<=0)
        {
            onCloseButton();
        }
    }
}
