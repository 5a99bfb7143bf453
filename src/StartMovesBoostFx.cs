/*
 * Animates the moves booster: it locks grid input, flies arrows from the screen centre to the
 * moves counter, and raises ReadyToAddMove as each arrow arrives. Start finds the moves label, the
 * step resource and both cameras. It converts the resource's fly target into a world target, or,
 * with no resource, raises the event at once and unlocks. Arrows are launched per OnArrowReady,
 * flash the label on arrival and are destroyed later. The lock is released when OnAnimationEnd
 * destroys the object, or after a 10 s timeout, whichever comes first.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System;
using System.Collections;
using System.Collections.Generic;

using Assets.modules.Sounds;
using Assets.Modules.utils;
using Assets.Modules.utils.singletone;
using Assets.scripts.inGame.InGameCycleController;


public class StartMovesBoostFx : MonoBehaviour {

    public event Action ReadyToAddMove;

    public float arrowFlyDuration;
    public GameObject arrow;
    public AnimationCurve moveCurve;
    public AnimationCurve scaleCurve;
    public Color to = Color.white;
    public string startSoundEvent = "movesAmuletStart";
    public string flySoundEvent;
    public string flownSoundEvent;

    private GameObject moves;
    private Vector3 targetPos;
    private Camera inGameCamera;
    private Camera uiCamera;
    private List<GameObject> arrows = new List<GameObject>();
    private bool animationEnded;
    private Color sourceColor;
    private BaseInGameCycleController inGameCycleController;
    /// <summary>
    /// Upper limit, in seconds, on how long input stays locked if the animation never reports its
    /// end.
    /// </summary>
    private float waitToReleaseLockTime = 10f;

    void Start() {
        inGameCycleController = SceneComponentProvider.GetComponent(typeof(BaseInGameCycleController)) as BaseInGameCycleController;
        inGameCycleController.GridInputController.AddLock(this);

        moves = GameObject.FindGameObjectWithTag("movesLabel");
        InGameResourceStep inGameResource = GameObjectUtils.findComponent<InGameResourceStep>("movesInGameResource");
        inGameCamera = GameObjectUtils.findComponent<Camera>("MainCamera");
        uiCamera = GameObjectUtils.findComponent<Camera>("inGameUiCamera");

        if (inGameResource == null) {
            if (ReadyToAddMove != null) {
                ReadyToAddMove();
            }            
            inGameCycleController.GridInputController.ReleaseLock(this);
            return;
        } else {
            // The target is taken to screen space through the UI camera, then back to world space
            // through the in-game camera at depth 0, so arrows land over the counter.
            targetPos = (inGameCamera.ScreenToWorldPointForPerspectiveCamera(uiCamera.WorldToScreenPoint(inGameResource.flyTarget.position), 0));
        }

        animationEnded = false;

        Singleton<AudioManager>.Instance.SoundController.Play(startSoundEvent);
        // Runs on CoroutineRunner, so the timed release still happens after this object is
        // destroyed.
        CoroutineRunner.Instance.StartCoroutine(WaitForRelease());
    }

    IEnumerator WaitForRelease() {
        yield return new WaitForSeconds(waitToReleaseLockTime);
        inGameCycleController.GridInputController.ReleaseLock(this);
    }

    public void OnArrowReady() {
        GameObject arrowInner = Instantiate(arrow);
        if (arrowInner == null || Camera.main == null) {
            return;
        }

        arrowInner.transform.position = Camera.main.ViewportToWorldPointForPerspectiveCamera(new Vector3(0.5f, 0.5f), 0);
        arrows.Add(arrowInner);

        // Each arrow moves to the target and shrinks to zero over the same duration, using the
        // inspector curves.
        LeanTween.move(arrowInner, targetPos, arrowFlyDuration).setEase(moveCurve);
        LeanTween.scale(arrowInner, Vector3.zero, arrowFlyDuration).setEase(scaleCurve);
        
        // With arrowFlyDuration 0.5, arrival fires at 0.5 s and the arrow is destroyed at 1.0 s.
        // Every arrow uses the same delays, so destroying the oldest arrow first matches launch
        // order.
        CoroutineRunner.Instance.DelayedCall(OnArrowNearDestination, arrowFlyDuration);
        CoroutineRunner.Instance.DelayedCall(OnArrowFlown, 2 * arrowFlyDuration);

        // The this != null check tests whether Unity has already destroyed this object, since the
        // audio call reads transform.position.
        if (this != null && !string.IsNullOrEmpty(flySoundEvent) && Singleton<AudioManager>.Instance != null) {
            Singleton<AudioManager>.Instance.SoundController.Play(flySoundEvent, transform.position);
        }
    }

    #region Animation callback

    /// <summary>
    /// Raises ReadyToAddMove once per arrival, then flashes the moves label to the `to` colour and
    /// restores it 0.07 s later.
    /// </summary>
    private void OnArrowNearDestination() {
        if (ReadyToAddMove != null) {
            ReadyToAddMove();
        }

        if (moves == null) {
            return;
        }

        UILabel movesLabel = moves.GetComponent<UILabel>();
        if (movesLabel != null) {
            sourceColor = movesLabel.color;
            movesLabel.color = to;
        }

        CoroutineRunner.Instance.DelayedCall(RestoreColor, 0.07f);

        if (this != null && !string.IsNullOrEmpty(flownSoundEvent)) {
            Singleton<AudioManager>.Instance.SoundController.Play(flownSoundEvent, transform.position);
        }        
    }

    private void RestoreColor() {
        UILabel movesLabel = moves.GetComponent<UILabel>();
        if (movesLabel == null) {
            return;
        }
        movesLabel.color = sourceColor;
    }

    public void OnArrowFlown() {
        if (arrows.Count > 0) {
            // Arrows are removed oldest first, in the order OnArrowReady added them.
            Destroy(arrows[0]);
            arrows.RemoveAt(0);
        }        
    }

    /// <summary>
    /// Only after OnAnimationEnd has set animationEnded does this release the input lock and
    /// destroy the object.
    /// </summary>
    void TryDestroy() {
        if (animationEnded) {
            inGameCycleController.GridInputController.ReleaseLock(this);
            Destroy(gameObject);
        }           
    }

    public void OnAnimationEnd() {
        animationEnded = true;
        TryDestroy();
    }

    #endregion
}
