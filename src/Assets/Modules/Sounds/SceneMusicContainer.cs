/*
 * Registers its inspector-assigned playlists with the music controller on Start and unregisters
 * them on destroy, so the playlists live only as long as this object; the first entry becomes
 * current if no playlist was.
 */
namespace Assets.modules.Sounds
{
    using System.Collections.Generic;
    using Modules.utils.singletone;
    using UnityEngine;

    public class SceneMusicContainer : MonoBehaviour
    {
        [SerializeField]
        private List<PlayList> playlists;

        
        protected virtual void Start()
        {
            for (int i = 0; i < playlists.Count; i++) 
                Singleton<AudioManager>.Instance.MusicController.RegisterPlaylist(playlists[i]);
        }

        private void OnDestroy()
        {
            for (int i = 0; i < playlists.Count; i++) 
                Singleton<AudioManager>.Instance.MusicController.UnregisterPlaylist(playlists[i]);
        }
    }
}
