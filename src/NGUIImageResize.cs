/*
 * Sizes a widget from the screen aspect ratio reported by DeviceStatus. It polls each frame until
 * that singleton exists, applies the current resolution, and then reapplies on every resolution
 * change until it is destroyed.
 */
using System.Collections;
using Assets.Modules.utils.DeviceStatus;
using UnityEngine;

public class NGUIImageResize : MonoBehaviour
{
    [SerializeField]
    private UIWidget _image;
    private DeviceStatus _deviceStatus;

    private void Start()
    {
        StartCoroutine(WaitForDeviceStatus());
    }

    private IEnumerator WaitForDeviceStatus()
    {
        while (_deviceStatus == null)
        {
            _deviceStatus = DeviceStatus.Instance;
            yield return null;
        }
        _deviceStatus.OnResolutionChange += ResolutionChange;
        ResolutionChange(_deviceStatus.Resolution);
    }

    void ResolutionChange(Vector2 resolution)
    {
        float newAspect = resolution.x / resolution.y;

        int widthInPercent = 768;
        int heightInPercent = 576;

        // Both sides scale with the aspect ratio. A 1920×1080 screen (aspect ≈ 1.778) gives a
        // width of 1365 and a height of 1024 after rounding.
        _image.width = System.Convert.ToInt32(widthInPercent*newAspect);
        _image.height = System.Convert.ToInt32(heightInPercent * newAspect);
    }
    
    void OnDestroy()
    {
        if (_deviceStatus != null)
        {
            _deviceStatus.OnResolutionChange -= ResolutionChange;
        }
    }

}
