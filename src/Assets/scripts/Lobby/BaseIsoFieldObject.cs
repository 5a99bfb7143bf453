/*
 * Abstract base for iso field objects: subclasses declare whether clicks or holds can interact and
 * override the press, hold and release hooks they need. One static field controller, shared by
 * every subclass, lets CommitActionSequence find a sequence's performer by name.
 */
using System;
using Assets.Modules.utils.singletone;
using Lobby;

namespace Assets.Scripts.Lobby {
	public abstract class BaseIsoFieldObject : UnityEngine.MonoBehaviour {
		/// <summary>
		/// Shared by all instances; SetIsoFieldController must run before CommitActionSequence,
		/// which dereferences it.
		/// </summary>
		protected static IsoFieldController isoFieldController;

		protected static IsoIdleManager IdleManager => SceneComponentProvider.GetComponent(typeof(IsoIdleManager)) as IsoIdleManager;

		[UnityEngine.HideInInspector]
		public IsoTools.IsoObject isoObject;
		
		public static void SetIsoFieldController(IsoFieldController controller) {
			isoFieldController = controller;
		}
		
		public abstract bool IsInteractableByClick { get; }
        public abstract bool IsInteractableByHold { get; }

        public virtual void OnPress() { }
        public virtual void OnHold() { }
        public virtual void OnReleaseShort() { }
        public virtual void OnReleaseLong() { }

        public static void CommitActionSequence(IsoActionSequence actionSequence, Action<IsoAlive, IsoActionSequence> onStartCallback, Action<IsoAlive, IsoActionSequence> onCompleteCallback) {
	        IsoAlive isoAlive = isoFieldController.GetIsoFieldObjectByName(actionSequence.performerName) as IsoAlive;
	        // A missing performer, or one that is not an IsoAlive, still gets the completion
	        // callback with a null performer; the start callback is not invoked on this path.
	        if (isoAlive == null) {
		        DebugConsole.Log(
			        "Cant find isoAlive for isoActionSequence" +
			        "\nIsoAlive name: " + actionSequence.performerName +
			        " | actionSequenceName: " + actionSequence.sequenceName);
		        onCompleteCallback?.Invoke(null, actionSequence);
		        return;
	        }
			
	        isoAlive.DoActionSequence(actionSequence, onStartCallback, onCompleteCallback);
        }
        
        protected virtual void Reset() {
	        isoObject = GetComponent<IsoTools.IsoObject>();
        }
    }
}
