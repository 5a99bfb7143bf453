/*
 * Provides NotifiControllerOnChange, whose body performs no action when called.
 */
using Assets.Modules.utils.singletone;
using UnityEngine;

public class QuestControllerNotifier : MonoBehaviour {
    public void NotifiControllerOnChange() {
    }
}
