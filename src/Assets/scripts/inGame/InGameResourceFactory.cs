/*
 * Creates an in-game resource view by instantiating a prefab under a configured parent and binding
 * the given model to it; subclasses can override creation.
 */
using UnityEngine;

namespace Assets.scripts.inGame {

	public class InGameResourceFactory : MonoBehaviour {

		/// <summary>
		/// Set only in the inspector and exposed read-only through InGameResourceType.
		/// </summary>
		[SerializeField]string _inGameResourceType;
		
		[SerializeField]
		public GameObject _inGameResourcePrefab;
		
		[SerializeField]
		public Transform _inGameResourceParent;

		public string InGameResourceType {
			get { return _inGameResourceType; }
		}

		/// <summary>
		/// The model is bound before positioning. The prefab's own position is copied into the
		/// child's local position, so the offset stored on the prefab is kept relative to the
		/// parent.
		/// </summary>
		public virtual InGameResource createInGameResource(InGameResourceModel inGameResourceModel) {
			InGameResource inGameResource = NGUITools.AddChild(_inGameResourceParent.gameObject, _inGameResourcePrefab).GetComponent<InGameResource>();
			inGameResource.setInGameResorceModel(inGameResourceModel);
			inGameResource.transform.localPosition = _inGameResourcePrefab.transform.position;
			return inGameResource;
		}
	}
}
