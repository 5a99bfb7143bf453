/*
 * Decides whether the lobby shows the popup for giving moves to friends who are stuck. Awake
 * subscribes to the user progress results event and requests the results. The handler keeps the
 * stuck friends and drops anyone who already has an outgoing "send_moves" request. It sorts the
 * rest by name and marks the data ready. CheckCondition stays false until then. OnPopupOpen hands
 * the stored list to the popup.
 */
using System.Collections.Generic;
using Assets.Modules.PopupManager;
using Assets.Modules.utils.singletone;
using Assets.scripts.gameModules.gameSettings;
using Assets.subProjects.JewelBay.Resources.Popups.SelectFriendsToGiveMoves.Scripts;
using Controllers;
using SocialClientModule;
using UnityEngine;


namespace Assets.scripts.JewelBay.Controllers.LobbyPopupConditions {
  public class GiftsToFriendsCondition : PopupConditionAction {
    private SocialRequestController _requestController;
    private GameSettings _gameSettings;
    private UserProgressController _userProgressController;
    /// <summary>
    /// Set when no stuck friends are left to offer, which keeps CheckCondition false for the life
    /// of this component.
    /// </summary>
    private bool _friendsStuckShown;
    private bool _friendsDataReady;

    private List<UserResult> _stuckFriends = new List<UserResult>();

    /// <summary>
    /// Each accessor resolves its component from the provider on first use and caches it while it
    /// is non-null.
    /// </summary>
    protected SocialRequestController RequestController {
      get {
        if (_requestController == null) {
          _requestController = (SocialRequestController)ComponentProvider.GetProviderComponent(typeof (SocialRequestController));
        }
        return _requestController;
      }
    }

    protected GameSettings GameSettings {
      get {
        if (_gameSettings == null) {
          _gameSettings = (GameSettings) ComponentProvider.GetProviderComponent(typeof (GameSettings));
        }
        return _gameSettings;
      }
    }

    protected UserProgressController UserProgressController {
      get {
        if (_userProgressController == null) {
          _userProgressController = (UserProgressController)ComponentProvider.GetProviderComponent(typeof (UserProgressController));
        }
        return _userProgressController;
      }
    }

    /// <summary>
    /// This passes only when the fake login setting is off and a successful load left at least one
    /// stuck friend.
    /// </summary>
    public override bool CheckCondition() {
      return !GameSettings.fbFakeLogin && 
              !_friendsStuckShown && 
              _friendsDataReady && 
              base.CheckCondition();
    }

    /// <summary>
    /// The results request starts before base.Awake, so it is already in flight when the base class
    /// initialises.
    /// </summary>
    protected override void Awake() {
      GetStuckFriendsData();
      base.Awake();
    }

    protected override void OnPopupOpen(Popup popup) {
      ((JbSelectFriendsToGiveMovesPopup) popup).Setup(true, _stuckFriends);
      base.OnPopupOpen(popup);
    }

    /// <summary>
    /// Removes the handler in case the results event never fired before this object was destroyed.
    /// </summary>
    private void OnDestroy() {
      if (UserProgressController != null) {
        UserProgressController.UserResultsLoaded -= UserProgressLoaded;
      }
    }

    private void GetStuckFriendsData() {
      UserProgressController.UserResultsLoaded += UserProgressLoaded;
      UserProgressController.LoadUsersResults();
    }

    private void UserProgressLoaded(bool success, List<UserResult> userResults) {
      // The handler removes itself so it runs once. After a failed load both flags stay false, so
      // the popup is not offered.
      UserProgressController.UserResultsLoaded -= UserProgressLoaded;
      if (!success) {
        return;
      }

      var stuckFriends = new List<UserResult>();

      foreach (var result in userResults) {
        if (result.isStuck) {
          stuckFriends.Add(result);
        }
      }

      if (stuckFriends.Count == 0) {
        _friendsStuckShown = true;
        return;
      }

      var outgoingRequests = RequestController.OutgoingRequests;
      var sendingRequests = new List<UserRequest>();
      for (int i = 0; i < outgoingRequests.Count; i++) {
        UserRequest request = outgoingRequests[i];
        // Only move gifts that are already sent count here. Other outgoing request types do not
        // exclude a friend.
        if (request.requestType == "send_moves") {
          sendingRequests.Add(request);
        }
      }

      var usersId = new List<string>();

      for (int i = 0; i < sendingRequests.Count; i++) {
        UserRequest request = sendingRequests[i];
        usersId.Add(request.to);
      }

      // Removing an entry shifts the later ones down, and i-- keeps the loop on the right element.
      // Example: stuck friends [A,B,C] with a request to B. At i=1, B is removed and i drops to 0,
      // so the next pass reads index 1, which is now C.
      for (int i = 0; i < stuckFriends.Count; i++) {
        UserResult stuckFriend = stuckFriends[i];

        for (int j = 0; j < usersId.Count; j++) {
          string user = usersId[j];
          if (stuckFriend.user.Id.Equals(user)) {
            stuckFriends.Remove(stuckFriend);
            i--;
            break;
          }
        }
      }

      if (stuckFriends.Count == 0) {
        _friendsStuckShown = true;
        return;
      }

      _stuckFriends = stuckFriends;
      // The sort compares lowercased names, so "bob" and "Bob" order together.
      _stuckFriends.Sort((x, y) => x.user.Name.ToLower().CompareTo(y.user.Name.ToLower()));
      _friendsDataReady = true;
    }
  }
}
