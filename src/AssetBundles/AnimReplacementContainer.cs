/*
 * Builds animator override controllers that swap the clips of an animator controller for
 * replacement clips from downloadable asset bundles. The container is a ScriptableObject asset
 * loaded from the "res" bundle through the shared CommonAssetBundleManager and cached in a static
 * field. GetOverrideAnimatorController matches each clip of the controller against the motion of
 * each entry in allReplacements. It loads a replacement only when that entry's bundle is already
 * downloaded, and applies every pair it got to a new AnimatorOverrideController.
 */
using System.Collections.Generic;
using Assets.Modules.utils.singletone;
using UnityEngine;

namespace AssetBundles
{
    public class AnimReplacementContainer : ScriptableObject
    {
        public const string ASSET_PATH = "Assets/_Project/PirateCats/animReplacementContainer.asset";
        public const string ASSET_BUNDLE_NAME = "res";

        private static AnimReplacementContainer instance = null;

        public static AnimReplacementContainer Instance
        {
            get
            {
                // Unity's overloaded == also treats a destroyed asset as null, so a failed or
                // destroyed load is retried on the next access.
                if (instance == null)
                {
                    instance = LoadFromAssetBundle();
                }

                return instance;
            }
        }

        public static AnimReplacementContainer LoadFromAssetBundle()
        {
            // The as cast yields null when the asset is missing or has another type.
            return Singleton<CommonAssetBundleManager>.Instance.LoadAssetFromBundle(ASSET_BUNDLE_NAME, ASSET_PATH, null) as AnimReplacementContainer;
        }

        [System.Serializable]
        public class MotionAndPathPair
        {
            public Motion          motion;
            public PathAndBundleNamePair replacement;

            public MotionAndPathPair()
            {
                motion = null;
                replacement = new PathAndBundleNamePair();
            }
        }

        public MotionAndPathPair[] allReplacements;

        public AnimatorOverrideController GetOverrideAnimatorController( RuntimeAnimatorController animatorController )
        {
            var clips = animatorController.animationClips;
            List<KeyValuePair<AnimationClip, AnimationClip>> overrides = new List<KeyValuePair<AnimationClip, AnimationClip>>();

            var cabm = Singleton<CommonAssetBundleManager>.Instance;

            for (int clipI = clips.Length - 1; clipI >= 0; clipI--)
            {
                // Scanning from the end means the matching entry with the highest index whose
                // bundle is downloaded wins; entries with an absent bundle are skipped, so an
                // earlier entry for the same motion can still match.
                for (int replacementI = allReplacements.Length - 1; replacementI >= 0; replacementI--)
                {
                    if (clips[clipI] == allReplacements[replacementI].motion)
                    {
                        if (!cabm.ExistsDownloadedBundle(allReplacements[replacementI].replacement.assetBundleName))
                            continue;
                        
                        var replacement = cabm.LoadAssetFromBundle(allReplacements[replacementI].replacement) as AnimationClip;

                        if(replacement == null)
                        {
                            DebugConsole.Log("Failed to load clip " 
                                           + allReplacements[replacementI].replacement.fullPath 
                                           + " assetBundle: " 
                                           + allReplacements[replacementI].replacement.assetBundleName,
                                           LogType.Error, true);
                            // On a failed load this clip keeps its original animation, and earlier
                            // entries for the same motion are not tried.
                            break;
                        }    

                        overrides.Add(new KeyValuePair<AnimationClip, AnimationClip>(clips[clipI], replacement));

                        break;
                    }
                }
            }

            // Clips without a pair in overrides keep their original animation; an empty list gives
            // a controller that plays the same clips as the source.
            AnimatorOverrideController overrider = new AnimatorOverrideController(animatorController);
            overrider.ApplyOverrides(overrides);

            return overrider;
        }
    }
}
