/*
 * Five frames after this object starts, switches the audio manager's music controller to the
 * serialized playlist and then plays the serialized track. Each yield return null waits one frame.
 */
using System.Collections;
using Assets.Modules.utils.singletone;
using UnityEngine;

namespace Assets.modules.Sounds
{
    public class LobbyPlaylistController : MonoBehaviour
    {
        [SerializeField] private string playListName = "LobbyMusic";
        [SerializeField] private string trackName = "LobbyMusic";

        IEnumerator Start()
        {
            yield return null;
            yield return null;
            yield return null;
            yield return null;
            yield return null;
            AudioManager.Instance.MusicController.TrySwitchPlaylist(playListName);
            AudioManager.Instance.MusicController.Play(trackName);
        }
    }
}
