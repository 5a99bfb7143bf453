/*
 * Animator-based loader component that also maps the sound types closing and opening to the
 * curtainClose and curtainOpen sound events; any other value plays nothing.
 */
using Assets.Modules.utils.singletone;
using Assets.modules.Sounds;
using UnityEngine;

namespace SceneLoader
{
    [RequireComponent(typeof(Animator))]
    public class SoundAnimatorSceneLoaderComponent : AnimatorSceneLoaderComponent
    {
        public void playSound(string soundEventType)
        {
            if (soundEventType == "closing")
            {
                Singleton<AudioManager>.Instance.SoundController.Play("curtainClose");
            }
            if (soundEventType == "opening")
            {
                Singleton<AudioManager>.Instance.SoundController.Play("curtainOpen");
            }
        }
    }
}
