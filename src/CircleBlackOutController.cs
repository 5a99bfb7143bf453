/*
 * Shows a circular blackout that centres on a target's screen position and scales a sprite between
 * a large and a small size. The scaling follows an animation curve, and a callback runs when it
 * finishes. The controller comes lazily from an asset bundle prefab through LoadedInstance.
 * PlayForward shrinks the circle and PlayReverse grows it, each with its own sound.
 */
using System;
using System.Collections;
using Assets.modules.Sounds;
using Assets.Modules.utils.singletone;
using AssetBundles;
using UnityEngine;

public class CircleBlackOutController : MonoBehaviour
{
  private const string PREFAB_NAME = "CircleBlackOutUnit.prefab";
  public float largeWidth = 3000f;
  public float smallWidth = 300f;
  public float forwardDuration = 0.35f;
  public float reverseDuration = 0.35f;
  public AnimationCurve curveForward = AnimationCurve.Linear(0.0f, 0.0f, 1f, 1f);
  public AnimationCurve curveReverse = AnimationCurve.Linear(0.0f, 0.0f, 1f, 1f);
  public BlackoutSprite blackoutSprite;
  private Action callback;
  private static CircleBlackOutController loadedInstance;

  /// <summary>
  /// A failed load returns null and is retried on the next access, because nothing is cached then.
  /// </summary>
  public static CircleBlackOutController LoadedInstance
  {
    get
    {
      if ((UnityEngine.Object) CircleBlackOutController.loadedInstance == (UnityEngine.Object) null)
        CircleBlackOutController.loadedInstance = CircleBlackOutController.LoadInstance();
      return CircleBlackOutController.loadedInstance;
    }
  }

  /// <summary>
  /// Returns the controller found on the loaded prefab object. A missing prefab or missing
  /// component is logged and gives null.
  /// </summary>
  private static CircleBlackOutController LoadInstance()
  {
    GameObject original = Assets.Modules.utils.singletone.Singleton<CommonAssetBundleManager>.Instance.LoadResource(PREFAB_NAME) as GameObject;
    if ((UnityEngine.Object) original == (UnityEngine.Object) null)
    {
      Debug.LogError("failed to load blackout prefab");
      return null;
    }
    CircleBlackOutController component = original.GetComponent<CircleBlackOutController>();
    if (!((UnityEngine.Object) component == (UnityEngine.Object) null))
      return component;
    Debug.LogError("loaded black out doesnt have black out controller");
    return null;
  }

  public void PlayForward(Action callback, GameObject targetObject)
  {
    this.FocusOnTarget(targetObject);
    this.StartCoroutine(this.SmoothScale(this.largeWidth, this.smallWidth, this.forwardDuration, this.curveForward, callback));
    Assets.Modules.utils.singletone.Singleton<AudioManager>.Instance.SoundController.Play("CircleBlackOutOpen", new Vector3?());
  }

  public void PlayReverse(Action callback, GameObject targetObject)
  {
    this.FocusOnTarget(targetObject);
    this.StartCoroutine(this.SmoothScale(this.smallWidth, this.largeWidth, this.reverseDuration, this.curveReverse, callback));
    Assets.Modules.utils.singletone.Singleton<AudioManager>.Instance.SoundController.Play("CircleBlackOutClose", new Vector3?());
  }

  /// <summary>
  /// A null target centres the circle in the viewport of this object's layer camera. Otherwise the
  /// target is projected through its own layer's camera and clamped to 0..1, so off-screen targets
  /// pin to the edge. For example, viewport (1.4, 0.5) becomes (1, 0.5), the right edge. It is then
  /// mapped back through this object's camera.
  /// </summary>
  private void FocusOnTarget(GameObject targetObject)
  {
    if ((UnityEngine.Object) targetObject == (UnityEngine.Object) null)
    {
      this.transform.position = NGUITools.FindCameraForLayer(this.gameObject.layer).ViewportToWorldPoint(new Vector3(0.5f, 0.5f));
    }
    else
    {
      Vector3 viewportPoint = NGUITools.FindCameraForLayer(targetObject.layer).WorldToViewportPoint(targetObject.transform.position);
      viewportPoint.x = Mathf.Clamp(viewportPoint.x, 0.0f, 1f);
      viewportPoint.y = Mathf.Clamp(viewportPoint.y, 0.0f, 1f);
      viewportPoint.z = 0.0f;
      this.transform.position = NGUITools.FindCameraForLayer(this.gameObject.layer).ViewportToWorldPoint(viewportPoint);
    }
  }

  private void OnFinished()
  {
    if (this.callback == null)
      return;
    this.callback();
  }

  /// <summary>
  /// Sets the start size, waits one frame, then lerps the size each frame by
  /// curve(progress/duration), capped at 1. With the linear curve, 3000 to 300 over 0.35 s gives t
  /// = 0.5 and a size of 1650 halfway. A duration of 0 skips the loop, leaving the start size, and
  /// the callback runs after one frame.
  /// </summary>
  private IEnumerator SmoothScale(
    float from,
    float to,
    float duration,
    AnimationCurve curve,
    Action callBack)
  {
    float progress = 0.0f;
    this.blackoutSprite.width = (int) from;
    this.blackoutSprite.height = (int) from;
    yield return null;
    while (progress < duration)
    {
      progress += Time.deltaTime;
      float t = curve.Evaluate(Mathf.Min(progress / duration, 1f));
      // The int cast truncates, so the size can land up to one unit short of the exact
      // interpolated value.
      int size = (int) ((1f - t) * from + t * to);
      this.blackoutSprite.height = size;
      this.blackoutSprite.width = size;
      yield return null;
    }
    if (callBack != null)
      callBack();
  }
}
