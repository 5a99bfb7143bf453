/*
 * On Start, registers the scene's inspector-listed sounds with the sound controller and loads
 * them.
 */
namespace Assets.modules.Sounds
{
    using System.Collections.Generic;
    using Modules.utils.singletone;
    using UnityEngine;


    public class SceneSoundsContainer : MonoBehaviour
    {
        [SerializeField]
        private List<AbstractSound> soundsList = new List<AbstractSound>();

        
        protected virtual void Start()
        {
            for (int i = 0; i < soundsList.Count; i++)
                RegisterSound(soundsList[i]);
        }


        private void RegisterSound(AbstractSound sound)
        {
            Singleton<AudioManager>.Instance.SoundController.RegisterSound(sound);

            // Groups are registered themselves, and RegisterSound is handed to ForAllInnerSounds
            // for their inner sounds; only sounds that are not groups are loaded here.
            if (sound is SoundGroup group)
                group.ForAllInnerSounds(RegisterSound);
            else
                sound.Load();
        }
    }
}
