/*
 * Defines the contract every sound component offers: a short name for lookup, load state, playback
 * controls, mute and volume, so playlists and controllers can handle any concrete sound the same
 * way.
 */
namespace Assets.modules.Sounds
{
    using UnityEngine;


    public abstract class AbstractSound : MonoBehaviour
    {
        public abstract string shortName { get; set; }


        public abstract bool isLoaded { get; }
        
        public abstract bool isPlaying { get; }

        public abstract bool mute { get; set; }

        public abstract float volume { get; set; }


        public abstract void Play();

        public abstract void Pause();

        public abstract void Unpause();

        public abstract void Load();
        
        public abstract void Stop();
        
        public abstract void Unload();
    }
}
