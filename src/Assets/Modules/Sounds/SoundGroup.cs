/*
 * Treats a list of AbstractSound objects as one sound. Mute, volume, Load, Stop and Unload go to
 * every non-null inner sound through ForAllInnerSounds. Play picks one inner sound at random and
 * remembers it, and Pause and Unpause act only on that last pick.
 */
namespace Assets.modules.Sounds
{
    using System;
    using System.Collections.Generic;
    using UnityEngine;


    /// <summary>
    /// Variations of one sound under one shortName: each Play picks one of the inner sounds at
    /// random. The group is loaded when all of its inner sounds are.
    /// </summary>
    public class SoundGroup : AbstractSound
    {
        [SerializeField]
        private string _shortName;

        [SerializeField]
        private List<AbstractSound> sounds = new List<AbstractSound>();

        private AbstractSound lastPlayed;

        public override string shortName
        {
            get => _shortName;
            set => _shortName = value;
        }

        /// <summary>
        /// Null entries count as loaded, so an empty list or one holding only nulls is loaded at
        /// once.
        /// </summary>
        public override bool isLoaded => sounds.TrueForAll(s => s == null || s.isLoaded);

        public override bool isPlaying => sounds.Exists(s => s != null && s.isPlaying);

        private bool _mute;
        public override bool mute
        {
            get => _mute;
            set
            {
                _mute = value;
                ForAllInnerSounds(s => s.mute = value);
            }
        }

        /// <summary>
        /// The volume of the first inner sound; setting it sets every inner sound.
        /// </summary>
        public override float volume
        {
            // An empty list or a null first entry reports 0 even when the other inner sounds have
            // a volume.
            get => sounds.Count > 0 && sounds[0] != null ? sounds[0].volume : 0f;
            set => ForAllInnerSounds(s => s.volume = value);
        }

        public void ForAllInnerSounds(Action<AbstractSound> action)
        {
            for (int i = 0; i < sounds.Count; i++)
                if (sounds[i] != null)
                    action(sounds[i]);
        }

        public override void Play()
        {
            if (sounds.Count == 0)
                return;

            // Random.Range with int bounds excludes the upper one, so with three sounds the index
            // is 0, 1 or 2; a null pick plays nothing.
            lastPlayed = sounds[UnityEngine.Random.Range(0, sounds.Count)];
            if (lastPlayed == null)
                return;

            // The chosen sound is moved to the group's position, which SoundController sets when a
            // sound is played at a point.
            lastPlayed.transform.position = transform.position;
            lastPlayed.Play();
        }

        public override void Pause()
        {
            if (lastPlayed != null)
                lastPlayed.Pause();
        }

        public override void Unpause()
        {
            if (lastPlayed != null)
                lastPlayed.Unpause();
        }

        public override void Load()
        {
            ForAllInnerSounds(s => s.Load());
        }

        public override void Stop()
        {
            ForAllInnerSounds(s => s.Stop());
        }

        public override void Unload()
        {
            ForAllInnerSounds(s => s.Unload());
        }
    }
}
