/*
 * Forwards every playback call, load state, mute and volume to another sound assigned in the
 * inspector, but keeps its own short name. This lets one underlying sound be registered and looked
 * up under a different name.
 */
namespace Assets.modules.Sounds
{
    using UnityEngine;


    public class ProxySound : AbstractSound
    {
        [SerializeField]
        private AbstractSound actualSound;

        [SerializeField]
        private string _shortName;

        /// <summary>
        /// The name is stored locally and not forwarded, so lookups by short name see the proxy's
        /// name, not the target's.
        /// </summary>
        public override string shortName
        {
            get => _shortName;
            set => _shortName = value;
        }

        public override bool isLoaded => actualSound.isLoaded;
        
        public override bool isPlaying => actualSound.isPlaying;
        
        public override bool mute { 
            get => actualSound.mute;
            set => actualSound.mute = value;
        }
        
        public override float volume
        {
            get => actualSound.volume;
            set => actualSound.volume = value;
        }
        
        public override void Load()
        {
            actualSound.Load();
        }

        public override void Play()
        {
            actualSound.Play();
        }

        public override void Stop()
        {
            actualSound.Stop();
        }

        public override void Unload()
        {
            actualSound.Unload();
        }

        private void OnValidate()
        {
            // In the editor, renames the GameObject to the short name, and leaves it unchanged
            // while the short name is empty.
            gameObject.name = string.IsNullOrEmpty(shortName) ? gameObject.name : shortName;
        }

        public override void Pause()
        {
            actualSound.Pause();
        }

        public override void Unpause()
        {
            actualSound.Unpause();
        }
    }
}
