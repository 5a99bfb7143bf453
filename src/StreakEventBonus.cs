/*
 * At start, activates only the reward whose index equals streak progress minus one, and hides
 * every other non-null entry. Progress 3 shows rewards[2]; progress 0 gives -1 and hides them all.
 */
using System.Collections.Generic;
using Assets.Modules.utils.singletone;
using UnityEngine;

public class StreakEventBonus : MonoBehaviour {
    [SerializeField]
    private List<GameObject> rewards;

    public void Start() {
        StreakEventController controller = (StreakEventController)ComponentProvider.GetProviderComponent(typeof(StreakEventController));
        int i = controller.GetProgress() - 1;
        
        for(int j = 0; j < rewards.Count; j++) {
            if(rewards[j] != null) {
                rewards[j].SetActive(j == i);
            }
        }
    }
}
