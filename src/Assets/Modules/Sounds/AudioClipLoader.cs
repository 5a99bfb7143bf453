/*
 * Loads audio clips inside coroutines, either from Resources or from an asset bundle through the
 * common bundle manager. The loaded clip goes to a success callback; otherwise the failure is
 * logged and the optional failure callback is invoked. The returned enumerators do nothing until
 * the caller runs them as coroutines.
 */
namespace Assets.modules.Sounds
{
    using System;
    using System.Collections;
    using Modules.utils;
    using Modules.utils.singletone;
    using UnityEngine;

    public sealed class AudioClipLoader
    {
        private static readonly YieldInstruction EndOfFrameDelay = new WaitForEndOfFrame();


        public AudioClipLoader()
        {
        }


        public IEnumerator LoadAudioClipAsResourceAsync(string path, Action<AudioClip> loadingSuccess,
                                                        Action loadingFailure)
        {
            // Without a success callback the load is skipped entirely, so no work is done and no
            // failure is reported.
            if (loadingSuccess == null)
                yield break;

            var asyncRes = Resources.LoadAsync(path, typeof(AudioClip));
            // Polls at the end of each frame until Resources finishes, reusing one cached
            // WaitForEndOfFrame rather than allocating a new one on every poll.
            while (!asyncRes.isDone)
                yield return EndOfFrameDelay;

            // A missing path and an asset of some other type both give null here, so both take the
            // failure branch.
            var resAudioClip = asyncRes.asset as AudioClip;
            if (resAudioClip == null)
            {
                DebugConsole.Log(string.Format("Resource file '{0}' could not be located.", path), LogType.Warning);
                loadingFailure?.Invoke();
                
                yield break;
            }

            loadingSuccess(resAudioClip);
        }


        public IEnumerator LoadAudioClipFromBundleAsync(string path, string bundle, Action<AudioClip> loadingSuccess,
                                                        Action loadingFailure)
        {
            if (loadingSuccess == null)
                yield break;
            
            var cd = new CoroutineWithData(CoroutineRunner.Instance,
                                           Singleton<AssetBundles.CommonAssetBundleManager>.Instance
                                               .LoadAssetFromBundleAsync(bundle, path));
            yield return cd.coroutine;

            var clip = cd.result as AudioClip;
            if (clip == null)
            {
                DebugConsole.Log("AudioClipLoader :: LoadAudioClipFromBundleAsync :: PATH :: " + path + " :: bundle :: " + bundle, LogType.Error);
                loadingFailure?.Invoke();
                yield break;
            }
            
            loadingSuccess(clip);
        }

        
        public void UnloadResource(AudioClip clip)
        {
            Resources.UnloadAsset(clip);
        }
    }
}
