/*
 * Base for entries that sit in sound lists but run an action instead of playing audio. Subclasses
 * implement only Play; this class reports always loaded, never playing and muted, and makes Load,
 * Stop and Unload do nothing.
 */
namespace Assets.modules.Sounds
{
    using System;
    using UnityEngine;

    public abstract class SoundAction : AbstractSound
    {
        [SerializeField] private string _shortName;

        public override string shortName
        {
            get => _shortName;
            set => _shortName = value;
        }

        /// <summary>
        /// Volume, Pause and Unpause throw NotSupportedException, so setting the volume on a
        /// playlist that contains an action throws.
        /// </summary>
        public sealed override float volume
        {
            get => throw new NotSupportedException();
            set => throw new NotSupportedException();
        }

        public override bool isLoaded => true;
        public override bool isPlaying => false;

        public override bool mute
        {
            get => true;
            set { }
        }

        public sealed override void Load()
        {
        }

        public sealed override void Pause()
        {
            throw new NotSupportedException();
        }

        public sealed override void Unload()
        {
        }

        public sealed override void Unpause()
        {
            throw new NotSupportedException();
        }

        public sealed override void Stop()
        {
        }
    }
}
