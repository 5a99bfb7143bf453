/*
 * At start, activates itself and the reward at tempProgress minus one; tempProgress 2 shows
 * rewards[1]. An out-of-range index, such as one from tempProgress 0, throws inside the try; the
 * exception is caught and logged, and nothing propagates.
 */
using System.Collections.Generic;
using Assets.Modules.utils.singletone;
using UnityEngine;

public class StreakEventPrelosePopup : MonoBehaviour {
    [SerializeField]
    private List<GameObject> rewards;

    public void Start() {
        StreakEventController controller = (StreakEventController)ComponentProvider.GetProviderComponent(typeof(StreakEventController));
        int i = controller.tempProgress;
        gameObject.SetActive(true);
        try
        {
            rewards[i-1].SetActive(true);            
        }
        catch 
        {
            DebugConsole.Log("StreakEvent: Invalid index of reward in dictionary rewards.", LogType.Exception);
        }
    }
}
