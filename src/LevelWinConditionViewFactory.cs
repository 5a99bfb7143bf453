using Assets.Modules.utils.singletone;
using Assets.scripts.inGame;
using Assets.scripts.inGame.InGameCycleController;
using Assets.scripts.lobby.popups.winConditionsViewFactory;
using InGame;
using UnityEngine;

/// <summary>
/// Puts the views of the required win conditions of the current level under a parent, made by one
/// of the shared factories of the scene's WinConditionViewFactoryManager. The current level is the
/// one set here, else the one being played; a level being played shows its live conditions.
/// </summary>
public class LevelWinConditionViewFactory : MonoBehaviour
{
    protected WinConditionViewFactoryController wcViewFactory;

    public LvlModel CurrentLevel { get; set; }

    protected WinConditionViewFactoryManager WinConditionViewFactoryManager
    {
        get { return (WinConditionViewFactoryManager)SceneComponentProvider.GetComponent(typeof(WinConditionViewFactoryManager)); }
    }

    protected virtual void CacheWcViewFactoru()
    {
        wcViewFactory = WinConditionViewFactoryManager.preloseFactory;
    }

    public void CreateWinConditionViews(Transform parent)
    {
        if (wcViewFactory == null && WinConditionViewFactoryManager != null)
        {
            CacheWcViewFactoru();
        }
        if (wcViewFactory == null)
        {
            return;
        }

        var inGameCycleController = (AbstractInGameCycleController)SceneComponentProvider.GetComponent(typeof(BaseInGameCycleController));
        if (inGameCycleController != null && inGameCycleController.CurrentLvl != null
            && (CurrentLevel == null || CurrentLevel == inGameCycleController.CurrentLvl))
        {
            foreach (WinCondition winCondition in inGameCycleController.CurrentWinConditions)
            {
                if (winCondition.winConditionModel.Required)
                {
                    wcViewFactory.createWinConditionView(winCondition, parent);
                }
            }
            return;
        }

        LvlModel lvl = CurrentLevel != null ? CurrentLevel : LobbyToInGamePasser.getInstance().Targetlvl;
        if (lvl == null || lvl.InGame == null)
        {
            return;
        }
        foreach (WinConditionModel model in lvl.InGame.WinConditionModels)
        {
            if (model.Required)
            {
                wcViewFactory.createWinConditionView(model, parent);
            }
        }
    }
}
