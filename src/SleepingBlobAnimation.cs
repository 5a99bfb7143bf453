/*
 * Types sourceString onto a label one character at a time, then starts over.
 */
using UnityEngine;
using System.Collections;

public class SleepingBlobAnimation : MonoBehaviour {

    public UILabel label;
    public string sourceString = "Zzz";
    public float dt = 0.2f;

    void Start() {
        StartCoroutine(TextChangeCoroutine());
    }

    IEnumerator TextChangeCoroutine() {
        while (true) {
            // The loop runs Length + 1 steps, starting from an empty label: "", "Z", "Zz", "Zzz".
            for (int i=0; i<=sourceString.Length; i++) {
                label.text = sourceString.Substring(0, i);
                yield return new WaitForSeconds(dt);
            }
        }
    }
}
