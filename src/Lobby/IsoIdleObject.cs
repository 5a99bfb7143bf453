/*
 * On a short click, asks the idle manager to start an idle. On Awake, only an object with an idle
 * container initializes it and registers with the field controller.
 */
using Assets.Scripts.Lobby;

namespace Lobby {
	public class IsoIdleObject : BaseIsoFieldObject {
		public DynamicIdleContainer idleContainer;

		public override bool IsInteractableByClick => true;
		public override bool IsInteractableByHold => false;
		public virtual bool IsInteractableByIdle => true;

		public override void OnReleaseShort() {
			IdleManager.TryStartIdleOnUserClick(this);
		}

		protected virtual void Awake() {
			OnAwake();
		}

		protected virtual void OnAwake() {
			if (idleContainer != null) {
				idleContainer.Init();
				IsoFieldController.Instance.RegisterIdleObject(this);
			}
		}
	}
}
