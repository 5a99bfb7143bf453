/*
 * Loads objects by path from Unity's Resources folders, logging a warning when nothing is found at
 * that path.
 */
using UnityEngine;

namespace Assets.scripts.JewelBay.Controllers
{
    /// <summary>
    /// asset loader
    /// </summary>
    public class AssetLoader : MonoBehaviour
    {
        /// <summary>
        /// load asset
        /// </summary>
        public Object LoadAsset(string assetPath)
        {
            Object asset = Resources.Load(assetPath);

            if (asset == null)
            {
                Debug.LogWarning("asset " + assetPath + " not found!");
            }

            // On a miss this is null, so callers must check it.
            return asset;
        }
    }
}
