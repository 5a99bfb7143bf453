/*
 * Fires Animator triggers when the sibling SceneLoader initialises and when its target scene has
 * loaded. It also plays sound events at the object's position. With no hide trigger enabled, the
 * loader is removed right after loading completes.
 */
using Assets.Modules.utils.singletone;
using Assets.modules.Sounds;
using UnityEngine;

namespace SceneLoader
{
    [RequireComponent(typeof(Animator))]
    public class AnimatorSceneLoaderComponent : SceneLoaderComponent
    {
        [SerializeField] private bool enableShowAnim = false;
        [SerializeField] private string showTrigger;
        [SerializeField] private bool enableHideAnim = false;
        [SerializeField] private string hideTrigger;

        private Animator anim;

        /// <summary>
        /// Plays the named sound through the AudioManager singleton at this object's position.
        /// </summary>
        public void PlaySoundEvent(string eventName)
        {
             Singleton<AudioManager>.Instance.SoundController.Play(eventName, transform.position);
        }

        protected override void Awake()
        {
            base.Awake();
            anim = GetComponent<Animator>();
        }

        protected override void OnInited(SceneLoader sender)
        {
            base.OnInited(sender);
            if (enableShowAnim)
                anim.SetTrigger(showTrigger);
        }

        protected override void OnSceneLoadingCompleted(SceneLoader sender)
        {
            base.OnSceneLoadingCompleted(sender);
            DebugConsole.Log("AnimatorSceneLoaderComponent.OnSceneLoadingCompleted");
            // When the hide trigger is enabled, this method does not call Destroy, so removal is
            // left to whatever follows the trigger.
            if (enableHideAnim)
                anim.SetTrigger(hideTrigger);
            else
            {
                // Destroy only raises the loader's Destroyed event; the factory that created the
                // loader handles it and removes the GameObject.
                SceneLoader sceneLoader = GetComponent<SceneLoader>();
                if (sceneLoader != null)
                    sceneLoader.Destroy();
            }
        }
    }
}
