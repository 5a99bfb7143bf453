/*
 * Chooses which shared win-condition view factory this level view uses, based on the factoryType
 * value set on the component.
 */
using Assets.scripts.JewelBay.Components;
using Assets.scripts.JewelBay.lobby.Controls.Buttons;
using Assets.scripts.lobby.popups.winConditionsViewFactory;
using UnityEngine;
using Assets.Modules.PopupManager;

public class CatsLevelWinConditionViewFactory : LevelWinConditionViewFactory
{
    public enum FactoryType
    {
        Regular,
        Lose,
        StartBlob,
    }

    public FactoryType factoryType;

    /// <summary>
    /// Maps factoryType to a static factory on WinConditionViewFactoryManager, so Regular gives
    /// preloseFactory. An unknown value logs an error and leaves wcViewFactory as it was.
    /// </summary>
    protected override void CacheWcViewFactoru()
    {
        switch (factoryType)
        {
            case FactoryType.Lose:
                wcViewFactory = WinConditionViewFactoryManager.loseFactory;
                break;
            case FactoryType.StartBlob:
                wcViewFactory = WinConditionViewFactoryManager.targetsBlobFactory;
                break;
            case FactoryType.Regular:
                wcViewFactory = WinConditionViewFactoryManager.preloseFactory;
                break;
            default:
                Debug.LogError("Unknown FactoryType");
                break;
        }
    }
}
