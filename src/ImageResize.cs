/*
 * Scales a background sprite up until it, plus the widths of extra widgets, covers the width of an
 * NGUI panel. It can also shift the sprite vertically in proportion to that scale. It waits for
 * the DeviceStatus singleton, subscribes to its resolution-change event, applies the current
 * resolution right away, and unsubscribes on destroy. Scaling only ever enlarges: when the panel
 * is not wider than the combined width, the scale stays near 1.
 */
using System.Collections;
using System.Collections.Generic;
using Assets.Modules.utils.DeviceStatus;
using UnityEngine;


/// <summary>
/// This Script needs to be embedded to a Sprite GameObject under Background Panel
/// </summary>
public class ImageResize : MonoBehaviour
{
    /// <summary>
    /// Main sprite. Its width, plus every width in additionalsTexturesWidth, is compared with the
    /// panel width.
    /// </summary>
    [SerializeField]
    [Header("For NGUI Resize")]
    [Header("Main Image")]
    private UIBasicSprite texture;

    /// <summary>
    /// When set, each resize moves the object vertically by (scale - 1) × raiseMagicNumber.
    /// </summary>
    [SerializeField]
    bool RaiseTheBottom;

    [SerializeField]
    [Header("Additional Images")]
    private List<UIBasicSprite> additionalsTexturesWidth;
    [SerializeField]
    private List<UIBasicSprite> additionalsTexturesHeights;

    [SerializeField]
    [Header("Panel NGUI Resize")]
    UIPanel panel;

    private DeviceStatus deviceStatus;
    private Camera targetCamera;
    private SpriteRenderer spriteRenderer;

    /// <summary>
    /// Local-y units of shift per unit of scale above 1.
    /// </summary>
    private const int raiseMagicNumber = 750;
    /// <summary>
    /// Offset added by the previous resize. It is subtracted again so that offsets replace one
    /// another instead of piling up.
    /// </summary>
    private float appliedRaise;
    private void Start()
    {
        deviceStatus = DeviceStatus.Instance;
        // DeviceStatus may not exist yet, so the coroutine polls every frame until it does.
        if (deviceStatus == null)
        {
            StartCoroutine(WaitForDeviceStatus());
            return;
        }
       
        Init();
    }

    private void Init()
    {
        if (panel == null)
        {
            // With no panel assigned, the grandparent's UIPanel is used.
            panel = transform.parent.parent.GetComponent<UIPanel>();
        }
        // Subscribes first and then applies the current resolution, so the first layout does not
        // wait for a change.
        deviceStatus.OnResolutionChange += ResolutionChange;
        ResolutionChange(deviceStatus.Resolution);
    }

    private IEnumerator WaitForDeviceStatus()
    {
        while (DeviceStatus.Instance == null)
        {
            yield return null;
        }
        deviceStatus = DeviceStatus.Instance;
        Init();
    }

    private void ResolutionChange(Vector2 resolution)
    {
        //Action to perform on change of resolution
        ResizeUI();

    }

    private void ResizeUI()
    {
        // Without a main sprite, nothing is scaled.
        if (texture != null)
        {
            float panelWidth = panel.GetWindowSize().x;
            float panelHeight = panel.GetWindowSize().y;

            float ratio = 0;
            float texWidth = texture.width;
            for (int i = additionalsTexturesWidth.Count - 1; i >= 0; i--)
            {
                texWidth += additionalsTexturesWidth[i].width;
            }
            float texHeight = texture.height;
            for (int i = additionalsTexturesHeights.Count - 1; i >= 0; i--)
            {
                texHeight += additionalsTexturesHeights[i].height;
            }
            if (panelWidth > texWidth)
            {
                ratio = panelWidth / texWidth;
            }
            else
            {
                ratio = 1;
            }

            // Rounds to three decimals and adds 0.001 so that the image slightly overshoots. A
            // 1280-wide panel over 1024 of sprites gives 1.25, which becomes 1.251. A narrower
            // panel gives 1.001.
            ratio = (Mathf.Round(ratio * 1000) + 1) / 1000;
            transform.localScale = new Vector3(ratio, ratio, ratio);
            if (RaiseTheBottom)
            {
                Vector3 temp = transform.localPosition;
                // With ratio 1.251 the offset is 188.25. A later resize to 1.001 subtracts that
                // 188.25 and adds 0.75.
                float deltaY = (ratio - 1) * raiseMagicNumber;
                transform.localPosition = new Vector3(temp.x, temp.y - appliedRaise + deltaY, temp.z);
                appliedRaise = deltaY;
            }
        }
    }

    void Resize()
    {
        var originPoint = targetCamera.ScreenToWorldPoint(new Vector3(0, 0, Mathf.Abs(spriteRenderer.transform.position.z - targetCamera.transform.position.z)));
        var endPoint = targetCamera.ScreenToWorldPoint(new Vector3(Screen.width, Screen.height, Mathf.Abs(spriteRenderer.transform.position.z - targetCamera.transform.position.z)));

        var localScaleX = (endPoint.x - originPoint.x) / spriteRenderer.sprite.bounds.size.x;
        var localScaleY = (endPoint.y - originPoint.y) / spriteRenderer.sprite.bounds.size.y;
        spriteRenderer.transform.localScale = new Vector3(localScaleX > localScaleY ? localScaleX : localScaleY, localScaleX > localScaleY ? localScaleX : localScaleY, 1);
    }

    void InitFields()
    {
        spriteRenderer = GetComponent<SpriteRenderer>();
        targetCamera = NGUITools.FindCameraForLayer(spriteRenderer.gameObject.layer);
    }

    void OnDestroy()
    {
        // Unsubscribes so that the singleton's event no longer calls into this destroyed
        // component.
        if (deviceStatus != null)
        {
            deviceStatus.OnResolutionChange -= ResolutionChange;
        }
    }
}
