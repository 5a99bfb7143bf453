/*
 * Removes this component, not its GameObject, once the shuffle in-game cycle controller reports a
 * win. It subscribes in Start and unsubscribes on the first result change or on destroy.
 */
using Assets.Modules.utils.singletone;
using Assets.scripts.inGame.InGameCycleController;
using UnityEngine;

public class Coin : MonoBehaviour
{
    /// <summary>
    /// Each read does a fresh scene lookup.
    /// </summary>
    protected BaseInGameCycleController IngameCycleController
    {
        get { return (ShuffleInGameCycleController)SceneComponentProvider.GetComponent(typeof(ShuffleInGameCycleController)); }
    }

    void Start()
    {
        if (IngameCycleController != null)
        {
            IngameCycleController.CurrentGameResultChangeEventHandler += OnGameResultChange;
        }
    }

    void OnGameResultChange(AbstractInGameCycleController.GameResult prevState, AbstractInGameCycleController.GameResult currentState)
    {
        // Unsubscribing on any change means only the first change is handled, so a first change
        // that is not a win leaves the coin in place.
        IngameCycleController.CurrentGameResultChangeEventHandler -= OnGameResultChange;

        if (currentState == AbstractInGameCycleController.GameResult.win && this != null)
        {
            Destroy(this);
        }
    }

    void OnDestroy()
    {
        if (IngameCycleController != null)
        {
            IngameCycleController.CurrentGameResultChangeEventHandler -= OnGameResultChange;
        }
    }
}
