/*
 * Wraps one AudioClip and the AudioSource that plays it. Mute and volume are kept in fields,
 * copied to the source whenever it exists and again on each Play, so values set before the first
 * Play are not lost. Load starts an asynchronous load through AudioClipLoader on
 * CoroutineRunner.Instance, and isLoading blocks a second start while it runs. The loader
 * callbacks set the clip and clipLoadedByPath, which Unload checks before releasing anything.
 */
namespace Assets.modules.Sounds
{
    using Modules.utils;
    using UnityEngine;


    /// <summary>
    /// One clip played through the AudioSource of this object. The clip is either set on the
    /// object or loaded on Load from Resources, or from an asset bundle when bundleName is set,
    /// and dropped on Unload.
    /// </summary>
    public class SimpleSound : AbstractSound
    {
        [SerializeField]
        private string _shortName;

        [SerializeField]
        private AudioClip clip;

        [Tooltip("Путь к клипу в Resources или в бандле")]
        [SerializeField]
        private string clipPath;

        [SerializeField]
        private string bundleName;

        [SerializeField]
        private bool loop;

        [SerializeField]
        [Range(0, 1)]
        private float _volume = 1f;

        private AudioSource source;
        private bool _mute;
        private bool isLoading;
        private bool clipLoadedByPath;

        private readonly AudioClipLoader loader = new AudioClipLoader();

        public override string shortName
        {
            get => _shortName;
            set => _shortName = value;
        }

        public override bool isLoaded => clip != null;

        public override bool isPlaying => source != null && source.isPlaying;

        public override bool mute
        {
            get => _mute;
            set
            {
                _mute = value;
                if (source != null)
                    source.mute = value;
            }
        }

        public override float volume
        {
            get => _volume;
            set
            {
                // Clamp01 keeps the stored volume in 0..1 even when it is set from code, so 1.5 is
                // stored as 1 and -0.2 as 0.
                _volume = Mathf.Clamp01(value);
                if (source != null)
                    source.volume = _volume;
            }
        }

        public override void Play()
        {
            // Nothing plays until a clip is set or loaded; SoundController covers this by calling
            // Load and waiting for isLoaded.
            if (clip == null)
                return;

            // The AudioSource is created on the first Play, so Pause, Unpause and Stop before any
            // Play have nothing to act on.
            var audioSource = Source;
            audioSource.clip = clip;
            audioSource.loop = loop;
            audioSource.volume = _volume;
            audioSource.mute = _mute;
            audioSource.Play();
        }

        public override void Pause()
        {
            if (source != null)
                source.Pause();
        }

        /// <summary>
        /// Play on a paused source goes on from where it was paused.
        /// </summary>
        public override void Unpause()
        {
            if (source != null)
                source.Play();
        }

        public override void Stop()
        {
            if (source != null)
                source.Stop();
        }

        public override void Load()
        {
            // Returns early when a clip is present, a load is already running or no path is set,
            // so repeated Load calls start at most one coroutine.
            if (clip != null || isLoading || string.IsNullOrEmpty(clipPath))
                return;

            isLoading = true;
            var routine = string.IsNullOrEmpty(bundleName)
                ? loader.LoadAudioClipAsResourceAsync(clipPath, OnClipLoaded, OnClipFailed)
                : loader.LoadAudioClipFromBundleAsync(clipPath, bundleName, OnClipLoaded, OnClipFailed);
            CoroutineRunner.Instance.StartCoroutine(routine);
        }

        /// <summary>
        /// Only a clip loaded by path is dropped; a clip set on the object stays.
        /// </summary>
        public override void Unload()
        {
            if (!clipLoadedByPath || clip == null)
                return;

            // The clip is stopped and detached from the source before it is released, so the
            // source does not keep a released clip.
            Stop();
            if (source != null)
                source.clip = null;
            // Only a clip loaded from Resources is released through the loader; for a bundle clip
            // only the reference is dropped.
            if (string.IsNullOrEmpty(bundleName))
                loader.UnloadResource(clip);
            clip = null;
            clipLoadedByPath = false;
        }

        private AudioSource Source
        {
            get
            {
                if (source == null)
                {
                    // GetComponent is tried first so an AudioSource already on the object is
                    // reused instead of adding a second one.
                    source = GetComponent<AudioSource>();
                    if (source == null)
                        source = gameObject.AddComponent<AudioSource>();
                }
                return source;
            }
        }

        private void OnClipLoaded(AudioClip loadedClip)
        {
            isLoading = false;
            clip = loadedClip;
            clipLoadedByPath = true;
        }

        private void OnClipFailed()
        {
            // On failure the clip stays null, so isLoaded stays false and a later Load may try
            // again.
            isLoading = false;
        }
    }
}
