/*
 * Chooses the win condition factory whose type matches the model and lets it build the condition.
 * Types listed in exceptWinConditions return null quietly; any other unmatched type logs an error
 * and returns null.
 */
using System;
using System.Collections.Generic;
using Assets.scripts.inGame.blockOnFieldViews.winConditions;
using UnityEngine;

namespace Assets.scripts.inGame.InGameCycleController {
    public class WinConditionFactoryController : MonoBehaviour {
        [SerializeField]
        private List<WinConditionFactory> wcFactories;
        [SerializeField]
        private List<String> exceptWinConditions;

        public WinCondition CreateWinCondition(WinConditionModel wcModel) {
            // Scans from the end, so when two factories share a type the later one in the list is
            // used.
            for(int i = wcFactories.Count - 1; i >= 0; i--) {
                WinConditionFactory _wcFactory = wcFactories[i];
                if(_wcFactory.WinConditionType != wcModel.Type) {
                    continue;
                }
                return _wcFactory.CreateWinCondition(wcModel);
            }
            for(int i = exceptWinConditions.Count - 1; i >= 0; i--) {
                if (exceptWinConditions[i] == wcModel.Type) {
                    return null;
                }
            }
            Debug.LogError(String.Format("wcFactoryMap has not {0}!", wcModel.Type));
            return null;
        }
    }
}
