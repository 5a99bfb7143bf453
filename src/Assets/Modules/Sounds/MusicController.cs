/*
 * Plays background music from named playlists. Scene containers register playlists, and one of
 * them is current; Play looks up a track by short name in that playlist, loads it, starts it, then
 * stops and unloads the previous track. A global mute flag, driven by the game's music setting, is
 * pushed to every registered playlist and from there to its tracks. Fade switches the current
 * playlist and interpolates its volume; playback and fades run on the shared coroutine runner.
 */
namespace Assets.modules.Sounds
{
    using System.Collections;
    using System.Collections.Generic;
    using Modules.utils;
    using UnityEngine;


    public sealed class MusicController
    {
        private PlayList currentPlaylist;

        private AbstractSound currentSound;
        
        private Dictionary<string, PlayList> playlistsByName = new Dictionary<string, PlayList>();

        private GameObject gameObject;


        public MusicController()
        {
        }

        /// <summary>
        /// The music setting mutes the music, now and whenever it changes.
        /// </summary>
        public void Init(Assets.scripts.gameModules.gameSettings.GameSettings settings)
        {
            mute = !settings.music;
            settings.musicChangeEventHandler += () => mute = !settings.music;
        }

        private bool _mute;
        public bool mute
        {
            get => _mute;
            set
            {
                _mute = value;
                
                // Only the playlists registered at this moment are updated; playlists registered
                // later get the flag in RegisterPlaylist.
                foreach (var pair in playlistsByName)
                    pair.Value.mute = _mute;
            }
        }

        /// <summary>
        /// Регистрирует плэйлист, автоматически применяя к нему все звуковые настройки
        /// </summary>
        public void RegisterPlaylist(PlayList playList)
        {
            // A second playlist with the same name replaces the first in the lookup, but the first
            // one stays current if it already was.
            playlistsByName[playList.name] = playList;
            
            // The first playlist registered becomes current, so Play works without an explicit
            // switch.
            if (currentPlaylist == null)
                currentPlaylist = playList;
            
            playList.mute = mute;
        }

        public void UnregisterPlaylist(PlayList playList)
        {
            playlistsByName.Remove(playList.name);
            // When the current playlist is removed, no playlist is current and its playing track
            // is stopped. Play then does nothing until a playlist is registered or switched to.
            if (currentPlaylist == playList)
            {
                currentPlaylist = null;
                
                if (currentSound != null)
                {
                    currentSound.Stop();
                    currentSound = null;
                }
            }
        }


        
        public void Play(string shortName)
        {
            if (string.IsNullOrEmpty(shortName))
                return;
            
            CoroutineRunner.Instance.StartCoroutine(PlayCoroutine(shortName));
        }

        public bool TrySwitchPlaylist(string shortName)
        {
            if (playlistsByName.TryGetValue(shortName, out var playlist))
            {
                currentPlaylist = playlist;
                return true;
            }

            return false;
        }

        public void Fade(string playlistName, float to, float time)
        {
            // The fade target also becomes the current playlist, so later Play calls take their
            // tracks from it.
            if (TrySwitchPlaylist(playlistName))
                CoroutineRunner.Instance.StartCoroutine(FadeCoroutine(currentPlaylist.volume, to, time));
            else
                DebugConsole.Log("Requested fading playlist not found :: " + playlistName);
        }

        private IEnumerator FadeCoroutine(float from, float to, float time)
        {
            var elapsed = 0f;
            while (elapsed <= time)
            {
                elapsed += Time.deltaTime;
                // Example: fading from 1 to 0 over 2 seconds, the playlist volume is 0.75 after
                // 0.5 seconds.
                currentPlaylist.volume = Mathf.Clamp(Mathf.Lerp(from, to, elapsed / time), Mathf.Min(from, to), Mathf.Max(from, to));
                yield return null;
            }

            currentPlaylist.volume = to;
        }


        private IEnumerator PlayCoroutine(string shortName)
        {
            if (currentPlaylist != null &&
                currentPlaylist.TryGetTrack(shortName, out var sound))
            {
                // Waits frame by frame until the track is loaded; if it never loads, this
                // coroutine keeps waiting.
                sound.Load();

                while (!sound.isLoaded)
                    yield return null;
                
                sound.Play();

                // The old track is stopped only after the new one starts, and playing the same
                // track again neither stops nor unloads it.
                if (currentSound != null && currentSound != sound)
                {
                    currentSound.Stop();
                    currentSound.Unload();
                }
                
                currentSound = sound;
            }
        }
    }

    /// <summary>
    /// Mute and volume setters pass the value on to every track, while the volume getter reads only
    /// the first track.
    /// </summary>
    [System.Serializable]
    public sealed class PlayList
    {
        public string name;
        
        public List<AbstractSound> tracks = new List<AbstractSound>();


        private bool _mute;
        public bool mute
        {
            get => _mute;
            set
            {
                _mute = value;

                foreach (var track in tracks)
                    track.mute = _mute;
            }
        }

        /// <summary>
        /// Возвращает громкость первого звука из плэйлиста, и устанавливает громкость для всех треков
        /// </summary>
        public float volume
        {
            get => tracks.Count > 0 ? tracks[0].volume : 0;

            set
            {
                for (int i = 0; i < tracks.Count; i++)
                    tracks[i].volume = value;
            }
        }

        public bool TryGetTrack(string key, out AbstractSound sound)
        {
            // Returns the first track with a matching short name, so any later track with the same
            // name is never found.
            sound = tracks.Find(t => t.shortName == key);
            return sound != null;
        }
    }
}
