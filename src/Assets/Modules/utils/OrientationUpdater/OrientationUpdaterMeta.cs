using UnityEngine;

namespace Assets.Modules.utils.OrientationUpdater {
    /// <summary>
    /// Base for views that lay themselves out for portrait or landscape. From Start on it follows
    /// the DeviceStatus resolution: each change sets isCurrentLandscape (wider than high) and
    /// calls OrientationChanged, so subclasses also relayout after a size change within one
    /// orientation.
    /// </summary>
    public abstract class OrientationUpdaterMeta : MonoBehaviour {
        protected bool isCurrentLandscape;

        private DeviceStatus.DeviceStatus deviceStatus;

        protected virtual void Start() {
            deviceStatus = DeviceStatus.DeviceStatus.Instance;
            if (deviceStatus == null) {
                ResolutionChanged(new Vector2(Screen.width, Screen.height));
                return;
            }
            deviceStatus.OnResolutionChange += ResolutionChanged;
            ResolutionChanged(deviceStatus.Resolution);
        }

        public virtual void ResolutionChanged(Vector2 newResolution) {
            isCurrentLandscape = newResolution.x >= newResolution.y;
            OrientationChanged();
        }

        protected abstract void OrientationChanged();

        protected virtual void OnDestroy() {
            if (deviceStatus != null) {
                deviceStatus.OnResolutionChange -= ResolutionChanged;
            }
        }
    }
}
