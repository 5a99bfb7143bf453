/*
 * Lose popup that rebuilds the failed level's win-condition icons, records which preingame boosts
 * to reuse on replay, and may offer an amulet tutorial after the popup appears. Start resolves the
 * current level and its lobby data, then builds the target views over several frames. The amulet
 * check runs on the first PopupAppeared event. Replay and the amulet offer share per-level flags
 * in UserDataBinder, keyed by "amuletOffer", the resource name and the one-based level number, so
 * a boost taken into a replay suppresses that amulet's offer on that level.
 */
using Assets.Scripts.lobby.popups;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Assertions;
using UnityEngine.Events;
using GEM;
using Assets.Modules.utils.singletone;
using Assets.scripts.inGame;
using Assets.scripts.inGame.InGameCycleController;
using Assets.scripts.moduleImplementations.GEManagerImpl.geModelManager.models;
using UnityEngine;

public class CatsLosePopup : LosePopup
{
	/// <summary>
	/// Template view; CreateView clones it into grid once for each target.
	/// </summary>
	[SerializeField]
	private LobbyWinConditionView wcView;

	[SerializeField]
	protected UIGrid grid;

	[SerializeField]
	private UILabel lvlTitleLabel;

	[SerializeField]
	private List<PreingameBoostController> PreingameBoosts;

    private LobbyToInGamePasser passer;
    private LvlModel lvlModel;
    private Assets.modules.GEManager.geModelManager.defaultModels.LobbyData lobbyData;
    [Header("Amulet offers")]
    [SerializeField]
    private AmuletTutorial amuletTutorial;
    [SerializeField]
    private AmuletTutorial.AmuletTutorialParams[] amuletTutorialParams;
    [SerializeField]
    private string[] amuletResourceNames;
    AbstractGEManager abstractGEM;
    protected override void Start()
	{
        base.Start();
        // Subscribed here and removed inside the handler, so the offer check happens on the first
        // appearance only.
        PopupAppeared += TryShowAmuletOffer;
        passer = LobbyToInGamePasser.getInstance();
        AbstractInGameCycleController _cycleController = (AbstractInGameCycleController)SceneComponentProvider.GetComponent(typeof(AbstractInGameCycleController));
        lvlModel = _cycleController.CurrentLvl;
        
        if (lvlTitleLabel != null)
        {
            lvlTitleLabel.text = string.Format(Localization.Get("level_n"), lvlModel.Title);
        }

        var geManager = (CommonGEManager)ComponentProvider.GetProviderComponent(typeof(CommonGEManager));
        CommonGEModelManager geModelManager = geManager.getModelManager() as CommonGEModelManager;
        var inGameModelProvider = geModelManager.GetInGameModelProvider();
        // A matching selector's lobby data overrides the level's own, so targets come from the
        // selector when one exists.
        var selector = inGameModelProvider.FindInGameModelSelectors(lvlModel);
        lobbyData = lvlModel.LobbyData;
        if (selector != null)
        {
            lobbyData = selector.LobbyData;
        }

        AddWinConditionViews();
    }

    public override void onReplayButton()
    {
        base.onReplayButton();
        // Boost choices are carried over only when the player has a life or infinite lives.
        // GetPreingameBoostersInfo is a lazy iterator, so the BoostUsage flags are read when the
        // passer enumerates it, not at this assignment.
        if (geModelManager.LifeResource.ResourceUserData.IsInfinited || geModelManager.LifeResource.ResourceUserData.Value>0)
        {
            passer.StartBoostUsage = GetPreingameBoostersInfo();
        }
        if(IsReplayRequest)
        {
            foreach(var rname in passer.StartBoostUsage)
            {
                // The parentheses make the addition happen before concatenation: a calcLvlNumber
                // of 4 gives the suffix "5", not "14", which matches the key that
                // TryShowAmuletOffer reads.
                UserDataBinder.Instance.SetInt("amuletOffer"+rname + (1 + lvlModel.calcLvlNumber()), 1);
            }
        }
    }

    private IEnumerable<string> GetPreingameBoostersInfo()
    {
        foreach (var boost in PreingameBoosts)
        {
            if (boost.BoostUsage)
            {
                yield return boost.ResourceName;
            }
        }
    }

	protected void AddWinConditionViews()
	{
		StartCoroutine (BeginAddWinConditionViews ());
	}

	private IEnumerator BeginAddWinConditionViews()
	{
        // Defers the first view to the next frame, then adds one target per frame. A null view
        // from CreateView is simply not activated.
        yield return null;
        
        foreach (var target in lobbyData.Targets)
        {
            var targetView = wcView.CreateView(target.TargetView, target.TargetAmount, grid.gameObject);

            if (targetView != null)
            {
                targetView.SetActive(true);
            }
            yield return null;
        }

        yield return null;

        // Runs after all views exist, so the grid lays them out together.
        grid.Reposition();

    }

	private void TryShowAmuletOffer(Popup popup)
    {
        // Unsubscribes first, so the check runs once per popup instance.
        PopupAppeared -= TryShowAmuletOffer;
        if (lvlModel == null)
        {
            return;
        }
        if(lvlModel.Episode.Season.Name != "season1")
        {
            return;
        }
        var number = 1 + lvlModel.calcLvlNumber();
        if(number >=26)
        {
            return;
        }
        if(abstractGEM==null)
        {
            abstractGEM = (AbstractGEManager)ComponentProvider.GetProviderComponent(typeof(AbstractGEManager));
        }
        // Picks the highest tier whose level threshold the one-based level reaches, checking index
        // 2 first. With thresholds of 5, 10 and 15, level 12 gives index 1 and level 3 gives -1.
        // Both arrays need at least three entries, aligned by index, and each level must parse as
        // an integer.
        int index=-1;
        if (number>=int.Parse(amuletTutorialParams[2].level))
        {
            index = 2;
        }
        else if(number>=int.Parse(amuletTutorialParams[1].level))
        {
            index = 1;
        }
        else if (number>=int.Parse(amuletTutorialParams[0].level))
        {
            index = 0;
        }
        if(index==-1)
        {
            return;
        }
        // No offer is shown when the player holds none of that amulet.
        if(GetBoostAmount(amuletResourceNames[index])==0)
        {
            return;
        }
        // A missing key reads as -1, so only a stored 1 blocks the offer. The flag is written
        // before the offer is shown, so the offer appears once per amulet and level.
        if (UserDataBinder.Instance.GetInt("amuletOffer"+ amuletResourceNames[index] + number, -1)==1)
        {
            return;
        }
        UserDataBinder.Instance.SetInt("amuletOffer" + amuletResourceNames[index] + number, 1);
        var offer = NGUITools.AddChild(gameObject, amuletTutorial.gameObject).GetComponent<AmuletTutorial>();
        offer.Init(amuletTutorialParams[index], false);

    }

    /// <summary>
    /// Resolves and caches the GE manager on first use, then returns the player's stored amount of
    /// the named resource.
    /// </summary>
    private int GetBoostAmount(string rname)
    {
        if(abstractGEM==null)
        {
            abstractGEM = (AbstractGEManager)ComponentProvider.GetProviderComponent(typeof(AbstractGEManager));
        }
        CommonGEModelManager geModelManager = abstractGEM.getModelManager() as CommonGEModelManager;
        ResourceModel boostModel = (ResourceModel)geModelManager.getModelByName(typeof(ResourceModel), rname);
        return boostModel.ResourceUserData.Value;
    }
}
