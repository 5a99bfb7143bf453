using System;
using Assets.Modules.utils.DeviceStatus;
using Assets.Modules.utils.singletone;
using AssetBundles;
using UnityEngine;

namespace Assets.Scripts.Lobby {
  /// <summary>
  /// A single tutorial button that is shown with an icon and a callback that fires once, as it starts
  /// its hide tween.
  /// </summary>
  public class LobbyScreenplayButton : MonoBehaviour {
    public const string ICONS_FOLDER = "ScreenplayButtons/";
    public UITexture button;
    public GameObject arrow;
    public GameObject blackout;
    public UITweener appearTween;
    public UITweener disappearTween;
    public UIWidget buttonWidget;
    public static LobbyScreenplayButton Instance { get; private set; }
    private Action onButtonClicked;
    private DeviceStatus deviceStatus;
    public void OnButtonClick() {
      if (onButtonClicked == null) return;
      // The callback is cleared and the hide tween started before the callback is invoked, so a
      // second click, or a ShowButton call made from inside the callback, is not lost or repeated.
      var tempAction = onButtonClicked;
      onButtonClicked = null;
      appearTween.enabled = false;
      disappearTween.ResetToBeginning();
      disappearTween.PlayForward();
      tempAction.Invoke();
    }
    public void ShowButton(string iconName, Action onButtonClicked) {
      var tex = GetIcon(iconName);
      if (tex != null){
        button.mainTexture = tex;
      } 
      // Showing the button again replaces any pending callback that has not fired.
      this.onButtonClicked = onButtonClicked;
      arrow.SetActive(true);
      blackout.SetActive(true);
      disappearTween.enabled = false;
      gameObject.SetActive(true);
      // If the parent is a UIGrid, it is repositioned so that the newly activated button takes its
      // slot.
      if (transform.parent != null) {
        var grid = transform.parent.GetComponent(typeof(UIGrid)) as UIGrid;
        if (grid != null) {
          grid.Reposition();
        }
      }
      appearTween.ResetToBeginning();
      appearTween.PlayForward();
    }
    /// <summary>
    /// Deactivates the button. This is expected to be called when the disappear tween finishes.
    /// </summary>
    public void OnDisappeared() {
      gameObject.SetActive(false);
    }
    private void Awake() {
      // The last button to wake becomes Instance. The button starts hidden until ShowButton is
      // called.
      Instance = this;
      gameObject.SetActive(false);
      deviceStatus = DeviceStatus.Instance;
      if (deviceStatus == null) return;
      deviceStatus.OnOrientationChange += OrientationChange;
      // The current orientation is applied once at startup, and later changes arrive through the
      // event.
      OrientationChange(deviceStatus.Orientation);
    }
    private Texture2D GetIcon(string iconName) {
      if (string.IsNullOrEmpty(iconName)) {
        return null;
      }
      // Icons are looked up in the bundle under "ScreenplayButtons/<name>.png". When the icon is
      // missing or has the wrong type, the old texture stays in place.
      var iconObj = CommonAssetBundleManager.Instance.LoadResource(ICONS_FOLDER + iconName + ".png");
      if (iconObj == null) {
        DebugConsole.Log("Failed to load screenplayButton icon " + iconName);
        return null;
      }
      if (!(iconObj is Texture2D)) {
        DebugConsole.Log("Loaded object Texture2D for screenplayButton " + iconName);
        return null;
      }
      return iconObj as Texture2D;
    }
    private void OrientationChange(DeviceOrientation orientation) {
      IOSDevicesFix(orientation);
    }
    private void IOSDevicesFix(DeviceOrientation orientation) {
    }
  }
}
