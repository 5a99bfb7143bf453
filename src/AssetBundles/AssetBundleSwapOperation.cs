/*
 * Pairs a completed download request with the name of the bundle it fetched.
 */
using UnityEngine.Networking;

namespace AssetBundles {
	public class AssetBundleSwapOperation {
		public UnityWebRequest request;
		public string bundleName;
	}
}
