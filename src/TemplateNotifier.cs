/*
 * DoCalls executes the single NGUI EventDelegate assigned to methods.
 */
using UnityEngine;

public class TemplateNotifier : MonoBehaviour {

    public EventDelegate methods;

    public void DoCalls() {
        methods.Execute();
    }
}
