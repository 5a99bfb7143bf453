/*
 * Checks that the music setting mutes a scene's playing track and unmutes it without stopping it.
 * Music is turned off in player prefs before the first scenes load, then a looping track is
 * registered through a playlist container, played by the audio manager, and the settings toggled.
 */
using System.Collections.Generic;
using Assets.modules.Sounds;
using Assets.Modules.utils.singletone;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // The music: the scenes' playlists played through the audio manager, muted by the settings the loader reads.
    public class AudioTests
    {
        [Fact]
        public void TheMusicSettingMutesAScenesPlaylistAndTurnedOnItPlaysAgain()
        {
            World.Start();
            // Set before loading, so the loaded settings start with music off; this is why the
            // track plays muted below.
            PlayerPrefs.SetInt("music", 0);
            Program.LoadFirstScenes();
            SimpleGameSettings settings = null;
            Assert.True(World.RunUntil(() => (settings = (SimpleGameSettings)ComponentProvider.GetProviderComponent(typeof(SimpleGameSettings))) != null, 20));

            // A scene's music (in pc_preloader, loaded now): its container registers a playlist, a looping track of
            // which is played.
            var scene = new GameObject("Music");
            // Kept inactive until its track and playlist fields are set, so the container is
            // filled when it is enabled.
            scene.SetActive(false);
            var track = World.Add<SimpleSound>(scene, "theme");
            track.shortName = "theme";
            World.Set(track, "clip", new AudioClip());
            World.Set(track, "loop", true);
            var playlist = new PlayList { name = "lobby", tracks = { track } };
            World.Set(scene.AddComponent<SceneMusicContainer>(), "playlists", new List<PlayList> { playlist });
            scene.SetActive(true);
            UnityEngine.StandIn.Engine.RunFrames(1);

            AudioManager.Instance.MusicController.TrySwitchPlaylist("lobby");
            AudioManager.Instance.MusicController.Play("theme");
            AudioSource source = null;
            // The track's AudioSource may not exist yet, so this polls up to 5 for it to exist and
            // play.
            Assert.True(World.RunUntil(() => (source = track.GetComponent<AudioSource>()) != null && source.isPlaying, 5));
            Assert.True(source.mute);

            settings.music = true;
            // Turning music on unmutes the source but does not restart or stop it.
            Assert.False(source.mute);
            Assert.True(source.isPlaying);

            settings.music = false;
            Assert.True(source.mute);
        }
    }
}
