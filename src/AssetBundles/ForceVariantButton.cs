/*
 * A debug-only button that sets its variant on both the manager and the chooser. It destroys
 * itself when the debug UI is hidden.
 */
using UnityEngine;

namespace AssetBundles {
	public class ForceVariantButton : MonoBehaviour {
		[SerializeField]
		private string variant;
		
		
		
		public void Start() {
			if (!DebugModel.ShowDebugUI) {
				Destroy(this.gameObject);
			}
		}

		public void Click() {
			CommonAssetBundleManager.Instance.ActiveVariant = this.variant;
			AssetBundleChooser.Instance.ChosenVariant = this.variant;
		}
	}

}
