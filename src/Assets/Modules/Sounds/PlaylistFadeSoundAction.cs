/*
 * A sound action that, when played, fades the named music playlist to a target volume between 0
 * and 1 over the given number of seconds, making that playlist current.
 */
namespace Assets.modules.Sounds
{
    using UnityEngine;
    
    public class PlaylistFadeSoundAction : SoundAction
    {
        [SerializeField]
        private string playlist;
        
        [SerializeField]
        [Range(0, 1)]
        private float to = 1;
        
        [SerializeField]
        private float time;
        
        
        public override void Play()
        {
            Modules.utils.singletone.Singleton<AudioManager>.Instance.MusicController.Fade(playlist, to, time);
        }
    }
}
