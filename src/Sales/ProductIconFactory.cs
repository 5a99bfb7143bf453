/*
 * Creates offer product icons by loading the prefab named by the product from the res asset bundle
 * and instantiating it under a given parent. An empty name returns null, and so does a failed or
 * non-GameObject load, which is logged first.
 */
using AssetBundles;
using Assets.Modules.utils.singletone;
using UnityEngine;

namespace Sales
{
	public static class ProductIconFactory {

		public const string OFFER_PRODUCT_ICONS_FOLDER = "Assets/_Project/Bundles/Common/OfferIcons";
		public const string OFFER_PRODUCT_ICONS_ASSETBUNDLE = "res";

        public static GameObject CreateIcon(OfferProduct offerProduct, Transform parent)
        {
            if (string.IsNullOrEmpty(offerProduct.iconPrefabName))
                return null;

			var iconPrefab = LoadIcon(offerProduct.iconPrefabName);
			if (iconPrefab == null)
			{
				return null;
			}
            var newGo = GameObject.Instantiate(iconPrefab, parent);
			// Resetting the local transform places the icon at the parent's origin with the
			// parent's rotation and scale.
			newGo.transform.localPosition = Vector3.zero;
			newGo.transform.localRotation = Quaternion.identity;
			newGo.transform.localScale = Vector3.one;
            return newGo;
        }


		private static GameObject LoadIcon(string prefabName)
		{
			// For an iconPrefabName of gem, the path is
			// Assets/_Project/Bundles/Common/OfferIcons/gem.prefab.
			string path 		 = OFFER_PRODUCT_ICONS_FOLDER + "/" + prefabName + ".prefab";
			UnityEngine.Object go = CommonAssetBundleManager.Instance.LoadAssetFromBundle (OFFER_PRODUCT_ICONS_ASSETBUNDLE, path);
			if (go == null || !(go is GameObject))
			{
				DebugConsole.Log ("Failed to load offer icon " + path + " from bundle " + OFFER_PRODUCT_ICONS_ASSETBUNDLE);
				return null;
			}

			return go as GameObject;
		}
    }
}
