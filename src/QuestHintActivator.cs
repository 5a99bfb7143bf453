/*
 * At start, shows the arrow hint if the last available non-bonus level's number is 2 or less and
 * pressed is false. Opening the quest log hides the arrow unless a conversation is active.
 */
using Assets.modules.utils.timer;
using Assets.Modules.utils.singletone;
using Assets.scripts.moduleImplementations.GEManagerImpl.geUserDataManager;
using UnityEngine;

public class QuestHintActivator : MonoBehaviour {
    public GameObject arrow;
    public bool pressed = false;

    void Start() {
        AbstractGEManager m_geManager = (AbstractGEManager)ComponentProvider.GetProviderComponent(typeof(AbstractGEManager));
        QUAVATRAUserDataManger ud = m_geManager.getUserDataManager() as QUAVATRAUserDataManger;
        LvlModel lastAvailLvl = ud.GetLastAvailableNotBonusLvl();
        if(lastAvailLvl.calcLvlNumber() <= 2 && !pressed) {
            arrow.SetActive(true);
        }
    }

    public void onQuestLogOpen() {
        // While a conversation runs, the arrow stays as it is.
        if(PixelCrushers.DialogueSystem.DialogueManager.IsConversationActive) {
            return;
        }
        arrow.SetActive(false);
    }
}
