using Assets.Modules.PopupManager;
using Assets.Modules.utils.singletone;
using Assets.modules.utils;
using Assets.scripts.gameModules.gameSettings;
using Assets.subProjects.JewelBay.Resources.Popups.SelectFriendsToGiveMoves.Scripts;
using Controllers;
using SocialClientModule;

using UnityEngine;

/// <summary>
/// Offers the send-lives-to-friends popup at most once per 24 hours, and only while the social
/// network is logged in. The last show time is read from PlayerPrefs as a Unix timestamp. A "vk"
/// network opens the serialized vk popup path instead of the default popup resource.
/// </summary>
public class SendLifesToFriendsCondition : Controllers.PopupConditionAction {
  [SerializeField]
  string _vkPopup;

  string _prefSendLifeName = "SendLifeToFriendsShowDate";
  ISocialNetworkService _social;

  public override bool CheckCondition() {
    return CheckToShow();
  }

  protected override void Awake() {
    _social = (ISocialNetworkService) ComponentProvider.GetProviderComponent(typeof(ISocialNetworkService));
    base.Awake();
  }

  private bool CheckToShow() {
    // A missing key reads as 0, so the first check passes whenever the user is logged in.
    int lastShow = PlayerPrefs.GetInt(_prefSendLifeName);
    double dayInSec = System.TimeSpan.FromHours(24).TotalSeconds;
    int currentTime = TimeUtils.GetUnixTimeStamp();

    // Example: last shown at 1000 and the time now is 80000. The gap of 79000 seconds is under
    // 86400, so the popup is not shown.
    if (_social == null || !_social.IsLogIn || currentTime - lastShow < dayInSec) {
      return false;
    }

    return true;
  }

  public override void OpenPopup() {
    // The network tag decides which popup resource opens. Both paths use the same OnPopupOpen
    // callback.
    if (_social.SocialNetworkTag == "vk") {
      PopupManager.Instance.OpenPopup(_vkPopup, OnPopupOpen);
    } else {
      PopupManager.Instance.OpenPopup(PopupResource, OnPopupOpen);
    }
  }
}
