/*
 * In landscape, keeps the _fish transform at the screen's right edge by moving it to the world x
 * of the resolution point. This happens on start and on every resolution change that DeviceStatus
 * reports.
 */
using System.Collections;
using Assets.Modules.utils.DeviceStatus;
using Assets.Modules.utils.singletone;
using UnityEngine;

public class FishLandscapePosition : MonoBehaviour
{
    [SerializeField]
    private  Transform _fish;

    private  DeviceStatus _deviceStatus;

    void Start()
    {
        _deviceStatus = DeviceStatus.Instance;
        if(_deviceStatus == null)
        {
            return;
        }
        _deviceStatus.OnResolutionChange += ResolutionChange;
        ResolutionChange(_deviceStatus.Resolution);
    }

    private void OnDestroy()
    {
        if (_deviceStatus != null)
        {
            _deviceStatus.OnResolutionChange -= ResolutionChange;
        }
    }

    private void ResolutionChange(Vector2 resolution)
    {
        // Width over height below 1 is portrait and is skipped; a square screen still moves the
        // fish.
        if (resolution.x / resolution.y < 1)
        {
            return;
        }

        StartCoroutine(ResolutionChangeCoroutine(resolution));
    }

    private IEnumerator ResolutionChangeCoroutine(Vector2 resolution)
    {
        yield return null;
        var inGameCamera = GameObjectUtils.findComponent<Camera>("MainCamera");
        var screenTransform = inGameCamera.ScreenToWorldPointForPerspectiveCamera(resolution);
        // Only x changes; the two-argument Vector3 keeps y and sets z to 0.
        _fish.localPosition = new Vector3(screenTransform.x, _fish.localPosition.y);
    }
}
