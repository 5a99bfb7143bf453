/*
 * Lists incoming displayable social requests as message views in a scrolling grid. Setup throws
 * when there are none. It creates one view per request that has a sender, then lays out the grid.
 * HodeMessages lays out the grid again and closes the popup once no view is active. Closing asks
 * the request controller to delete the requests whose views report user interaction.
 */
using System;
using System.Collections.Generic;
using Assets.Modules.PopupManager;
using Assets.Modules.utils.singletone;
using Controllers;
using SocialClientModule;
using UnityEngine;

namespace Assets.subProjects.JewelBay.Resources.Popups.SocialMessages.Scripts {
  public class JbSocialMessagesPopup : BaseNGUIPopup {
    [SerializeField]
    NGUISocialMessageView MessagePrefab;

    [SerializeField]
    UIGrid MessageGrid;

    [SerializeField]
    UIScrollView ScrollView;

    /// <summary>
    /// Kept from Setup so DeleteRequests uses the same controller.
    /// </summary>
    SocialRequestController _requestController;

    List<UserRequest> _requests;

    List<NGUISocialMessageView> _messageViews;
    
    public void Setup() {
      _requestController = (SocialRequestController) ComponentProvider.GetProviderComponent(typeof (SocialRequestController));
      _requests = _requestController.IncomingDisplayableRequests;

      _messageViews = new List<NGUISocialMessageView>();

      // Null and empty lists both throw. SocialMessagesCondition checks for this before the popup
      // opens.
      if (_requests == null || _requests.Count == 0) {
        throw new ArgumentNullException();
      }

      foreach (var request in _requests) {

        // Requests with no sender are skipped and get no view, so they are never deleted on close.
        if (request == null || request.fromUser == null)
          continue;

        GameObject message = Instantiate(MessagePrefab.gameObject);
        NGUISocialMessageView viewRequest = message.GetComponent<NGUISocialMessageView>();
        _messageViews.Add(viewRequest);

        viewRequest.Setup(request);
        viewRequest.gameObject.SetActive(true);

        MessageGrid.AddChild(message.transform);
        // Scale and position are reset after parenting, so each instance starts at unit scale and
        // the origin before Reposition lays out the grid.
        message.transform.localScale = Vector3.one;
        message.transform.localPosition = Vector3.zero;
      }

      MessageGrid.Reposition();
      ScrollView.ResetPosition();
    }

    public void HodeMessages() {
      MessageGrid.Reposition();
      ScrollView.ResetPosition();
      int countNotHide = 0;

      // Counts the views that are still active. When the count reaches zero, the popup closes the
      // same way as the close button.
      for (int i = 0; i < _messageViews.Count; i++) {
        NGUISocialMessageView messageView = _messageViews[i];
        if (messageView.gameObject.activeSelf) {
          countNotHide++;
        }
      }

      if (countNotHide == 0) {
        onCloseButton();
      }
    }

    public override void onCloseButton() {
      DeleteRequests();
      base.onCloseButton();
    }
    
    private void DeleteRequests() {
      // Closing before Setup has run deletes nothing.
      if (_messageViews == null) return;
      List<UserRequest> requests = new List<UserRequest>();

      for (int i = 0; i < _messageViews.Count; i++) {
        var messageView = _messageViews[i];
        if (messageView.UserInteracted) {
          requests.Add(messageView.Request);
        }
      }

      // The controller is called only when at least one message was interacted with. It is passed
      // a null callback.
      if (requests.Count == 0) {
        return;
      }

      _requestController.DeleteRequests(requests, null);
    }
  }
}
