namespace Assets.modules.Sounds
{
    using System.Collections;
    using System.Collections.Generic;
    using Modules.utils;
    using UnityEngine;


    /// <summary>
    /// Plays the short sounds of the game by their shortName. Scenes register their sounds when
    /// they start; a sound that is not loaded yet is loaded and played once it is. A mute flag is
    /// pushed to every registered sound.
    /// </summary>
    public sealed class SoundController
    {
        private Dictionary<string, AbstractSound> soundsByName = new Dictionary<string, AbstractSound>();

        private HashSet<string> reportedMissing = new HashSet<string>();


        private bool _mute;
        public bool mute
        {
            get => _mute;
            set
            {
                _mute = value;

                foreach (var pair in soundsByName)
                    if (pair.Value != null)
                        pair.Value.mute = _mute;
            }
        }

        /// <summary>
        /// A sound with a name already registered replaces the earlier one, so the sounds of the
        /// scene loaded last win.
        /// </summary>
        public void RegisterSound(AbstractSound sound)
        {
            if (sound == null || string.IsNullOrEmpty(sound.shortName))
                return;

            soundsByName[sound.shortName] = sound;
            sound.mute = mute;
        }

        public void Play(string shortName)
        {
            Play(shortName, null);
        }

        /// <summary>
        /// With a position the sound is played from that point.
        /// </summary>
        public void Play(string shortName, Vector3? position)
        {
            var sound = GetSound(shortName);
            if (sound == null)
                return;

            if (position.HasValue)
                sound.transform.position = position.Value;

            if (sound.isLoaded)
            {
                sound.Play();
                return;
            }

            sound.Load();
            if (sound.isLoaded)
                sound.Play();
            else
                CoroutineRunner.Instance.StartCoroutine(PlayWhenLoaded(sound));
        }

        public void Stop(string shortName)
        {
            GetSound(shortName)?.Stop();
        }

        public void Pause(string shortName)
        {
            GetSound(shortName)?.Pause();
        }

        public void Unpause(string shortName)
        {
            GetSound(shortName)?.Unpause();
        }

        /// <summary>
        /// Plays the sound and ends when it has played out; ends at once for an unknown name.
        /// </summary>
        public IEnumerator PlaySoundAndWaitUntilFinished(string shortName)
        {
            var sound = GetSound(shortName);
            if (sound == null)
                yield break;

            Play(shortName);

            while (sound != null && !sound.isLoaded)
                yield return null;

            while (sound != null && sound.isPlaying)
                yield return null;
        }


        /// <summary>
        /// Sounds of unloaded scenes are destroyed and dropped here. An unknown name is reported
        /// once.
        /// </summary>
        private AbstractSound GetSound(string shortName)
        {
            if (string.IsNullOrEmpty(shortName))
                return null;

            if (soundsByName.TryGetValue(shortName, out var sound))
            {
                if (sound != null)
                    return sound;

                soundsByName.Remove(shortName);
            }

            if (reportedMissing.Add(shortName))
                DebugConsole.Log("Sound is not registered :: " + shortName, LogType.Warning);

            return null;
        }

        private IEnumerator PlayWhenLoaded(AbstractSound sound)
        {
            while (sound != null && !sound.isLoaded)
                yield return null;

            if (sound != null)
                sound.Play();
        }
    }
}
