/*
 * Walks the object through the points array in order using LeanTween moves and waves at the end.
 * Go aims at points[goingTo], and each move's completion callback increments goingTo and calls Go
 * again, so the legs chain one after another. A turn smaller than maxNonAnimatigRotationAngle is
 * tweened on rotateableBody while the object moves. A larger turn first plays a left or right turn
 * animation in CatTurnCoroutine and starts the move only once that rotation finishes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class IsoAliveWaypointTweener : MonoBehaviour
{
    [SerializeField] private GameObject rotateableBody;
    [SerializeField] private Animator animator;
    [SerializeField] private Transform[] points;

    public float baseSpeed = 4;
    public float turnDuration = 3;
    public float rotationDelta = 45;
    public float maxNonAnimatigRotationAngle = 90;
    [SerializeField] private String turnLeftClipName = "Captain_TurnLeft";
    [SerializeField] private String turnRightClipName = "Captain_TurnRight";

    private int goingTo = 0;
    private Coroutine turnCoroutine;

    // Use this for initialization
    void Start()
    {
        goingTo = 0;
        animator.SetTrigger("cancel");
        animator.SetBool("walk", true);
        Go();
    }

    private void Go()
    {
        // Past the last point the walk ends with the wave animation instead of another move.
        if (goingTo >= points.Length)
        {
            Wave();
            return;
        }

        var fromPos = gameObject.transform.position;
        var toPos = points[goingTo].position;
        // Heading is the XZ direction angle subtracted from rotationDelta; e.g. toward +X (atan2 =
        // 0) gives 45, and toward (1,0,1) (atan2 = 45°) gives 0.
        float expectedEuler = rotationDelta - ToDegrees(Mathf.Atan2((toPos - fromPos).z, (toPos - fromPos).x));
        // Move time scales with distance: 3 / 4 = 0.75 s per unit, so a 5-unit leg takes 3.75 s.
        float duration = turnDuration / baseSpeed;
        duration *= (fromPos - toPos).magnitude;


        // DeltaAngle gives the shortest signed difference, so 350 against 10 counts as 20 degrees.
        if (Mathf.Abs(Mathf.DeltaAngle(rotateableBody.transform.localEulerAngles.y, expectedEuler)) < maxNonAnimatigRotationAngle)
        {
            animator.SetBool("walk", true);
            var start = Time.time;
            LeanTween.move(gameObject, toPos, duration).setOnComplete(() =>
            {
                goingTo++;
                Go();
            });
            LeanTween.rotateLocal(rotateableBody, new Vector3(
                                      0f,
                                      expectedEuler,
                                      0f),
                                  turnDuration / baseSpeed
                                 );
        }
        else
        {
            // The handle is kept in turnCoroutine and cleared by the coroutine's completion
            // callbacks; the move only starts in the callback after the turn.
            turnCoroutine = StartCoroutine(CatTurnCoroutine(rotateableBody, new Vector3(
                                                                0f,
                                                                expectedEuler,
                                                                0f),
                                                            0, () =>
                                                            {
                                                                animator.SetBool("walk", true);
                                                                LeanTween.move(gameObject, toPos, duration).setOnComplete(() =>
                                                                {
                                                                    goingTo++;
                                                                    Go();
                                                                });
                                                            }));
        }
    }

    private void Wave()
    {
        animator.SetBool("walk", false);
        animator.SetTrigger("cancel");
        animator.SetTrigger("wave");
    }

    IEnumerator CatTurnCoroutine(GameObject rotateableBody, Vector3 targetEulerAngles, float rotateTime, Action onTurnCompleted)
    {
        // The current heading is measured again here because the coroutine may be started after
        // earlier tweens changed it.
        var deltaAngle = Mathf.Abs(Mathf.DeltaAngle(rotateableBody.transform.localEulerAngles.y, targetEulerAngles.y));
        // While walking, a small turn skips the turn animation and just tweens over rotateTime,
        // which Go passes as 0.
        if (animator.GetBool("walk") && deltaAngle < maxNonAnimatigRotationAngle)
        {
            LeanTween.rotateLocal(rotateableBody, targetEulerAngles, rotateTime).setOnComplete(() =>
            {
                turnCoroutine = null;
                if (onTurnCompleted != null) onTurnCompleted();
            });
            yield break;
        }

        // Adding 1080 (three full turns) before the modulo makes negative angles positive, e.g.
        // -45 becomes 315. Turn right when the normalized target is less than 180 degrees above
        // the normalized current heading, or more than 180 degrees below it (the short way across
        // 0/360: heading 300 to target 10); otherwise turn left.
        if ((rotateableBody.transform.localEulerAngles.y + 1080f) % 360f < (targetEulerAngles.y + 1080f) % 360f &&
            (targetEulerAngles.y + 1080f) % 360f - (rotateableBody.transform.localEulerAngles.y + 1080f) % 360f < 180f ||
            (rotateableBody.transform.localEulerAngles.y + 1080f) % 360f - (targetEulerAngles.y + 1080f) % 360f > 180f)
        {
            animator.SetTrigger("turn_right");
        }
        else
        {
            animator.SetTrigger("turn_left");
        }

        // Waits frame by frame until layer 0 actually plays one of the named turn clips, because
        // the trigger does not switch clips immediately and the clip length is needed below.
        var info = animator.GetCurrentAnimatorClipInfo(0);
        while (true)
        {
            if (info.Length > 0)
            {
                if (info[0].clip.name == turnRightClipName || info[0].clip.name == turnLeftClipName)
                {
                    break;
                }
            }

            yield return null;
            info = animator.GetCurrentAnimatorClipInfo(0);
        }

        var exitTime = 0.75f;
        // The rotation lasts three quarters of the turn clip, e.g. 1.5 s for a 2 s clip, so the
        // body finishes turning before the clip ends.
        var tween = LeanTween.rotateLocal(rotateableBody, targetEulerAngles, info[0].clip.length * exitTime);
        tween.setOnComplete(() =>
        {
            turnCoroutine = null;
            if (onTurnCompleted != null) onTurnCompleted();
        });
    }

    private float ToDegrees(float arg)
    {
        return 180.0f * arg / (float) Math.PI;
    }

    /// <summary>
    /// Advances to the next point and continues only while points remain; past the end it returns
    /// without calling Wave.
    /// </summary>
    private void NextPoint()
    {
        goingTo++;
        if (goingTo >= points.Length)
        {
            return;
        }

        Go();
    }
}
