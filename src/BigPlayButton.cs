/*
 * A lobby play button that opens a popup for the level given in SetUp. For chest entries it opens
 * the out-of-levels popup; otherwise it opens the level-targets popup, or the event variant while
 * the cocktail event is active. After three straight recent losses it may first show an amulet
 * offer, with the targets popup chained to that offer's close. The clicked flag blocks repeat
 * clicks: it is set on the first accepted click and cleared only when the targets popup closes.
 * Click refuses to run while any popup is open, while HardClick skips that check. Awake registers
 * the instance with the scene component provider.
 */
using Assets.Modules.PopupManager;
using Assets.Modules.utils.singletone;
using Assets.scripts.Controllers.UserProfileControllers;
using Assets.scripts.moduleImplementations.GEManagerImpl.geModelManager.models;
using GEM;
using Assets.scripts.Models.UserProfile;
using PixelCrushers.DialogueSystem;
using System;
using System.Collections.Generic;
using UnityEngine;

public class BigPlayButton : MonoBehaviour
{
    /// <summary>
    /// HardClick and OpenLevelTargetsPopup open this path whenever isChest is set.
    /// </summary>
    private const string runOutOfLevelsPopupFix = "ChestPopups/StayWIthUsPopup";

    [SerializeField]
    private UILabel levelLabel;

    /// <summary>
    /// Indexed by offer tier 0 to 2, in parallel with amuletResourceName.
    /// </summary>
    [SerializeField]
    [Header("Попапы оферов проигрышей")]
    private string[] amuletOffers;

    [SerializeField]
    private string[] amuletResourceName;

    [SerializeField]
    private string levelTargetsPopup = "LevelTargets/pc_LevelTargetsPopup";

    [SerializeField]
    private string cocktailTargetsPopup = "pc_levelTargetsEventPopup/pc_LevelTargetsEventPopup";

    private CocktailEventController eventController
    {
        get
        {
            return SceneComponentProvider.GetComponent(typeof(CocktailEventController)) as CocktailEventController;
        }
    }

    [SerializeField]
    private string runOutOfLevelsPopup = "ChestPopups/StayWIthUsPopup";

    /// <summary>
    /// Season1 level numbers at which offer tiers 0, 1 and 2 become available.
    /// </summary>
    private int[] amuletUnlockLvlNum = { 11, 16, 21 };

    private string TargetsPopup
    {
        get
        {
            if(eventController != null && eventController.IsEventActive)
            {
                return cocktailTargetsPopup;
            }
            return levelTargetsPopup;
        }
    }

    private LvlModel lvlModel;
    private bool isChest;
    private bool clicked = false;
    private const string keyPrefix = "amuletOffer";
    private AbstractGEManager abstractGEManager;

    public void SetUp(LvlModel lvl, bool isChest)
    {
        lvlModel = lvl;
        this.isChest = isChest;
        // A null level clears the label and returns before any level data is loaded.
        if (lvlModel == null)
        {
            levelLabel.text = string.Empty;
            return;
        }

        levelLabel.text = lvl.Name;

        var manager = ComponentProvider.GetProviderComponent(typeof(AbstractGEManager)) as
            AbstractGEManager;

        CommonGEModelManager modelManager = manager.getModelManager() as CommonGEModelManager;
        modelManager.loadLvlInGameData(lvl, null);
    }

    public void HardClick()
    {
        // A repeat click while the popup is opened but not active reopens it. The method still
        // returns below, because clicked stays set.
        if(clicked)
        {
            var popup = isChest ? runOutOfLevelsPopupFix : TargetsPopup;
            if (Singleton<PopupManager>.Instance.IsPopupOpened(popup) &&
                !Singleton<PopupManager>.Instance.IsPopupActive(popup))
            {
                OpenLevelTargetsPopup();
            }
        }

        // A running dialogue conversation also blocks the click.
        if (clicked || DialogueManager.IsConversationActive)
        {
            return;
        }

        clicked = true;

        int offerNum;
        if (lvlModel != null && IsShowAmuletOffer(out offerNum))
        {
            var manager = ComponentProvider.GetProviderComponent(typeof(AbstractGEManager)) as
                AbstractGEManager;
            var userDataManager =
                manager.getUserDataManager() as PCGEUserDataManger;

            // Level numbers are one-based. From level 26 on, the offer is marked in PlayerPrefs
            // under keyPrefix + resource name + level number.
            int lvlNum = 1 + lvlModel.calcLvlNumber();
            if (lvlNum >= 26)
            {
                PlayerPrefs.SetInt(keyPrefix + amuletResourceName[offerNum] + lvlNum, 1);
                PlayerPrefs.Save();
            }
            // The third callback, the same position that resets clicked in OpenLevelTargetsPopup,
            // opens the targets popup after the offer.
            Singleton<PopupManager>.Instance.OpenPopup(amuletOffers[offerNum],
                null,
                popup=>OpenLevelTargetsPopup());
            return;
        }

        OpenLevelTargetsPopup();
    }

    private bool IsShowAmuletOffer(out int offerNum)
    {
        offerNum = 0;
        int lvlNum = 1 + lvlModel.calcLvlNumber();
        var isSeason1 = lvlModel.Episode.Season.Name == "season1";

        // In season1, levels below 11 never get an offer.
        if (lvlNum < amuletUnlockLvlNum[0] && isSeason1)
        {
            return false;
        }
        
        List<UserLevelModel> lvlModels =
            Singleton<UserProfileController>.Instance.UserProfile.LevelModels;

        int count = 0;
        // Counts losses among the last three or fewer entries of level history. A history shorter
        // than three entries can never reach the required count.
        for (int i = Math.Max(lvlModels.Count - 3, 0); i < lvlModels.Count; i++)
        {
            if (!lvlModels[i].IsWin)
            {
                count++;
            }
        }

        if (count < 3)
        {
            return false;
        }

        // From level 22, or in any other season, the tier comes from the level's difficulty.
        // Otherwise level 21+ gives 2, 16+ gives 1, and lower gives 0. For example, season1 level
        // 18 gives tier 1.
        if (lvlNum >= 22 || !isSeason1 )
        {
            offerNum = GetDifficultyCategory(lvlModel.InGame.DifficultLevel);
        }
        else if (lvlNum >= amuletUnlockLvlNum[2])
        {
            offerNum = 2;
        }
        else if (lvlNum >= amuletUnlockLvlNum[1])
        {
            offerNum = 1;
        }
        else
        {
            offerNum = 0;
        }

        // Owning any amulet resource at all suppresses the offer.
        for (int i = 0; i < amuletResourceName.Length; i++)
        {
            if (GetBoostAmount(amuletResourceName[i]) > 0)
            {
                return false;
            }
        }

       
        // A stored "1" for this tier and level means the offer has already been shown.
        string str = UserDataBinder.Instance.GetString(keyPrefix + amuletResourceName[offerNum] + lvlNum, 
            string.Empty);
        if (str == "1")
        {
            return false;
        }

        return true;
    }

    private int GetBoostAmount(string rname)
    {
        // The manager is looked up once and cached for later calls.
        if (abstractGEManager == null)
        {
            abstractGEManager = ComponentProvider.GetProviderComponent(typeof(AbstractGEManager)) as
                AbstractGEManager;
        }
        
        CommonGEModelManager modelManager = abstractGEManager.getModelManager() as CommonGEModelManager;
        var resModel = (ResourceModel)modelManager.getModelByName(typeof(ResourceModel), rname);

        return resModel.ResourceUserData.Value;
    }

    /// <summary>
    /// Difficulty 7 or more gives tier 2, 5–6 gives 1, and lower gives 0.
    /// </summary>
    private int GetDifficultyCategory(int x)
    {
        if (x >= 7)
        {
            return 2;
        }
        else if (x >= 5)
        {
            return 1;
        }

        return 0;
    }

    public void Click()
    {
        // Any open popup blocks a normal click.
        if (Singleton<PopupManager>.Instance.popupCount > 0)
        {
            return;
        }
        HardClick();
    }

    private void OpenLevelTargetsPopup()
    {
        // The setup callback passes the level to the targets popup, but not for the chest popup.
        // The close callback clears clicked so the button works again.
        Singleton<PopupManager>.Instance.OpenPopup(
            isChest ? runOutOfLevelsPopupFix : TargetsPopup,
            popup =>
            {
                if (!isChest)
                {
                    CatsLevelTargetsPopup targetsPopup = (CatsLevelTargetsPopup)popup;
                    targetsPopup.Setup(lvlModel);
                }
            },
            popup => clicked = false);
    }

    private void Awake()
    {
        // This registration lets other code find the button through SceneComponentProvider by its
        // type.
        SceneComponentProvider.RegisterComponent(this.GetType(), this);
    }
}
