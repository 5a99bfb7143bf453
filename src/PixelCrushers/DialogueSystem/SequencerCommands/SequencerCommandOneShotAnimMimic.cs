/*
 * Applies a mimic to a spawned OneShotAnim. Start checks the anim name in parameter 0, the mimic
 * name in parameter 1 and the source kind in parameter 2. It then hands off to the iso-object
 * helper or the bundle helper, which read parameters 3 and 4 in their own way. The helpers only
 * log errors and return, because Start calls Stop after the switch in every case.
 */
namespace PixelCrushers.DialogueSystem.SequencerCommands
{
    using AssetBundles;
    using Assets.Modules.utils;
    using Assets.Modules.utils.singletone;
    using Assets.Scripts.Lobby;
    using UnityEngine;

    /// <summary>
    /// OneShotAnim mimic commmands
    /// </summary>
    public class SequencerCommandOneShotAnimMimic : SequencerCommand
    {
        /// <summary>
        /// Parameter 2 values are matched exactly, so other spellings take the unknown-source
        /// branch.
        /// </summary>
        public const string MIMIC_SOURCE_FROM_ISO_OBJECT = "isoObject";
        public const string MIMIC_SOURCE_FROM_BUNDLE = "bundle";

        /// <summary>
        /// Prefix of the in-bundle asset path for bundle mimics; it must end with a slash because
        /// the asset name is appended directly.
        /// </summary>
        public const string BUNDLE_SOURCE_FOLDER = "Assets/_iso_common/Sprites/MimicSprites/";
        
        public SequencerCommandOneShotAnimMimic()
        {
        }

        private void Start()
        {
            var customName = GetParameter(0);
            if (string.IsNullOrEmpty(customName))
            {
                SendErrorLog("customName is null or empty");
                Stop();
                return;
            }

            object anim;
            var tryGetAnim = OneShotAnim.spawnedObjects.TryGetValue(customName,out anim);
            // Rejects a missing key, a null value or a non-OneShotAnim entry in one test.
            if (!tryGetAnim || (anim == null) || !(anim is OneShotAnim))
            {
                SendErrorLog("There is no active oneShotAnim " + customName);
                Stop();
                return;
            }

            var mimicName = GetParameter(1);
            if (string.IsNullOrEmpty(mimicName))
            {
                SendErrorLog("Mimic name is null or empty");
                Stop();
                return;
            }

            var mimicSource = GetParameter(2);
            if (string.IsNullOrEmpty(mimicSource))
            {
                SendErrorLog("Mimic source is null or empty");
                Stop();
                return;
            }
            
            switch (mimicSource)
            {
                case MIMIC_SOURCE_FROM_ISO_OBJECT:
                    ApplyMimicFromIsoObject(anim as OneShotAnim,mimicName);
                    break;

                case MIMIC_SOURCE_FROM_BUNDLE:
                    ApplyMimicFromBundle(anim as OneShotAnim,mimicName);
                    break;

                default:
                    SendErrorLog("Unknown source type " + mimicSource);
                    break;
            }

            Stop();
        }

        /// <summary>
        /// Parameter 3 names the iso object to copy from and must not be empty. Parameter 4, the
        /// state name, is not checked and may be null when omitted. Whether the mimic is applied is
        /// left to TryApplyMimic.
        /// </summary>
        private void ApplyMimicFromIsoObject(OneShotAnim targetAnim, string mimicName)
        {
            var sourceObjectName = GetParameter(3);
            if (string.IsNullOrEmpty(sourceObjectName))
            {
                SendErrorLog("isoObjectName is null or empty");
                return;
            }
            
            var sourceStateName = GetParameter(4);

            targetAnim.TryApplyMimic(mimicName,sourceObjectName,sourceStateName);
        }

        /// <summary>
        /// Parameter 3 is the bundle name and parameter 4 the texture asset name, and both are
        /// required.
        /// </summary>
        private void ApplyMimicFromBundle(OneShotAnim targetAnim, string mimicName)
        {
            var bundleName = GetParameter(3);
            if (string.IsNullOrEmpty(bundleName))
            {
                SendErrorLog("bundleName is null or empty");
                return;
            }

            var textureAssetName = GetParameter(4);
            if (string.IsNullOrEmpty(textureAssetName))
            {
                SendErrorLog("Source asset name is null or empty");
                return;
            }

            // The asset path is built from the folder constant, the asset name and ".png". For
            // example, "smile" loads "Assets/_iso_common/Sprites/MimicSprites/smile.png" as a
            // Sprite, and a failed load or wrong type comes back null from the "as" cast.
            var sprite = Singleton<CommonAssetBundleManager>.Instance.LoadAssetFromBundle(bundleName,BUNDLE_SOURCE_FOLDER + textureAssetName + ".png", typeof(Sprite)) as Sprite;
            if (sprite == null)
            {
                SendErrorLog("Failed to load mimic texture " + textureAssetName);
                return;
            }

            targetAnim.ApplyMimic(mimicName,sprite);
        }
    }
}
