namespace PixelCrushers.DialogueSystem.SequencerCommands
{
    using System;
    using System.Collections;
    using AssetBundles;
    using Assets.Modules.utils;
    using Assets.Modules.utils.singletone;
    using Assets.Scripts.Lobby;
    using UnityEngine;

    /// <summary>
    /// OneShotAnimSpawn(animName, customName): spawns a one-shot animation that the other
    /// OneShotAnim commands then find by customName (animName when it is not given), and stops
    /// once the animation reports that it has spawned.
    /// </summary>
    public class SequencerCommandOneShotAnimSpawn : SequencerCommand
    {
        /// <summary>
        /// Names the bundle of each animation, as SpineAnimsDescr does for the Spine animations.
        /// </summary>
        private const string RESOURCE_NAME = "OneShotAnimsDescr";

        /// <summary>
        /// The prefab's path is this folder plus the animation name plus ".prefab".
        /// </summary>
        public const string ANIM_FOLDER = "Assets/_iso_common/OneShotAnims/";

        private static LoadableObjectsDescription bundleDictionary;

        public SequencerCommandOneShotAnimSpawn()
        {
        }

        public void Start()
        {
            var animName = GetParameter(0);
            var customName = GetParameter(1, animName);
            LoadAnimObject(animName, loaded =>
            {
                var prefab = loaded as GameObject;
                var anim = (prefab != null) ? Instantiate(prefab).GetComponent<OneShotAnim>() : null;
                if (anim == null)
                {
                    SendErrorLog("Failed to spawn oneShotAnim " + animName);
                    Stop();
                    return;
                }
                anim.Init(customName, Stop);
            });
        }

        /// <summary>
        /// Gives the animation's prefab to onLoaded, or null when it cannot be loaded. A loaded
        /// prefab stays in OneShotAnim.loadedObjects, so later spawns take it from there.
        /// </summary>
        public static void LoadAnimObject(string animName, Action<object> onLoaded)
        {
            object loaded;
            if (OneShotAnim.loadedObjects.TryGetValue(animName, out loaded) && loaded != null)
            {
                onLoaded(loaded);
                return;
            }

            if (bundleDictionary == null)
            {
                bundleDictionary = LoadableObjectsDescription.Load(RESOURCE_NAME);
            }
            CoroutineRunner.Instance.RunCoroutine(LoadCoroutine(animName, bundleDictionary.GetBundle(animName), onLoaded));
        }

        private static IEnumerator LoadCoroutine(string animName, string bundleName, Action<object> onLoaded)
        {
            // An animation the description does not list has no bundle to come from.
            if (bundleName == null)
            {
                onLoaded(null);
                yield break;
            }

            var loading = new CoroutineWithData(CoroutineRunner.Instance,
                Singleton<CommonAssetBundleManager>.Instance.LoadAssetFromBundleAsync(bundleName, ANIM_FOLDER + animName + ".prefab"));
            yield return loading.coroutine;

            var prefab = loading.result as GameObject;
            if (prefab != null)
            {
                OneShotAnim.loadedObjects[animName] = prefab;
            }
            onLoaded(prefab);
        }
    }
}
