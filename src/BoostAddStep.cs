/*
 * Adds moves to the step resource when the booster effect signals it is ready. The effect is
 * spawned at the centre of the main camera's viewport.
 */
using UnityEngine;

public class BoostAddStep : IngameRestoreBoost {

    /// <summary>
    /// Returns the first InGameResourceStep among the current resources, or null when there is no
    /// cycle controller or no such resource.
    /// </summary>
    override protected InGameResource inGameResource {
        get {
            if (inGameCycleController == null) {
                return null;
            }

            foreach (InGameResource resource in inGameCycleController.CurrentInGameResources) {
                if (resource is InGameResourceStep) {
                    return (InGameResourceStep)resource;
                }
            }
            return null;
        }
    }

    override protected GameObject InstantiateFxPrefab() {
        GameObject fx = Instantiate(usingFxPrefab).gameObject;
        // Viewport (0.5, 0.5) is the screen centre; the last argument is the depth used by the
        // perspective conversion.
        fx.transform.position = Camera.main.ViewportToWorldPointForPerspectiveCamera(new Vector3(0.5f, 0.5f), 0);
        return fx;
    }

    override protected void OnReadyToModifyAmount() {
        if (inGameResource != null) {
            inGameResource.ModifyAmount(addAmount);
        }
        // The action completes even when no step resource exists. The handler then removes itself
        // from ReadyToAddMove, so it runs at most once.
        onActionComplete();
        if (boosterFx != null) {
            boosterFx.ReadyToAddMove -= OnReadyToModifyAmount;
        }
    }
}
