using System;
using UnityEngine;

///	<summary>
///	Общий интерфейс доступа к средствам игрового редактора.
///	</summary>
public abstract class AbstractGEManager : MonoBehaviour {

	#region loading events

	/// <summary>
	/// Описывает аргументы события обработки состояния загрузки.
	/// </summary>
	public class LoadingEventArgs : EventArgs {

		public enum LoadingState {
			inProgress,
			complete,
			failed
		}
		public LoadingEventArgs() {}

		/// <summary>
		/// BaseGEManager sets lastErrorMsg only with failed and never sets progress.
		/// </summary>
		public LoadingState state { get; set; }
		public float progress { get; set; }
		public string lastErrorMsg { get; set; }
	}

	/// <summary>
	/// BaseGEManager raises only complete, after both models and user data have loaded, or failed,
	/// carrying the error of whichever stage failed.
	/// </summary>
	public abstract event EventHandler<LoadingEventArgs> loadingEventHandler;

	///	<summary>
	///	Объект типа AbstractGEUserDataManager для управления пользовательскими данными игрового редактора. Этот объект меняется
	///	при каждой очередной успешной загрузке пользовательских данных.
	///	</summary>
	public abstract event Action<AbstractGEManager,AbstractGEUserDataManager> setUserDataManagerEventHandler;

	#endregion loading events
	
	public abstract void init();

	/// <summary>
	/// Returns at once; the outcome arrives through loadingEventHandler.
	/// </summary>
	public abstract void beginLoad();
	
	
	public abstract void setModelManager(AbstractGEModelManager modelManager);
	public abstract void       setUserDataManager(AbstractGEUserDataManager userDataManager);
	
	public abstract AbstractGEModelManager   getModelManager();
	public abstract AbstractGEUserDataManager getUserDataManager();
}
