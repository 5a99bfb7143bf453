/*
 * Drifts and pulses an object at random while it is enabled. OnEnable resets the scale and starts
 * two independent coroutine loops: one moves along a random direction in the XY plane, and one
 * grows and then shrinks the scale. Each loop starts a fresh random round when it ends, and
 * OnDisable stops both.
 */
using UnityEngine;
using System.Collections;

public class RandomBehaviour : MonoBehaviour
{
    public float moveSpeedMin;
    public float moveSpeedMax;

    public float scaleMin;
    public float scaleMax;

    public float moveDurationMin;
    public float moveDurationMax;

    public float scaleDurationMin;
    public float scaleDurationMax;

    private Coroutine moveCoroutine;
    private Coroutine scaleCoroutine;

    void OnEnable()
    {
        transform.localScale = Vector3.one;
        StartSomeRandomStuff();
    }

    void OnDisable()
    {
        StopAllCoroutines();
    }

    void StartSomeRandomStuff()
    {
        StartSomeRandomMove();
        StartSomeRandomScale();
    }

    void StartSomeRandomMove()
    {
        moveCoroutine = StartCoroutine(MoveCouroutine(Random.Range(moveDurationMin, moveDurationMax), Random.Range(moveSpeedMin, moveSpeedMax), new Vector2(Random.Range(-1f, 1f), Random.Range(-1f, 1f)).normalized));
    }

    void StartSomeRandomScale()
    {
        scaleCoroutine = StartCoroutine(ScaleCoroutine(Random.Range(scaleDurationMin, scaleDurationMax), new Vector3(Random.Range(scaleMin, scaleMax), Random.Range(scaleMin, scaleMax), Random.Range(scaleMin, scaleMax))));

    }

    IEnumerator MoveCouroutine(float duration, float speed, Vector3 direction)
    {
        if (this.transform.childCount == 1)
        {
            // With exactly one child, that child is turned to face the direction of travel; with
            // none or several, nothing is rotated.
            this.transform.GetChild(0).LookAt(this.transform.position + direction);
        }

        float timePassed = 0;
        while (timePassed < duration)
        {
            transform.position += direction * speed * Time.deltaTime;
            yield return null;
            timePassed += Time.deltaTime;
        }
        moveCoroutine = null;
        StartSomeRandomMove();
    }

    IEnumerator ScaleCoroutine(float duration, Vector3 scaleAmount)
    {
        float timePassed = 0;
        float halfDuration = duration / 2;
        // Duration 2 and amount 0.5 on each axis give halfDuration 1 and a step of 0.5 per second,
        // so the scale rises to about 1.5 and falls back.
        Vector3 scaleStep = scaleAmount / halfDuration;
        while (timePassed < halfDuration)
        {
            transform.localScale += scaleStep * Time.deltaTime;
            yield return null;
            timePassed += Time.deltaTime;
        }

        timePassed = 0;
        while (timePassed < halfDuration)
        {
            transform.localScale -= scaleStep * Time.deltaTime;
            yield return null;
            timePassed += Time.deltaTime;
        }
        // Frame timing makes the two halves differ slightly, so the scale is snapped back to one.
        transform.localScale = Vector3.one;

        scaleCoroutine = null;
        StartSomeRandomScale();
    }
}
