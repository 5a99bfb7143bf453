/*
 * Bonus-level win popup that adds a character view, a reward list built from the level's win
 * modifications, and an optional share on the prize button. It adds no viral components. Its
 * reward can be hidden and a notification object shown instead when the level was already
 * completed.
 */
using Assets.modules.BillingModule_git.ProductControllers.ResourceFactories;
using Assets.Modules.PopupManager;
using Assets.Modules.utils.singletone;
using Assets.scripts.inGame;
using Assets.scripts.lobby.popups;
using Assets.scripts.lobby.popups.bonusCharacterViewFactory;
using Assets.scripts.lobby.popups.winConditionsViewFactory;
using BillingModule;
using SocialClientModule;
using UnityEngine;

public class PCBonusWinPopup : WinPopup
{
  public Assets.modules.BillingModule_git.ProductControllers.ResourceFactories.ResourceViewFactoryMap ResourceViewFactory;
  public UIGrid RewardsGrid;
  public GameObject RewardContainer;
  public GameObject NotificationObject;
  public UIGrid _targetGridView;
  [SerializeField]
  private Transform characterParent;
  public BonusCharacterViewFactory CharacterViewFactory;
  [SerializeField]
  private UIToggle shareToggle;
  private WinConditionViewFactoryController _wcViewFactory;

  /// <summary>
  /// Hides the reward container and shows the notification object; either may be unassigned.
  /// </summary>
  public void HideReward()
  {
    if(RewardContainer != null)
    {
      RewardContainer.SetActive(false);
    }
    if(NotificationObject != null)
    {
      NotificationObject.SetActive(true);
    }
  }

  public override void SetUpWinPopup(LvlModel currentLvl, int prevScore, int currentScore, int diamondReward, int currentStarCount, bool isFirstTimeCompleted)
  {
    base.SetUpWinPopup(currentLvl, prevScore, currentScore, diamondReward, currentStarCount, isFirstTimeCompleted);
    SetRewardView();
  }

  public void SetWinConditionFactory(WinConditionViewFactoryController winConditionViewFactoryController)
  {
    _wcViewFactory = winConditionViewFactoryController;
    SetUpTarget();
  }

  /// <summary>
  /// Left empty so this popup adds no viral components.
  /// </summary>
  protected override void AddViralComponents()
  {
  }

  protected override void Start()
  {
    // If no character view is made, only its setup is skipped.
    var characterView = CharacterViewFactory.CreateCharacterView(LobbyToInGamePasser.getInstance().LastRunnedLvl, characterParent);
    if(characterView != null)
    {
      characterView.gameObject.transform.localScale = Vector3.one;
      characterView.gameObject.SetActive(true);
    }
    base.Start();
  }

  /// <summary>
  /// Does nothing without a factory; otherwise it repositions the target grid.
  /// </summary>
  protected void SetUpTarget()
  {
    if(_wcViewFactory == null)
      return;
    foreach (WinConditionModel winConditionModel in _currentLvl.InGame.WinConditionModels)
    {
      BlockWinConditionModel blockWinConditionModel = winConditionModel as BlockWinConditionModel;
      if (blockWinConditionModel == null)
        continue;
    }
    _targetGridView.Reposition();
  }
    
  private void OnShare()
  {
    // Sharing needs a social service, a verifier instance and a NetVerified status. A logged-out
    // user gets the same no-internet popup as an offline one.
    if (_social != null && Singleton<InternetReachabilityVerifier>.Instance != null && Singleton<InternetReachabilityVerifier>.Instance.status == InternetReachabilityVerifier.Status.NetVerified)
    {
      if (!_social.IsLogIn)
      {
        Singleton<PopupManager>.Instance.OpenPopup(_noInternetPopup, null, noInternetClosed);
      }
      else
      {
        // The sharing flag keeps a second press from posting again.
        if (sharing)
          return;
        sharing = true;
        _social.PostToUserPageFinished += SocialPostToUserPageFinished;
        _social.PostToUserPage(new BonusLevelWinUserPost(_social.SocialNetworkTag));
      }
    }
    else
    {
      Singleton<PopupManager>.Instance.OpenPopup(_noInternetPopup, null, noInternetClosed);
    }
  }

  /// <summary>
  /// Removes itself so a finished post does not leave the handler attached.
  /// </summary>
  private void SocialPostToUserPageFinished(bool obj)
  {
    _social.PostToUserPageFinished -= SocialPostToUserPageFinished;
  }
    
  /// <summary>
  /// Builds views for _currentLvl's win modifications under the grid, then repositions it. Skipped
  /// when no grid is assigned.
  /// </summary>
  private void SetRewardView()
  {
    if(RewardsGrid == null)
      return;
    ResourceViewFactory.BuildModificationView(_currentLvl.WinModifications, RewardsGrid.transform, null);
    RewardsGrid.Reposition();	
  }

  /// <summary>
  /// Shares only when the toggle is on, and closes the popup either way without waiting for the
  /// post.
  /// </summary>
  public void onPrizeButton()
  {
    if(shareToggle != null && shareToggle.value)
      OnShare();		
    onCloseButton();
  }
}
