/*
 * A serializable grid tile holding its grid coordinates, a cached world position and a count of
 * objects placed on it. A short release on the tile asks the idle manager to interrupt the main
 * character. When it succeeds, the field controller's go-to handler runs, and the interrupt
 * callback commits a move-to-tile action sequence and sends an Idle.GoTo game event. Start and
 * completion callbacks mark the character busy and then free, and completion requests a save. All
 * tiles share one field controller, which SetIsoFieldController must supply before any tap or
 * commit.
 */
using UnityEngine;
using System;
using Assets.Modules.utils.singletone;
using UnityUtils.GameEventModule;

namespace Assets.Scripts.Lobby
{
/// <summary>
/// Класс Тайла (квадрата поля, на котором расположены картинки). Обладает конечным числом соседей.
/// </summary>
[Serializable]
public class TileLight
{
	/// <summary>
	/// Shared by every tile and null until SetIsoFieldController runs. OnReleaseShort and
	/// CommitActionSequence dereference it without a check.
	/// </summary>
	protected static IsoFieldController isoFieldController;

	///Изначальные координаты тайла
	public int x, y;

	/// <summary>
	/// Placement count: AddLock raises it, ReleaseLock lowers it, and AnythingPlaced is true while
	/// it is above zero.
	/// </summary>
	int _PlaceObjectCount = 0;

	private bool isAlive;

	[SerializeField]
	private Vector3 cachedTransformPosition;
	[SerializeField]
	private bool mustBeInRoute = false;

	public TileLight(int x, int y, Vector3 pos)
	{
		this.x = x;
		this.y = y;
		this.cachedTransformPosition = pos;
		this.mustBeInRoute = false;
	}

	public static void SetIsoFieldController(IsoFieldController isoFieldController) {
		TileLight.isoFieldController = isoFieldController;
	}

	public bool AnythingPlaced => _PlaceObjectCount > 0;

    public void AddLock()
    {
        _PlaceObjectCount++;
    }

    public void ReleaseLock()
    {
        // Keeps the count from going negative when releases outnumber locks, e.g. one lock then
        // two releases leaves 0.
        if (_PlaceObjectCount > 0)
        {
            _PlaceObjectCount--;
        }
    }

    public float IsoPositionX => x;
    public float IsoPositionY => y;
    public Vector2 IsoPositionXY => new Vector2(x, y);
	public Vector3 PseudoTransformPosition => cachedTransformPosition;
    public Vector3 Size => Vector3.one;
    public bool MustBeInRoute => mustBeInRoute;

    /// <summary>
    /// Fetched from the scene provider on every access, so it is null whenever no idle manager is
    /// registered.
    /// </summary>
    protected static IsoIdleManager IdleManager => SceneComponentProvider.GetComponent(typeof(IsoIdleManager)) as IsoIdleManager;

    public void OnReleaseShort()
    {
        if (IdleManager == null) return;

        // OnIdleInterrupted is handed over as the callback that runs once the current idle is
        // interrupted.
        if (IdleManager.TryInterrupt(IdleManager.mainCharacterName, OnIdleInterrupted))
        {
            isoFieldController.OnGoToClick(x, y);
        }
    }

    private void OnIdleInterrupted()
    {
        CommitActionSequence(IsoActionSequence.CreateMoveToTileActionSequence(IdleManager.mainCharacterName, x, y), OnMoveStarted, OnMoveCompleted);
        SendGoToEvent(x, y, IdleManager.mainCharacterName);
    }

    public static void CommitActionSequence(IsoActionSequence actionSequence, Action<IsoAlive, IsoActionSequence> onStartCallback, Action<IsoAlive, IsoActionSequence> onCompleteCallback)
    {
        // The performer is found by name. If it is absent or not an IsoAlive, the completion
        // callback gets null and the start callback never runs.
        var alive = isoFieldController.GetIsoFieldObjectByName(actionSequence.performerName) as IsoAlive;
        if (alive == null)
        {
            DebugConsole.Log("Cant find isoAlive for isoActionSequence\nIsoAlive name: " + actionSequence.performerName + " | actionSequenceName: " + actionSequence.sequenceName);
            onCompleteCallback?.Invoke(null, actionSequence);
            return;
        }

        alive.DoActionSequence(actionSequence, onStartCallback, onCompleteCallback);
    }

    private void OnMoveStarted(IsoAlive isoAlive, IsoActionSequence isoActionSequence)
    {
        IdleManager.MarkBusy(isoAlive.Name);
    }

    private void OnMoveCompleted(IsoAlive isoAlive, IsoActionSequence isoActionSequence)
    {
        // Null arrives when CommitActionSequence could not find the performer.
        if (isoAlive == null)
        {
            return;
        }

        if (IdleManager != null)
        {
            IdleManager.MarkFree(isoAlive.Name);
        }

        //Здесь запрос сохранения
        if (IsoSaveManager.Instance != null)
        {
            IsoSaveManager.Instance.RequestObjectSaving(isoAlive);
        }
    }

    private static void SendGoToEvent(int x, int y, string characterName)
    {
        // The event carries the character and the target tile. Its id comes from registering the
        // name Idle.GoTo.
        var gameEventManager = (GameEventManager)ComponentProvider.GetProviderComponent(typeof(GameEventManager));
        var args = new GameEventsArgs();
        args.SetArg("Type", "IsoActionEvent");
        args.SetArg("IsoActionEventType", "Idle");
        args.SetArg("IdleEventType", "GoTo");
        args.SetArg("Character", characterName);
        args.SetArg("X", x);
        args.SetArg("Y", y);
        gameEventManager.Notify(gameEventManager.RegisterGameEvent($"Idle.GoTo"), args, false);
    }
}
}
