/*
 * Maps win condition type strings to view factories and creates views through them. The map is
 * built from _wcViewFactories on first use, keyed by each factory's winConditionViewType.
 */
using System.Collections.Generic;
using Assets.scripts.inGame;
using UnityEngine;

namespace Assets.scripts.lobby.popups.winConditionsViewFactory {
  public class WinConditionViewFactoryController : MonoBehaviour, IWinConditionViewFactoryController {

    public List<WinConditionViewFactory> _wcViewFactories;
    private Dictionary<string, WinConditionViewFactory> _wcFactoryMap;

    public List<WinConditionViewFactory> WinConditionViewFactories {
      get { return _wcViewFactories; }
    }

    /// <summary>
    /// Built once on first access; factories added to the list later are not seen, and two
    /// factories with the same type make Dictionary.Add throw.
    /// </summary>
    private Dictionary<string, WinConditionViewFactory> wcFactoryMap {
      get {
        if (_wcFactoryMap == null) {
          _wcFactoryMap = new Dictionary<string, WinConditionViewFactory>();
          _wcViewFactories.ForEach(rFactory => {
                                               _wcFactoryMap.Add(rFactory.winConditionViewType, rFactory);
                                      });
        }
        return _wcFactoryMap;
      }
    }

    /// <summary>
    /// Returns null and logs an error when no factory is registered for the model's Type.
    /// </summary>
    public WinConditionView createWinConditionView(WinConditionModel wcModel, Transform parent) {
      WinConditionViewFactory factory;
      if (wcFactoryMap.TryGetValue(wcModel.Type, out factory) == false) {
        Debug.LogError(string.Format("wcFactoryMap has not {0}!", wcModel.Type));
        return null;
      }
      WinConditionView wcView = factory.CreateWinConditionView(wcModel, parent);
      return wcView;
    }

    /// <summary>
    /// Also binds the runtime condition to the view, but only when a view was created.
    /// </summary>
    public WinConditionView createWinConditionView(WinCondition wc, Transform parent) {
      WinConditionView wcView = createWinConditionView(wc.winConditionModel, parent);
      if (wcView != null) {
        wcView.SetWinCondition(wc);
      }
      return wcView;
    }
  }
}
