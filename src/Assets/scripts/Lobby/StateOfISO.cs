/*
 * Serializable data for one visual state of a lobby iso object, plus the runtime loading of its
 * prefab. Load loads the prefab straight away if its asset bundle is already present. Otherwise a
 * coroutine requests the bundle and polls until it arrives. OnPrefabLoaded then instantiates the
 * prefab and records its view, renderer and local position. isLoaded depends only on
 * spriteRenderer, so it stays false while a load is pending. Unload destroys the instance and
 * clears those fields.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using AssetBundles;
using Assets.Modules.utils;
using Assets.Modules.utils.singletone;
using UnityEngine;

namespace Assets.Scripts.Lobby
{

    [Serializable]
    public class StateOfISO
    {
        public string name;
        public Sprite sprite;
        public bool occupyTiles = true;
        public bool isInteractableByClick = false;
        public bool isInteractableByHold = false;
        public bool isSelectableByPlayer = false;
        public bool isDrawing = true;
        public bool isInteractableByIdle = false;
        public float buildSeconds = 0f;
        public string oneShotAnimName = String.Empty;
        public IsoBuildingObjectFactory.BuildType buildingType = IsoBuildingObjectFactory.BuildType.crossAlpha;
        public IsoBuildingObjectFactory.BuildType customizeType = IsoBuildingObjectFactory.BuildType.crossAlpha;
        public float customizeDuration = -1f;
        public IsoBuildingObjectFactory.BuildType firstCustomizeType = IsoBuildingObjectFactory.BuildType.crossAlpha;
        public float firstCustomizeDuration = -1f;
        public IsoBuildingObjectFactory.BuildType finishCustomizeType;
        public float finishCustomizeDuration = -1f;
        public int cost = 0;
        public int rushCost = 0;
        public string descriptionTag;
        public int notificationId = -1;
        [NonSerialized]
        public SpriteRenderer spriteRenderer;
        public Texture previewTexture;
        public float stateRadius = float.MaxValue;

        public Vector3 customIsoObjectSize = Vector3.zero;
        public Vector3 customIsoObjectPosition = Vector3.zero;

        public string statePrefabPath;
        public string assetBundleName;

        /// <summary>
        /// These NonSerialized fields exist only at runtime and are filled by OnPrefabLoaded, or by
        /// SetColor for the view.
        /// </summary>
        [NonSerialized]
        public IsoStaticStateView view;
        [NonSerialized]
        public bool alreadyBought;
        [NonSerialized]
        public Vector3 defaultLocalPos = new Vector3(0,0,0);

        public bool isLoaded
        {
            get { return spriteRenderer != null; }
        }

        /// <summary>
        /// This is true only when a prefab path is set. It says nothing about whether the prefab
        /// has been loaded.
        /// </summary>
        public bool isInitialized
        {
            get { return !string.IsNullOrEmpty(statePrefabPath); }
        }

        /// <summary>
        /// When not loaded, the prefab asset is fetched through the shared bundle manager and the
        /// sprite is read from its IsoStaticStateView's main renderer. Each failure is logged and
        /// returns null.
        /// </summary>
        public Sprite MainSprite
        {
            get 
            {
                if (isLoaded)
                    return spriteRenderer.sprite;

                GameObject go =
                    CommonAssetBundleManager.Instance.LoadAssetFromBundle(assetBundleName.ToLower(), statePrefabPath,
                        null) as GameObject;

                if (go == null)
                {
                    DebugConsole.Log("Failed to load asset, assetBundle: " + assetBundleName + " path: " + statePrefabPath);
                    return null;
                }

                var _view = go.GetComponentInChildren<IsoStaticStateView>();
                if (_view == null)
                {
                    DebugConsole.Log("Failed to get stateView, assetBundle: " + assetBundleName + " path: " + go);
                    return null;
                }

                return _view.mainRenderer.sprite;
            }
        }

        public void CheckForSprite()
        {
            
        }

        /// <summary>
        /// Load returns true on every path, including a pending asynchronous load, so callers must
        /// check isLoaded to know the instance exists.
        /// </summary>
        public bool Load(Transform parent, bool setActiveTrue = true)
        {
            if (spriteRenderer == null)
            {
                var prefab = LoadPrefabFromBundle(assetBundleName, statePrefabPath);

                if (prefab == null)
                {
                    // Reaching this means the bundle isn't loaded yet, so loading continues over
                    // later frames on the shared coroutine runner.
                    CoroutineRunner.Instance.StartCoroutine(DoLoadPrefab(parent, setActiveTrue));
                    return true;
                }

                OnPrefabLoaded(parent, prefab, setActiveTrue);
            }
            else if (view != null)
            {
                // Calling Load on a state that is already loaded only restores the position
                // recorded at instantiation.
                view.transform.localPosition = defaultLocalPos;
            }

            return true;
        }
        public void SetColor(Color color)
        {
            // The view is resolved lazily from the renderer's own GameObject. Without a view the
            // call does nothing.
            if (view == null)
            {
                if (spriteRenderer != null)
                    view = spriteRenderer.GetComponent(typeof(IsoStaticStateView)) as IsoStaticStateView;

                if(view == null)
                    return;
            }
            view.SetColor(color);
        }

        public void Disable()
        {
            if(view != null)
                view.Disable();
        }

        private IEnumerator DoLoadPrefab(Transform parent, bool setActiveTrue)
        {
            // By now Load's synchronous attempt has lowercased assetBundleName. The loop yields
            // one frame at a time until the bundle is available.
            CommonAssetBundleManager.Instance.LoadBundle(assetBundleName);

            while (CommonAssetBundleManager.Instance.GetLoadedBundle(assetBundleName) == null)
                yield return null;

            GameObject statePrefab = LoadPrefabFromBundle(assetBundleName, statePrefabPath);
            if (statePrefab == null)
            {
                Debug.LogErrorFormat("Failed Loading Prefab :: {0} :: FROM BUNDLE :: {1} ::", statePrefabPath, assetBundleName);
                yield break;
            }

            OnPrefabLoaded(parent, statePrefab, setActiveTrue);
        }

        private void OnPrefabLoaded(Transform parent, GameObject statePrefab, bool setActiveTrue)
        {
            GameObject stGO = StateLoader.Instance.InstantiateState(statePrefab, parent);
            // This records the instance's starting local position, which Load later restores.
            defaultLocalPos = stGO.transform.localPosition;
            view = (IsoStaticStateView)stGO.GetComponentInChildren(typeof(IsoStaticStateView));
            if (view != null)
            {
                spriteRenderer = view.mainRenderer;
            }
            else
            {
                // Without a view, the first SpriteRenderer under the instance serves as the
                // renderer.
                spriteRenderer = (SpriteRenderer)stGO.GetComponentInChildren(typeof(SpriteRenderer));
            }

            // When setActiveTrue is false, the instance keeps whatever active state
            // InstantiateState gave it.
            if (setActiveTrue)
            {
                stGO.SetActive(true);   
            }
        }

        private GameObject LoadPrefabFromBundle(string bundleName, string objectName)
        {
            GameObject statePrefab = null;

            // The assetBundleName field is lowercased in place. The lookup and load then use the
            // fields assetBundleName and statePrefabPath.
            assetBundleName = assetBundleName.ToLower();
            AssetBundle bundle = CommonAssetBundleManager.Instance.GetLoadedBundle(assetBundleName);

            if (bundle == null)
                return null;

            statePrefab = bundle.LoadAsset(statePrefabPath, typeof(GameObject)) as GameObject;

            if (statePrefab == null)
            {
                Debug.LogErrorFormat("Trying to Load Not existing object :: {0} :: from bundle :: {1} ::", statePrefabPath, assetBundleName);
                return null;
            }

            return statePrefab;
        }
        public void Unload()
        {
            if (spriteRenderer != null)
            {
                // The view's GameObject is destroyed when present, otherwise the renderer's.
                StateLoader.Instance.DestroyAndUnload(view != null ? view.gameObject : spriteRenderer.gameObject);
                spriteRenderer = null;
                view = null;
            }

            // The serialized sprite field is also cleared, even when nothing was loaded.
            sprite = null;
        }
    }
}
