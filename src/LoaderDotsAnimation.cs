/*
 * Animates a loading indicator: it lights one more dot at each step, then clears them all, and
 * repeats.
 */
using UnityEngine;
using System.Collections;

public class LoaderDotsAnimation: MonoBehaviour {

    [SerializeField]
    Transform[] dots;

    int state;

    [SerializeField]
    float delay = 0.3f;

    void Start() {
        state = 0;
        StartCoroutine(Animate());
    }

    IEnumerator Animate() {
        while (true) {
            yield return new WaitForSecondsRealtime(delay);
            // With 3 dots, state runs 1, 2, 3, 0, showing that many dots and hiding the rest.
            // Real-time waits keep it moving when the time scale is zero.
            state = (state + 1) % (dots.Length + 1);
            for(int i = 0; i < state; i++)
                NGUITools.SetActive(dots[i].gameObject, true);
            for(int i = state; i < dots.Length; i++)
                NGUITools.SetActive(dots[i].gameObject, false);
        }
    }
}
