/*
 * Sets the position and field of view of the main and in-game accent cameras to match the device's
 * aspect ratio, and keeps them updated. Awake reads DeviceStatus from SceneComponentProvider,
 * registers this manager there for other scripts to look up, subscribes to resolution changes and
 * applies the settings once. Each update writes the mobile pair to both cameras for ratios above
 * 4:3 and the simple pair otherwise. The UI camera is never moved.
 */
using Assets.Modules.utils.DeviceStatus;
using Assets.Modules.utils.singletone;
using Assets.scripts.inGame.InGameCycleController;
using UnityEngine;

/// <summary>
/// Позволяет менять свойства камер на сцене, в зависимости от платформы.
/// </summary>
public class InGameCameraManager : MonoBehaviour
{
    [Header("Cameras")]
    public Camera mainCamera;
    /// <summary>
    /// Always gets the same position and field of view as mainCamera, so the two views match.
    /// </summary>
    public Camera inGameAccentCamera;
    /// <summary>
    /// Not changed here; other code uses it to turn viewport points into UI-space positions.
    /// </summary>
    public Camera mainUICamera;

    private DeviceStatus deviceStatus;

    private float currentFieldOfView;

    [Header("Simple")]
    [SerializeField]
    [Header("MainCamera Options")]
    private Vector3 simplePosition = new Vector3(0, -0.4f, -11.5f);

    [SerializeField]
    private float simpleFieldOfView = 32;

    [Header("Mobile")]
    [SerializeField]
    private Vector3 mobPosition = new Vector3(0, -0.4f, -11.5f);

    [SerializeField]
    private float mobFieldOfView = 32;

    /// <summary>
    /// Returns the simple value when no DeviceStatus was found or the ratio is exactly 4:3, and the
    /// mobile value for every other ratio.
    /// </summary>
    public float FieldOfViewForCurrentDevice
    {
        get
        {
            if (deviceStatus == null)
            {
                return simpleFieldOfView;
            }

            if (deviceStatus.AspectRatio == DeviceStatus.AspectRatioSupport.Aspect4by3)
            {
                return simpleFieldOfView;
            }

            return mobFieldOfView;
        }
    }

    public Vector3 BasePositionForCurrentDevice
    {
        get
        {
            if (deviceStatus == null)
            {
                return simplePosition;
            }

            if (deviceStatus.AspectRatio == DeviceStatus.AspectRatioSupport.Aspect4by3)
            {
                return simplePosition;
            }

            return mobPosition;
        }
    }

    private void Awake()
    {
        deviceStatus = (DeviceStatus)SceneComponentProvider.GetComponent(typeof(DeviceStatus));
        SceneComponentProvider.RegisterComponent(typeof(InGameCameraManager), this);
        deviceStatus.OnResolutionChange += ResolutionChanged;
        // Applies the settings for the current resolution right away rather than waiting for the
        // first change event.
        ResolutionChanged(deviceStatus.Resolution);
    }

    private void OnDestroy()
    {
        if (deviceStatus != null)
        {
            deviceStatus.OnResolutionChange -= ResolutionChanged;
        }
    }

    private void ResolutionChanged(Vector2 res)
    {
        SetCamerasSize();
    }

    private void SetCamerasSize()
    {
        if (deviceStatus == null)
        {
            return;
        }

        // Only ratios strictly above 4:3, such as 16:9, get the mobile pair; 4:3 itself falls to
        // the simple pair.
        if (deviceStatus.AspectRationHigherThan(DeviceStatus.AspectRatioSupport.Aspect4by3))
        {
            mainCamera.transform.position = mobPosition;
            mainCamera.fieldOfView = mobFieldOfView;
            inGameAccentCamera.transform.position = mobPosition;
            inGameAccentCamera.fieldOfView = mobFieldOfView;
        }
        else
        {
            mainCamera.transform.position = simplePosition;
            mainCamera.fieldOfView = simpleFieldOfView;
            inGameAccentCamera.transform.position = simplePosition;
            inGameAccentCamera.fieldOfView = simpleFieldOfView;
        }

    }

}
