using Assets.Modules.utils.singletone;
using Assets.scripts.gameModules.gameSettings;
using UnityEngine;

namespace Assets.modules.Sounds
{
    /// <summary>
    /// The one place sounds and music are played through: SoundController plays the short sounds
    /// registered by the scenes, MusicController the playlists. The sound setting of GameSettings
    /// mutes the sounds.
    /// </summary>
    public class AudioManager : Singleton<AudioManager>
    {
        private readonly SoundController soundController = new SoundController();
        private readonly MusicController musicController = new MusicController();

        private GameSettings settings;

        public SoundController SoundController
        {
            get { return soundController; }
        }

        public MusicController MusicController
        {
            get { return musicController; }
        }

        /// <summary>
        /// The language the player chose, kept for sounds that are spoken.
        /// </summary>
        public SystemLanguage DynamicLanguage { get; set; }

        private void Start()
        {
            settings = ComponentProvider.GetProviderComponent(typeof(GameSettings)) as GameSettings;
            if (settings != null)
            {
                settings.soundChangeEventHandler += OnSoundSettingChanged;
                OnSoundSettingChanged();
            }
        }

        private void OnDestroy()
        {
            if (settings != null)
            {
                settings.soundChangeEventHandler -= OnSoundSettingChanged;
            }
        }

        private void OnSoundSettingChanged()
        {
            soundController.mute = !settings.sound;
        }
    }
}
