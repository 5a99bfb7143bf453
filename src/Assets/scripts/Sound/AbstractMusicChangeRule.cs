/*
 * Base for components that change music when some in-game condition is met. Subclasses hook into
 * the cycle controller in Init and call TryCommence. TryCommence checks every additional rule,
 * then either switches playlist or plays a track through the audio manager, depending on
 * audioStringType. The cycle controller is looked up from the scene provider on each access, so
 * rule checks read its current boss and bonus flags.
 */
using Assets.modules.Sounds;
using Assets.Modules.utils.singletone;
using Assets.scripts.inGame.InGameCycleController;
using UnityEngine;

namespace Assets.Scripts.Sound
{
    public abstract class AbstractMusicChangeRule : MonoBehaviour
    {
        [Tooltip("Имя плейлиста//клипа//ивента")]
        public string audioString;
        /// <summary>
        /// Chooses whether CommenceByType treats audioString as a playlist name or as a track name;
        /// any other value does nothing.
        /// </summary>
        public AudioStringType audioStringType;
        
        public enum AdditionalRule{
            none,
            defaultLevel,
            bossLevel,
            bonusLevel
        }
        /// <summary>
        /// Every listed rule must hold for TryCommence to act; an empty array always passes.
        /// </summary>
        public AdditionalRule[] additionalRules;
        
        public abstract void Init(BaseInGameCycleController ingameCycleController);

        
        protected static BaseInGameCycleController IngameCycleController {
            get {
                return SceneComponentProvider.GetComponent(typeof(BaseInGameCycleController)) as BaseInGameCycleController;
            }
        }

        protected virtual void TryCommence()
        {
            if (!CheckAdditionalRules(additionalRules))
            {
                return;
            }
            
            CommenceByType(audioStringType, audioString);
        }

        protected static void ChangeTrack(string trackName)
        {
            AudioManager.Instance.MusicController.Play(trackName);
        }

        protected static void ChangePlaylist(string playlistName, bool playFirstClip = true)
        {
            AudioManager.Instance.MusicController.TrySwitchPlaylist(playlistName);
        }

        protected static void CommenceByType(AudioStringType t, string str)
        {
            switch (t)
            {
                case AudioStringType.playlistName:
                    ChangePlaylist(str);
                    break;
                case AudioStringType.trackName:
                    ChangeTrack(str);
                    break;
            }
        }
        
        protected static bool CheckAdditionalRules(AdditionalRule[] ar){
            foreach (var aAdditionalRule in ar) {
                if (!CheckAdditionalRule(aAdditionalRule)) {
                    return false;
                }
            }
            return true;
        }
        
        protected static bool CheckAdditionalRule(AdditionalRule ar) {
            // With no cycle controller in the scene, only defaultLevel passes; none, bossLevel and
            // bonusLevel all fail.
            if (IngameCycleController == null) {
                return ar == AdditionalRule.defaultLevel;
            }
            switch (ar) {
                case AdditionalRule.defaultLevel:
                    // A default level is one that is neither a boss level nor a bonus level.
                    return !IngameCycleController.IsBoss && !IngameCycleController.CurrentLvl.IsBonus;
                case AdditionalRule.bossLevel:
                    return IngameCycleController.IsBoss;
                case AdditionalRule.bonusLevel:
                    return IngameCycleController.CurrentLvl.IsBonus;
                default:
                    return true;
            }
        }
    }
}
