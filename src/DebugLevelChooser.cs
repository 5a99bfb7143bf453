/*
 * Debug panel that opens the level targets popup for a level typed in by name; it destroys itself
 * unless DebugModel.ShowDebugUI is set.
 */
using System.Collections;
using Assets.Modules.PopupManager;
using Assets.Modules.utils.singletone;
using Assets.scripts.JewelBay.popups.LevelTargets;
using UnityEngine;

public class DebugLevelChooser : MonoBehaviour
{
    [SerializeField]
    private UIInput lvlTitleInput;

    [SerializeField]
    private string levelTargetsPopup = "LevelTargets/pc_LevelTargetsPopup";

    public IEnumerator Start ()
    {
        if (!DebugModel.ShowDebugUI)
            Destroy(gameObject);
        yield break;
    }

    private void TryStartLvl(string lvlTitle)
    {
        AbstractGEManager geManager = (AbstractGEManager)ComponentProvider.GetProviderComponent(typeof(AbstractGEManager));

        var lvlModels = geManager.getModelManager().getModels(typeof(LvlModel));
        LvlModel lvlModel = null;
        // Searches from the end, so when names repeat, the last matching model in the list is
        // chosen.
        for (int i = lvlModels.Count - 1; i >= 0; i--)
        {
            var itemModel = lvlModels[i] as LvlModel;
            if (itemModel.Name == lvlTitle)
            {
                lvlModel = itemModel;
                break;
            }
        }
        if (lvlModel == null)
        {
            Debug.LogError("LVL not found");
            return;
        }
        
        // Setup runs in the open callback, and the popup waits for that level before finishing its
        // start.
        PopupManager.Instance.OpenPopup(levelTargetsPopup, popup =>
        {
            CatsLevelTargetsPopup p = (CatsLevelTargetsPopup)popup;
            p.Setup(lvlModel);
        });
    }

    public void StartLvl()
    { 
        TryStartLvl(lvlTitleInput.value);
    }
}
