/*
 * Pre-level popup for a chosen level. It shows earned stars, the level's targets, start boosts, an
 * optional event chest and a tutorial hint, and starts the level from the play button.
 * WaitForSetup holds back the base Start until Setup has supplied the LvlModel, so Setup has to be
 * called after the popup opens, as DebugLevelChooser does in its open callback. The tutorial hook
 * is attached just before the base start and removes itself the first time the popup appears.
 * OnPlayButton checks bundles and lives, then passes boosts and the lobby event through
 * LobbyToInGamePasser before loading the level.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Modules.PopupManager;
using Assets.Modules.utils.singletone;
using Assets.modules.GEManager.geModelManager.defaultModels;
using Assets.modules.Sounds;
using Assets.scripts.JewelBay.inGame;
using Assets.scripts.JewelBay.popups.LevelTargets;
using Assets.scripts.moduleImplementations.GEManagerImpl.geUserDataManager;
using GEM;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.SceneManagement;

public class CatsLevelTargetsPopup : LevelTargetsPopup
{    
    public const string prefabName = "LevelTargets/pc_LevelTargetsPopup";

    [SerializeField]
    [Header("Cats Fields")]
    private List<GameObject> activeStars;
    [SerializeField]
    private List<GameObject> emptyStars;    
    [SerializeField]
    private List<PreIngameBoostWidget> preIngameBoostWidgets;
    [SerializeField]
    private LobbyWinConditionView wcView;
    [SerializeField]
    private string ifLessEnergyPopup;
    [SerializeField]
    private UILabel textLabel;
    [SerializeField]
    private LobbyToInGamePasser.LobbyEventType lobbyEvent;

    public AmuletTutorial.AmuletTutorialParams[] amuletTutorialParams;

    [Header("TutorialTargetsHint")]
    [SerializeField]    
    private AmuletTutorial amuletTutorial;
    [SerializeField]
    private GameObject streakEventBoxPrefab;
    [SerializeField]
    private GameObject leavesLeft;

    private LvlModel lvlModel;
    private LobbyToInGamePasser passer;
    private string sceneName;
    private PopupManager popupManager;

    private bool isLevelLoading = false;

    private StreakEventController eventController;

    /// <summary>
    /// Once the level is known, lights its stars and clears TargetPopupLvlModel on the passer.
    /// </summary>
    private IEnumerator WaitForSetup()
    {
        while (lvlModel == null)
            yield return null;

        ActivateStars(lvlModel.lvlUD.gotStars);        
        passer.TargetPopupLvlModel = null;

        yield return null;
        // Subscribes before base.Start so that the hook is already in place while the base start
        // runs.
        PopupAppeared += TryStartTutorial;
        base.Start();
        yield return null;
    }

    protected override void Start()
    {
        isLevelLoading = false;
        passer = LobbyToInGamePasser.getInstance();
        sceneName = SceneManager.GetActiveScene().name;
        StartCoroutine(WaitForSetup());
        ShowPresentBox();
    }

    /// <summary>
    /// Adds the event chest under leavesLeft only when the streak event is active, progress is
    /// above 0, chests is false, and both the prefab and the parent are assigned.
    /// </summary>
    protected void ShowPresentBox()
    {
        eventController = (StreakEventController)ComponentProvider.GetProviderComponent(typeof(StreakEventController));
        if (eventController != null && eventController.IsEventActive && !eventController.chests
            && eventController.GetProgress() > 0 && streakEventBoxPrefab != null && leavesLeft != null)
        {
            NGUITools.AddChild(leavesLeft, streakEventBoxPrefab);
        }            
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();        
    }

    /// <summary>
    /// Widgets flagged checkOnCurrent check against this level; the rest check against the last
    /// unlocked non-bonus level.
    /// </summary>
    public void Setup(LvlModel lvl)
    {   
        _winConditionViewProvider.CurrentLevel = lvl;
        lvlModel = lvl;
        LvlModel openedLvl = GetLasOpenedLevelModel();
        foreach (var widget in preIngameBoostWidgets)
            widget.CheckWidget(widget.checkOnCurrent ? lvlModel : openedLvl);
    }

    protected override void AddWinConditionViews()
    {
        StartCoroutine(BeginAddWinConditionViews());
    }

    /// <summary>
    /// Waits one frame, then prefers target data from an in-game selector for this level over the
    /// level's own LobbyData.
    /// </summary>
    private IEnumerator BeginAddWinConditionViews()
    {
        yield return null;

        CommonGEManager gem = (CommonGEManager) ComponentProvider.GetProviderComponent(typeof(CommonGEManager));
        CommonGEModelManager modelManager = (CommonGEModelManager) gem.getModelManager();
        InGameSelectorModel targetSelector = modelManager.GetInGameModelProvider().FindInGameModelSelectors(lvlModel);

        LobbyData tTargets = lvlModel.LobbyData;
        if (targetSelector != null)
            tTargets = targetSelector.LobbyData;

        // Any target whose view is "cats_octopus" switches the popup to octopus mode.
        bool is_octopus = false;
        if (tTargets.FullTargets.Count > 0)
        {
            foreach (var ft in tTargets.FullTargets)
            {
                for (int i = 0; i < ft.Targets.Count; i++)
                {                    
                    if (ft.Targets[i].TargetView == "cats_octopus")
                    {
                        is_octopus = true;
                    }
                }
            }
        }

        if (is_octopus)
        {
            textLabel.text = Localization.Get("win_an_octopus");
            foreach (var ft in tTargets.FullTargets)
            {                        
                // The loop starts at index 1, so the first target of each full target set gets no
                // view, and every view is created with amount 0.
                for (int i = 1; i < ft.Targets.Count; i++)
                {    
                    GameObject newView = wcView.CreateView(ft.Targets[i].TargetView, 0, _grid.gameObject);
                    if (newView != null)
                        newView.SetActive(true);
                    yield return null; //need to show in another frame                    
                }

            }            
        }
        else
        {//all show normal icon
            LobbyData.Target[] targets = tTargets.Targets.ToArray();

            foreach (LobbyData.Target t in targets)
            {
                GameObject newView = wcView.CreateView(t.TargetView, t.TargetAmount, _grid.gameObject);
                if (newView != null)
                    newView.SetActive(true);
                yield return null; //need to show in another frame
            }
        }

        // Grid repositioning waits one frame after the last view is created.
        yield return null;
        _grid.Reposition();
    }

    private void TryStartTutorial(Popup p)
    {
        // Unsubscribes first so that the hint is considered only once.
        PopupAppeared -= TryStartTutorial;        

        if (lvlModel == null)
            return;

        // A result of -1 means no tutorial entry applies to this level name.
        int i = AmuletTutorial.GetAllowedTutorialIndex(lvlModel.Name, amuletTutorialParams);
        if (i != -1)
        {
            GameObject tutorialObject = NGUITools.AddChild(this.gameObject, amuletTutorial.gameObject);
            AmuletTutorial tutorial = tutorialObject.GetComponent<AmuletTutorial>();
            tutorial.InitWithArrow(amuletTutorialParams[i], true);
        }
    }

    public void OnPlayButton()
    {
        string bundleName;

        // If the level needs a bundle and the download has started, the press ends here and
        // nothing else is set.
        if (CustomBuildSettings.Instance.NeedToLoadBundlesForLevel(lvlModel.calcLvlNumber(), out bundleName)
            && DownloadingSceneController.Instance.RunBundleDownloading(bundleName, GameSettingsModule.GameScenes.Lobby))
        {
            return;
        }

        if (CatsSceneLoader.CheckLifeResources(lvlModel))
        {
            // isLevelLoading blocks repeated presses from loading the level twice; it is reset
            // only in Start.
            if (!isLevelLoading)
            {
                isLevelLoading = true;
                DialogueManager.StopConversation();

                passer.CurrentEvent = lobbyEvent;
                passer.StartBoostUsage = StartBoostUsage;

                var levelNumber = 1 + lvlModel.calcLvlNumber();

                // levelNumber is calcLvlNumber plus one, and only levels 11 through 25 pass this
                // check. For example, calcLvlNumber 11 gives levelNumber 12, and each chosen boost
                // then stores 1 under "amuletOffer", the boost and "12".
                if(levelNumber > 10 && levelNumber < 26)
                {
                    foreach (var element in passer.StartBoostUsage)
                    {
                        UserDataBinder.Instance.SetInt("amuletOffer" + element + levelNumber, 1); 
                    }                    
                }

                passer.FromLobby = true;
                GameSceneLoader.GetInstance().LoadLevel(lvlModel, true);
            }
        }
        else
        {
            // Without enough lives, the boosts and the FromLobby flag are still stored before the
            // energy popup opens.
            passer.StartBoostUsage = StartBoostUsage;
            passer.FromLobby = true;
            PopupManager.Instance.OpenPopup(ifLessEnergyPopup);
        }
    }

    public override void onCloseButton()
    {
        // Inside the in-game scene, closing returns to the last quest scene instead of running the
        // base close.
        if (sceneName == GameSettingsModule.SceneGameSettings.Instance[GameSettingsModule.GameScenes.InGame])
        {
            DialogueManager.QuestSceneManager.LoadLastQuestScene();
        }
        else
            base.onCloseButton();
    }

    private void ActivateStars(int starsCount)
    {
        // Clamps the count so that a value above the number of star slots lights all of them.
        if (starsCount > activeStars.Count)
        {
            starsCount = activeStars.Count;
        }

        for (int i = 0; i < starsCount; i++)
        {
            emptyStars[i].SetActive(false);
            activeStars[i].SetActive(true);
        }
    }

    private LvlModel GetLasOpenedLevelModel()
    {
        AbstractGEManager geManager = (AbstractGEManager)ComponentProvider.GetProviderComponent(typeof(AbstractGEManager));
        QUAVATRAUserDataManger userManager = (QUAVATRAUserDataManger)geManager.getUserDataManager();
        return (LvlModel)userManager.GetLastAvailableNotBonusLvl();
    }
}
