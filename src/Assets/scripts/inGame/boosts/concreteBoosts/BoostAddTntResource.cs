/*
 * Points the restore boost at the first TNT resource among the cycle controller's current in-game
 * resources, or at null when there is none.
 */
using UnityEngine;
using Assets.Scripts.inGame.inGameResource;

namespace Assets.Scripts.inGame.boosts.concreteBoosts {
    public class BoostAddTntResource : IngameRestoreBoost {
        override protected InGameResource inGameResource {
        get {
               foreach (InGameResource resource in inGameCycleController.CurrentInGameResources) {
                    TNTInGameResource tntresource = resource as TNTInGameResource;
                    if (tntresource != null)
                    {
                       return tntresource;
                    }
                }
               return null;
            }
        }
    }
}
