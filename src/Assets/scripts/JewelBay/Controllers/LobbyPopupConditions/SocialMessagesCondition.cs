/*
 * Decides whether the lobby shows the incoming social messages popup. It requires the fake login
 * setting to be on, which is the opposite of the gifts condition, and at least one displayable
 * incoming request. The base condition must also pass. When the popup opens, Setup builds its
 * message list from the same request controller.
 */
using Assets.Modules.PopupManager;
using Assets.Modules.utils.singletone;
using Assets.scripts.gameModules.gameSettings;
using Assets.scripts.inGame.InGameCycleController;
using Assets.subProjects.JewelBay.Resources.Popups.SelectFriendsToGiveMoves.Scripts;
using Assets.subProjects.JewelBay.Resources.Popups.SocialMessages.Scripts;
using Controllers;
using SocialClientModule;
using UnityUtils.GameEventModule;

namespace Assets.scripts.JewelBay.Controllers.LobbyPopupConditions {
  public class SocialMessagesCondition : PopupConditionAction {
    private SocialRequestController _requestController;
    private GameSettings _gameSettings;

    protected SocialRequestController RequestController {
      get {
        if (_requestController == null) {
          _requestController =
            (SocialRequestController)ComponentProvider.GetProviderComponent(typeof(SocialRequestController));
        }
        return _requestController;
      }
    }

    protected GameSettings GameSettings {
      get {
        if (_gameSettings == null) {
          _gameSettings = (GameSettings)ComponentProvider.GetProviderComponent(typeof(GameSettings));
        }
        return _gameSettings;
      }
    }

    /// <summary>
    /// The request check runs before the popup opens. JbSocialMessagesPopup.Setup throws when the
    /// list is empty, so this check must pass first.
    /// </summary>
    public override bool CheckCondition() {
      return GameSettings.fbFakeLogin && CheckViralMessagesReadyToShow() &&
             base.CheckCondition();
    }

    protected override void OnPopupOpen(Popup popup) {
      ((JbSocialMessagesPopup) popup).Setup();
      base.OnPopupOpen(popup);
    }

    /// <summary>
    /// A null list and an empty list both count as not ready.
    /// </summary>
    bool CheckViralMessagesReadyToShow() {
      return RequestController.IncomingDisplayableRequests != null &&
             RequestController.IncomingDisplayableRequests.Count != 0;
    }
  }
}
