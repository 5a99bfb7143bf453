using Assets.Modules.utils.singletone;
using Assets.modules.Sounds;
using UnityEngine;

namespace Assets.scripts.Sounds
{
    /// <summary>
    /// The sounds of a helper block that the player grabs, flies over the board and drops, on top
    /// of the sounds of every board element.
    /// </summary>
    public class HelperSounds : ElementSounds
    {
        [SerializeField] private SoundEvent soundOnStartFlying;
        [SerializeField] private SoundEvent soundWhileFlying;
        [SerializeField] private SoundEvent soundOnGrab;
        [SerializeField] private SoundEvent soundOnDrop;

        public SoundEvent SoundOnStartFlying { get { return soundOnStartFlying; } }
        public SoundEvent SoundWhileFlying { get { return soundWhileFlying; } }
        public SoundEvent SoundOnGrab { get { return soundOnGrab; } }
        public SoundEvent SoundOnDrop { get { return soundOnDrop; } }

        /// <summary>
        /// Stops every helper sound that may still be playing, such as the flying loop.
        /// </summary>
        public void StopAllSoundsInGroup()
        {
            StopSound(soundOnStartFlying);
            StopSound(soundWhileFlying);
            StopSound(soundOnGrab);
            StopSound(soundOnDrop);
        }

        private static void StopSound(SoundEvent soundEvent)
        {
            if (soundEvent != null && !string.IsNullOrEmpty(soundEvent.SoundEventName))
            {
                Singleton<AudioManager>.Instance.SoundController.Stop(soundEvent.SoundEventName);
            }
        }
    }
}
