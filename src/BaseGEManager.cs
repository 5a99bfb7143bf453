/*
 * Runs a two-stage load. beginLoad subscribes to the model manager and calls its load; when that
 * manager reports complete, the same happens for the user data manager. When that stage completes
 * too, the runtime error handler is attached and one complete event is raised on
 * loadingEventHandler. A failed report at either stage detaches that stage's handler and raises
 * failed with the stage's message, while inProgress reports are never forwarded. Both managers
 * must be assigned through the setters before loading starts.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

///	<summary>
///	Base implementation of game editor-related API.
///	</summary>
public class BaseGEManager : AbstractGEManager {
	public BaseGEManager() {}

	/// <summary>
	/// A null manager when beginLoad or ReloadUserData runs throws NullReferenceException at the
	/// first event subscription.
	/// </summary>
	protected AbstractGEModelManager geModelManager;
	protected AbstractGEUserDataManager geUserDataManager;

	public override event EventHandler<AbstractGEManager.LoadingEventArgs> loadingEventHandler;
	public override event Action<AbstractGEManager,AbstractGEUserDataManager> setUserDataManagerEventHandler;

	public override void init() {}

	public override void beginLoad() {
		beginLoadGEModelManager();
	}



	/// <summary>
	/// Only detaches this object's loading handler from the previous model manager, so a load still
	/// running there stops reporting here; the new manager gets a handler only when beginLoad runs,
	/// and no event is raised for this swap.
	/// </summary>
	public override void setModelManager(AbstractGEModelManager modelManager) {
		if (geModelManager != null) {
			geModelManager.loadingEventHandler -= onGEModelManagerLoadingEvent;
		}
		geModelManager = modelManager;
	}

	/// <summary>
	/// The old manager is captured before the field is overwritten, so subscribers to
	/// setUserDataManagerEventHandler receive the replaced instance (null on the first assignment)
	/// and reach the new one through getUserDataManager.
	/// </summary>
	public override void setUserDataManager(AbstractGEUserDataManager userDataManager) {
		var oldUserDataManager = geUserDataManager;
		if (geUserDataManager != null) {
			geUserDataManager.runtimeErrorEventHandler -= onGEUserDataManagerRuntimeErrorEvent;
			geUserDataManager.loadingEventHandler -= onGEUserDataManagerLoadingEvent;
		}
		geUserDataManager = userDataManager;
		if (setUserDataManagerEventHandler != null) {
			setUserDataManagerEventHandler(this, oldUserDataManager);
		}
	}

	public override AbstractGEModelManager getModelManager() {
		return geModelManager;
	}

	public override AbstractGEUserDataManager getUserDataManager() {
		return geUserDataManager;
	}

	#region load game editor

	/// <summary>
	/// The handler is added before load is called, because a load that reports synchronously would
	/// otherwise finish before anyone listens and the chain would never continue.
	/// </summary>
	protected void beginLoadGEModelManager() {
		geModelManager.loadingEventHandler += onGEModelManagerLoadingEvent;
		geModelManager.load();
	}

	protected virtual void beginLoadGEUserDataManager() {
		geUserDataManager.loadingEventHandler += onGEUserDataManagerLoadingEvent;
		geUserDataManager.load();
	}

	/// <summary>
	/// Each terminal state removes this handler first, so a later load of the same manager does not
	/// start the user data stage again; a model failure ends the chain without touching the user
	/// data manager.
	/// </summary>
	private void onGEModelManagerLoadingEvent(object sender, GEModelManagerLoadingEventArgs eArgs) {
		switch (eArgs.state) 
		{
		case GEModelManagerLoadingEventArgs.LoadingState.inProgress:
			break;
		case GEModelManagerLoadingEventArgs.LoadingState.complete:
			geModelManager.loadingEventHandler -= onGEModelManagerLoadingEvent;
			beginLoadGEUserDataManager();
			break;
		case GEModelManagerLoadingEventArgs.LoadingState.failed:
			geModelManager.loadingEventHandler -= onGEModelManagerLoadingEvent;
			onFailureLoading(eArgs.lastErrorMsg);
			break;
		}
	}

	/// <summary>
	/// The runtime error handler is attached only after a successful user data load and is detached
	/// again in setUserDataManager.
	/// </summary>
	private void onGEUserDataManagerLoadingEvent(object sender, GEUserDataManagerLoadingEventArgs eArgs) {
		switch (eArgs.state) 
		{
		case GEUserDataManagerLoadingEventArgs.LoadingState.inProgress:
			break;
		case GEUserDataManagerLoadingEventArgs.LoadingState.complete:
			geUserDataManager.loadingEventHandler -= onGEUserDataManagerLoadingEvent;
			geUserDataManager.runtimeErrorEventHandler += onGEUserDataManagerRuntimeErrorEvent;
			onSuccessLoading();
			break;
		case GEUserDataManagerLoadingEventArgs.LoadingState.failed:
			geUserDataManager.loadingEventHandler -= onGEUserDataManagerLoadingEvent;
			onFailureLoading(eArgs.lastErrorMsg);
			break;
		}
	}

	///	<summary>
	///	Отдельный метод, чтобы дочерние классы могли переопределить поведение (к примеру начать загрузку пользовательских данных
	///	даже если произошла ошибка загрузки игровых объектов).
	///	</summary>
	protected virtual void onFailureLoading(string msgError) {
		if (loadingEventHandler != null) {
			loadingEventHandler(this, new AbstractGEManager.LoadingEventArgs() {
				state = AbstractGEManager.LoadingEventArgs.LoadingState.failed,
				lastErrorMsg = msgError
			});
		}
	}

	///	<summary>
	///	Отдельный метод, чтобы дочерние классы могли переопределить поведение (к примеру начать загрузку пользовательских данных
	///	даже если произошла ошибка загрузки игровых объектов).
	///	</summary>
	protected virtual void onSuccessLoading() {
		if (loadingEventHandler != null) {
			loadingEventHandler (this, new AbstractGEManager.LoadingEventArgs () {
				state = AbstractGEManager.LoadingEventArgs.LoadingState.complete
			});
		}
	}

	private void onGEUserDataManagerRuntimeErrorEvent(object sender, GEUserDataManagerRuntimeErrorEventArgs eArgs) {
		switch(eArgs.level) 
		{
		case GEUserDataManagerRuntimeErrorEventArgs.ErrorLevel.fatalError:
		break;
		case GEUserDataManagerRuntimeErrorEventArgs.ErrorLevel.warning:
		break;
		}
	}

	#endregion

	#region resource names to bonus resource names mapping

	///	<summary>
	///	Метод необходим, чтобы не заигорячивать клиентский код бОнусными ресурсами. Должен возвращать словарь, где ключ - имя 
	///	ресурса, в котором будет храниться текущее состояние, а значение - массив имен бонусных ресурсов, которые также будут
	///	отслеживаться у пользователя (такие ресурсы, как золото, жизни).
	///	</summary>
	protected virtual Dictionary<string,string[]> CreateResourceNamesToBonusResourceNamesMap() {
		// Each resource name maps to a one-element array, e.g. "gold" gives { "bonusGold" };
		// overrides that add entries must keep keys distinct because Dictionary.Add throws
		// ArgumentException on a duplicate key.
		Dictionary<string,string[]> resourceNamesToBonusResourceNames = new Dictionary<string, string[]>();
		resourceNamesToBonusResourceNames.Add("gold", new string[] { "bonusGold" });
		resourceNamesToBonusResourceNames.Add("life", new string[] { "bonusLife" });
		resourceNamesToBonusResourceNames.Add("horn", new string[] { "bonusHorn" });
		resourceNamesToBonusResourceNames.Add("amuletMoves", new string[] { "bonusAmuletMoves" });
		resourceNamesToBonusResourceNames.Add("amuletBomb", new string[] { "bonusAmuletBomb" });
		resourceNamesToBonusResourceNames.Add("boostHammer", new string [] { "bonusBoostHammer" });
		return resourceNamesToBonusResourceNames;
	}

	#endregion resources as bonus resources names

	#region utility methods
	//UTILITY -------------------------------------------------------------------------------------
	
	public virtual void Load(string socialNetworkTag = null) {
		beginLoad();
	}

	/// <summary>
	/// Runs only the user data stage, leaving the model manager as it is, and a successful reload
	/// raises another complete event.
	/// </summary>
	public virtual void ReloadUserData() {
		beginLoadGEUserDataManager();
	}
	
	//---------------------------------------------------------------------------------------------
	#endregion
}
