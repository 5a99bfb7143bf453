/*
 * Holds a list of win condition view factories and builds a view for a model under a given parent
 * Transform.
 */
using System.Collections.Generic;
using Assets.scripts.inGame;
using UnityEngine;

namespace Assets.scripts.lobby.popups.winConditionsViewFactory
{
    public interface IWinConditionViewFactoryController
    {
        List<WinConditionViewFactory> WinConditionViewFactories { get; }
        WinConditionView createWinConditionView(WinConditionModel wcModel, Transform parent);
    }
}
