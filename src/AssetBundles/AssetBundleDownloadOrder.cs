/*
 * Holds the ordered list of bundle names that the downloader fetches.
 */
using UnityEngine;

namespace AssetBundles {
	public class AssetBundleDownloadOrder : ScriptableObject {
		public const string ASSET_PATH = "Assets/_Project/PirateCats/AssetBundleDownloadOrder.asset";

		public string[] assetBundles;	
	}
}
