/*
 * Once user data has loaded, chooses whether the main play button, the chest play button or both
 * are shown. Acting as a scenario item, it grants chest awards when the count of completed
 * chest-season levels reaches the next award tier. Start must finish and set mode before
 * CheckCondition and Execute give meaningful results.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Modules.PopupManager;
using Assets.Modules.utils.singletone;
using Assets.Scripts.GEManagerImpl.geModelManager.models;
using Assets.Scripts.Lobby;
using UnityEngine;
using Assets.scripts.moduleImplementations.GEManagerImpl.geUserDataManager;
using GEM;

public class ChestProgressController : AbstractScenarioItem
{
    public enum Mode
    {
        MAIN,
        CHEST,
        BOTH
    }

    [SerializeField] private BigPlayButton buttonMain;
    [SerializeField] private ChestPlayButton buttonChest;

    public static string[] awardProductNames = {"chestSeasonAward1", "chestSeasonAward2", "chestSeasonAward3"};

    /// <summary>
    /// Completed-level thresholds for the three award tiers. GetOpenChestsCount depends on the
    /// array having exactly three ascending entries.
    /// </summary>
    public static int[] awardAt = {3, 8, 15};

    public const int completeAt = 15;

    public const string chestSeasonName = "seasonChests";
    public const int chestSeasonID = 35;

    [NonSerialized] public Mode mode;

    private AbstractGEManager geManager;
    private QUAVATRAUserDataManger udManager;

    private bool initialized = false;

    public bool Initialized
    {
        get { return initialized; }
    }

    /// <summary>
    /// Polls once per frame until the user data manager exists and reports it has loaded.
    /// </summary>
    IEnumerator Start()
    {
        geManager = (AbstractGEManager)ComponentProvider.GetProviderComponent(typeof(AbstractGEManager));
        udManager = geManager.getUserDataManager() as QUAVATRAUserDataManger;

        while (udManager == null || !udManager.IsLoaded)
        {
            yield return null;
            udManager = geManager.getUserDataManager() as QUAVATRAUserDataManger;
        }

        var lvlChest = udManager.GetLastAvailableNotBonusLvl(
            new SeasonModel(chestSeasonID, chestSeasonName),
            CustomBuildSettings.Instance.maximalKnownChestEpisode
        );

        var lvlMain = udManager
            .GetLastAvailableNotBonusLvl(null, -1);

        var chestResourceUD = (geManager.getModelManager() as CommonGEModelManager)
            .OpenedChestsResource.ResourceUserData;

        // The chest level's number in its episode, minus one, gives the count of completed chest
        // levels.
        buttonChest.levelsCompleteInEpisode = udManager.CalcLvlNumberInEpisode(lvlChest) - 1;

        // Mode rules: with no chest level the mode is MAIN, and with no incomplete main level it
        // is CHEST. If no chest level is complete yet, the mode is MAIN and a value-0 modification
        // is applied to the opened-chests resource; otherwise the mode is BOTH.
        if (lvlChest == null)
        {
            mode = Mode.MAIN;
        }
        else if (lvlMain == null
            || lvlMain.lvlUD == null
            || lvlMain.lvlUD.isComplete)
        {
            mode = Mode.CHEST;
        }
        else if(buttonChest.levelsCompleteInEpisode == 0)
        {
            mode = Mode.MAIN;
            var modificationAdd = chestResourceUD.CreateModificationByValue(0);
            udManager.applayUDModifications(modificationAdd, true, false, false);
        }
        else
        {
            mode = Mode.BOTH;
        }
        buttonMain.SetUp(lvlMain, mode == Mode.CHEST);
        if (mode == Mode.MAIN)
        {
            // SetUp(null) hides the chest button and cancels its notifications.
            buttonChest.SetUp(null);
        }
        else
        {
            buttonChest.SetUp(lvlChest);
        }

        initialized = true;
    }

    /// <summary>
    /// Fires when the current award tier equals the opened-chest count plus one, modulo 3. Example:
    /// 8 completed levels give tier 2, and with 1 chest opened (1 + 1) % 3 = 2, so it returns true.
    /// </summary>
    public override bool CheckCondition()
    {
        if (mode == Mode.MAIN)
        {
            return false;
        }

        var lvlChest = udManager.GetLastAvailableNotBonusLvl(
            new SeasonModel(chestSeasonID, chestSeasonName),
            -1
        );

        var chestResourceUD = (geManager.getModelManager() as CommonGEModelManager)
            .OpenedChestsResource.ResourceUserData;
        

        var completeLevelNum = GetOpenChestsCount(udManager.CalcLvlNumberInEpisode(lvlChest) - 1);

        var openedChestsCount = chestResourceUD.Value;
        if (completeLevelNum == (openedChestsCount + 1) % 3)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Applies a value-1 modification to the opened-chests resource, then shows the award popup for
    /// the current tier.
    /// </summary>
    public override void Execute()
    {
        var lvlChest = udManager.GetLastAvailableNotBonusLvl(
            new SeasonModel(chestSeasonID, chestSeasonName),
            -1
        );

        var chestResourceUD = (geManager.getModelManager() as CommonGEModelManager)
            .OpenedChestsResource.ResourceUserData;
        
        var completeLevelNum = GetOpenChestsCount(udManager.CalcLvlNumberInEpisode(lvlChest) - 1);

        var modificationAdd = chestResourceUD.CreateModificationByValue(1);
        udManager.applayUDModifications(modificationAdd, true, false, false);
        DoOpenning(completeLevelNum);
    }

    /// <summary>
    /// Counts how many thresholds completeLevelNum has reached by walking down from the last one.
    /// Examples: 2 gives 0, 8 gives 2, and 15 or more gives 3.
    /// </summary>
    private int GetOpenChestsCount(int completeLevelNum)
    {
        int opennedChests1 = 2;
        for (; opennedChests1 >= 0 && completeLevelNum < awardAt[opennedChests1]; --opennedChests1)
        { }
        ++opennedChests1;
        return opennedChests1;
    }

    /// <summary>
    /// Maps tiers 1 to 3 onto award indices 0 to 2, and maps tier 0 onto index 2.
    /// </summary>
    private void DoOpenning(int num)
    {
        num -= 1;
        if (num < 0)
        {
            num = 2;
        }
        PopupManager.Instance.OpenPopup(
            "ChestPopups/ChestAwardPopup",
            popup => { (popup as ChestsAwardPopup).SetUp(num); }
        );
    }
}
