/*
 * Sets the object's local scale once, in Awake: mobileScale for 16:9 or 16:10 aspect ratios and
 * notMobileScale for any other. The scale is left unchanged when no DeviceStatus instance exists.
 */
using UnityEngine;
using Assets.Modules.utils.DeviceStatus;

public class ScreenDiagonalScaleController : MonoBehaviour
{

    /// <summary>
    /// Changing items
    /// </summary>
    [Header("Changing items")]
    [SerializeField] private Vector3 notMobileScale;
    [SerializeField] private Vector3 mobileScale;

    void Awake()
    {
        var deviceStatus = Assets.Modules.utils.DeviceStatus.DeviceStatus.Instance;

        if (deviceStatus == null)
        {
            return;
        }

        transform.localScale = ((deviceStatus.AspectRatio == Assets.Modules.utils.DeviceStatus.DeviceStatus.AspectRatioSupport.Aspect16by9) || (deviceStatus.AspectRatio == Assets.Modules.utils.DeviceStatus.DeviceStatus.AspectRatioSupport.Aspect16by10)) ? mobileScale : notMobileScale;
    }
}
