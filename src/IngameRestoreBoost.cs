/*
 * Base for boosts that add to an in-game resource when activated. Without a StartMovesBoostFx on
 * the using effect, activate adds all of addAmount at once and completes. With one, it adds
 * addStep on each ReadyToAddMove callback until the total is reached. When there is no resource,
 * the boost breaks itself. BoostUsingDuration grows to at least the effect's arrow flight time.
 */
using Assets.scripts.inGame.InGameCycleController;
using Assets.Modules.utils.singletone;

using UnityEngine;

public abstract class IngameRestoreBoost : Boost {

    [Header("IngameResoreBoost fields")]
    [Tooltip("Сколько будет восстановлено всего")]
    public int addAmount;
    [Tooltip("Сколько будет восстановлено за один тик")]
    public int addStep;

    public bool depleteResourceOnUse = true;
    protected int addedAmount;
    protected StartMovesBoostFx boosterFx;

    /// <summary>
    /// Looked up in the scene on every read and cast to ShuffleInGameCycleController.
    /// </summary>
    protected AbstractInGameCycleController inGameCycleController {
        get {
            return (ShuffleInGameCycleController)SceneComponentProvider.GetComponent(typeof(ShuffleInGameCycleController));
        }
    }

    /// <summary>
    /// Uses the longer of the base duration and the effect's arrowFlyDuration; it falls back to the
    /// base duration when there is no effect.
    /// </summary>
    public override float BoostUsingDuration {
        get {
            return Mathf.Max(base.BoostUsingDuration, StartMovesBoostFxDuration);
        }
    } 

    protected float StartMovesBoostFxDuration {
        get {
            if (boosterFx == null) {
                return 0;
            }
            return boosterFx.arrowFlyDuration;
    }
    }

    abstract protected InGameResource inGameResource {
        get;
    }

    public override void activate() {
        base.activate();
        if (inGameResource != null) {
            onUsing();//без перехода в ожидание когда анимация закончится буст будет дефолтным
            if (usingFxObject != null) {
                boosterFx = usingFxObject.GetComponent<StartMovesBoostFx>();
                if (boosterFx != null) {
                    // Reset before subscribing, so a reused boost counts from zero.
                    addedAmount = 0;
                    boosterFx.ReadyToAddMove += OnReadyToModifyAmount;
                }
                else {
                    inGameResource.ModifyAmount(addAmount);
                    onActionComplete(); //бустер без эффектов - перед началом игры
                }
            }
            else {
                inGameResource.ModifyAmount(addAmount);
                onActionComplete(); //бустер без эффектов - перед началом игры
            }
        }
        else {
            breakeSelf();
        }
    }

    /// <summary>
    /// Each tick adds addStep, and once addAmount has been added the boost completes and unsubscribes. The
    /// total is addAmount: 6 in steps of 2 takes 3 ticks.
    /// </summary>
    protected virtual void OnReadyToModifyAmount() {
        // Min trims the last tick. With addAmount 5 and addStep 2, the ticks add 2, 2 and 1.
        int step = Mathf.Min(addStep, addAmount - addedAmount);
        if (inGameResource != null) {
            inGameResource.ModifyAmount(step);
        }
        addedAmount += step;
        // Unsubscribes once the total is reached, so later ticks leave this boost alone.
        if (addedAmount >= addAmount) {
            onActionComplete();
            if (boosterFx != null) {
                boosterFx.ReadyToAddMove -= OnReadyToModifyAmount;
            }
        }
    }

}
