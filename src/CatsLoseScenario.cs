/*
 * Runs after a loss and may insert an amulet offer popup before the normal continuation of the
 * lose flow. IsShowAmuletOffer decides whether an offer is due and picks one of three offer
 * indices. It weighs the level number, season, recent losses, difficulty, amulets already owned or
 * used and a per-level "already shown" flag kept through UserDataBinder. TryShowAmuletOffers
 * stores that flag, then opens the popup and defers the base handler to its callbacks. When the
 * player leaves mid-level, breakInGame makes the same decision and hands the index, or -1, to
 * LobbyToInGamePasser.
 */
using System;
using System.Collections.Generic;
using Assets.Modules.PopupManager;
using Assets.Modules.utils.singletone;
using Assets.scripts.controllers;
using Assets.scripts.Controllers.UserProfileControllers;
using Assets.scripts.moduleImplementations.GEManagerImpl.geModelManager.models;
using Assets.scripts.Models.UserProfile;
using Assets.Scripts.inGame.scenarios;
using PixelCrushers.DialogueSystem;
using UnityEngine;

/// <summary>
/// Сценарий для Cats's проигрыша.
/// </summary>
public class CatsLoseScenario : BaseLoseScenario
{
    /// <summary>
    /// amuletOffers, amuletResourceName and amuletUnlockLvlNum are read in parallel by offer index.
    /// Indices 0 to 2 of amuletUnlockLvlNum are read, and offerNum can reach 2, so each array needs
    /// at least three entries.
    /// </summary>
    [SerializeField]
    [Header("Настройки попапов акций")]
    private string[] amuletOffers;
    [SerializeField]
    private string[] amuletResourceName;
    [SerializeField]
    private int[] amuletUnlockLvlNum;

    /// <summary>
    /// The shown flag is keyed as prefix + resource name + level number, with the value "1". For
    /// example, resource name R on level 12 gives "amuletOfferR12".
    /// </summary>
    public const string amuletOfferKeyPrefix = "amuletOffer";

    private AbstractGEManager abstractGEManager;
    private UserDataBinder userDataBinder;

    protected override void Awake()
    {
        base.Awake();
        userDataBinder = ComponentProvider.GetProviderComponent(typeof(UserDataBinder)) as UserDataBinder;
    }

    /// <summary>
    /// When an offer opens, the base handler runs later from the popup callbacks, so it must not
    /// also run here.
    /// </summary>
    protected override void OnPrelosePopupClosed()
    {
        if (TryShowAmuletOffers())
        {
            return;
        }
        base.OnPrelosePopupClosed();
    }

    protected override void goToLobby()
    {
        DialogueManager.QuestSceneManager.LoadLastQuestScene();
    }

    private bool TryShowAmuletOffers()
    {
        if (inGameCycleController == null)
        {
            return false;
        }

        int offerNum;
        if (!IsShowAmuletOffer(out offerNum))
        {
            return false;
        }
        int lvlNum = 1 + inGameCycleController.CurrentLvl.calcLvlNumber();
        // The flag is written before the popup opens, so another loss on the same level won't
        // offer the same amulet again.
        userDataBinder.SavePrefsModifications(amuletOfferKeyPrefix + amuletResourceName[offerNum] + lvlNum, "1");
        // Both delegates passed to OpenPopup resume the base lose flow, whichever one the popup
        // manager invokes.
        Singleton<PopupManager>.Instance.OpenPopup(amuletOffers[offerNum], null, delegate (Popup popup)
        {
            base.OnPrelosePopupClosed();
        }, delegate (string popup)
        {
            base.OnPrelosePopupClosed();
        });

        return true;
    }

    private bool IsShowAmuletOffer(out int offerNum)
    {
        offerNum = 0;
        int lvlNum = 1 + inGameCycleController.CurrentLvl.calcLvlNumber();
        // In "season1", levels below the first unlock level never get an offer. Other seasons skip
        // this gate.
        bool mainSeason = inGameCycleController.CurrentLvl.Episode.Season.Name == "season1";
        if (lvlNum < amuletUnlockLvlNum[0] && mainSeason)
        {
            return false;
        }

        List<UserLevelModel> levelModels = Singleton<UserProfileController>.Instance.UserProfile.LevelModels;
        int losesInARow = 0;
        // Counts losses among at most the last three profile level records. The count reaches 3
        // only when all three exist and are losses.
        for (int i = Math.Max(levelModels.Count - 3, 0); i < levelModels.Count; i++)
        {
            if (!levelModels[i].IsWin)
            {
                losesInARow++;
            }
        }
        // From level 26 on, an offer needs the last three recorded levels to be lost.
        if (lvlNum >= 26 && losesInARow < 3)
        {
            return false;
        }

        // From level 26 on, or outside the main season, the offer follows the level difficulty;
        // otherwise it follows the unlock thresholds from highest to lowest. For example,
        // difficulty 6 gives category 1.
        if (lvlNum >= 26 || !mainSeason)
        {
            offerNum = GetDifficultyCategory(inGameCycleController.CurrentLvl.InGame.DifficultLevel);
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

        // Owning any amulet at all, not only the selected one, suppresses the offer.
        for (int i = 0; i < amuletResourceName.Length; i++)
        {
            if (GetBoostAmount(amuletResourceName[i]) > 0)
            {
                return false;
            }
        }
        string wasOfferShowed = userDataBinder.GetString(amuletOfferKeyPrefix + amuletResourceName[offerNum] + lvlNum, string.Empty);
        if (wasOfferShowed == "1")
        {
            return false;
        }

        // Starting the level with the selected amulet also marks the offer as shown, without
        // showing it.
        if (WasStartedWithAmulet(amuletResourceName[offerNum]))
        {
            userDataBinder.SavePrefsModifications(amuletOfferKeyPrefix + amuletResourceName[offerNum] + lvlNum, "1");
            return false;
        }

        return true;
    }

    private bool WasStartedWithAmulet(string amuletName)
    {
        IEnumerable<string> boostsUsed = LobbyToInGamePasser.getInstance().StartBoostUsage;
        foreach (var boost in boostsUsed)
        {
            if (boost == amuletName)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Difficulty 7 and above maps to 2, 5 or 6 maps to 1, and anything lower maps to 0.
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

    /// <summary>
    /// Resolves the manager lazily on first use and returns the stored Value of the named
    /// ResourceModel.
    /// </summary>
    private int GetBoostAmount(string rname)
    {
        if (abstractGEManager == null)
        {
            abstractGEManager = (AbstractGEManager)ComponentProvider.GetProviderComponent(typeof(AbstractGEManager));
        }

        var models = abstractGEManager.getModelManager() as GEM.CommonGEModelManager;
        var model = (ResourceModel)models.getModelByName(typeof(ResourceModel), rname);
        return model.ResourceUserData.Value;
    }

    /// <summary>
    /// IsShowAmuletOffer may write the shown flag here too, when the level was started with the
    /// selected amulet.
    /// </summary>
    protected override void breakInGame()
    {
        int offerNum;
        if (IsShowAmuletOffer(out offerNum))
        {
            LobbyToInGamePasser.getInstance().AmuletResourceOfferPopupNum = offerNum;
        }
        else
        {
            LobbyToInGamePasser.getInstance().AmuletResourceOfferPopupNum = -1;
        }

        base.breakInGame();
    }
}
