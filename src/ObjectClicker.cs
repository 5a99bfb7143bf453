using Assets.Scripts.Lobby;
using UnityEngine;

/// <summary>
/// Turns the camera's press, hold and release on the iso field into taps and holds on the field
/// objects. A press picks the first object under the finger that answers taps or holds; holding
/// it for holdDuration, without moving further than maxScreenDeviation, is a hold, shown by the
/// progress bar; releasing on the same object is a short or a long release. While locked,
/// nothing is picked.
/// </summary>
public class ObjectClicker : MonoBehaviour
{
    public static ObjectClicker Instance { get; private set; }

    [Header("Удержание")]
    public float holdDuration = 1f;
    public float progressBarDelay = 0.2f;
    public float maxScreenDeviation = 30f;

    [Header("Прогресс удержания")]
    public UIBasicSprite progressBar;
    public Camera uiCamera;

    /// <summary>
    /// Shows the progress bar during a press even on objects that cannot be held.
    /// </summary>
    public bool ForceProgressBarActive { get; set; }

    private BaseIsoFieldObject target;
    private float pressTime;
    private Vector3 pressScreenPos;
    private bool holdDone;
    private bool locked;

    public void Lock()
    {
        locked = true;
        SetOnCancel();
    }

    public void Unlock()
    {
        locked = false;
    }

    public void SetOnPress(RaycastHit2D[] hits, Vector3 worldPoint, Vector3 screenPoint)
    {
        SetOnCancel();
        if (locked || hits == null)
        {
            return;
        }

        for (int i = 0; i < hits.Length; i++)
        {
            BaseIsoFieldObject fieldObject = GetFieldObject(hits[i]);
            if (fieldObject != null && (fieldObject.IsInteractableByClick || fieldObject.IsInteractableByHold))
            {
                target = fieldObject;
                break;
            }
        }

        if (target == null)
        {
            return;
        }

        pressTime = Time.realtimeSinceStartup;
        pressScreenPos = screenPoint;
        holdDone = false;
        target.OnPress();
    }

    /// <summary>
    /// False when there is no press to hold or the finger moved too far, which cancels the press.
    /// </summary>
    public bool SetOnHold(Vector3 worldPoint, Vector3 screenPoint)
    {
        if (target == null)
        {
            return false;
        }

        if (Vector2.Distance(screenPoint, pressScreenPos) > maxScreenDeviation)
        {
            SetOnCancel();
            return false;
        }

        if (holdDone)
        {
            return true;
        }

        float held = Time.realtimeSinceStartup - pressTime;
        bool showBar = ForceProgressBarActive || (target.IsInteractableByHold && held >= progressBarDelay);
        SetProgressBarActive(showBar);
        if (showBar)
        {
            MoveProgressBar(screenPoint);
            progressBar.fillAmount = Mathf.Clamp01(held / holdDuration);
        }

        if (target.IsInteractableByHold && held >= holdDuration)
        {
            holdDone = true;
            SetProgressBarActive(false);
            target.OnHold();
        }
        return true;
    }

    /// <summary>
    /// Counts only when the release is on the pressed object: after a hold it is a long release,
    /// otherwise a tap.
    /// </summary>
    public void SetOnRelease(RaycastHit2D hit, Vector3 worldPoint, Vector3 screenPoint)
    {
        BaseIsoFieldObject pressed = target;
        bool wasHold = holdDone;
        SetOnCancel();

        if (pressed == null || GetFieldObject(hit) != pressed)
        {
            return;
        }

        if (wasHold)
        {
            pressed.OnReleaseLong();
        }
        else if (pressed.IsInteractableByClick)
        {
            pressed.OnReleaseShort();
        }
    }

    public void SetOnCancel()
    {
        target = null;
        holdDone = false;
        SetProgressBarActive(false);
    }

    public void MoveProgressBar(Vector3 screenPoint)
    {
        if (progressBar == null || uiCamera == null)
        {
            return;
        }
        Vector3 position = uiCamera.ScreenToWorldPoint(screenPoint);
        position.z = progressBar.transform.position.z;
        progressBar.transform.position = position;
    }

    /// <summary>
    /// A hold on a static object opens the state selection of the object it belongs to.
    /// </summary>
    public void OnHoldIsoStatic(AbstractIsoStaticObject isoStatic)
    {
        ImageSelectUI.instance.Show(isoStatic.TopParent.Name, ImageSelectUI.ImageSelectionFlags.none);
    }

    private void Awake()
    {
        Instance = this;
        SetProgressBarActive(false);
    }

    private void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }

    private void SetProgressBarActive(bool active)
    {
        if (progressBar != null && progressBar.gameObject.activeSelf != active)
        {
            progressBar.gameObject.SetActive(active);
        }
    }

    private static BaseIsoFieldObject GetFieldObject(RaycastHit2D hit)
    {
        return hit.collider == null ? null : hit.collider.GetComponentInParent<BaseIsoFieldObject>();
    }
}
