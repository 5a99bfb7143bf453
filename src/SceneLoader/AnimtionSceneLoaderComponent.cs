/*
 * Plays legacy Animation clips by name on the SceneLoader's init and load-completed events. Unlike
 * the Animator variant, it never destroys the loader itself.
 */
using UnityEngine;

namespace SceneLoader
{
    [RequireComponent(typeof(Animation))]
    public class AnimtionSceneLoaderComponent : SceneLoaderComponent
    {
        [SerializeField] private bool enableShowAnim = false;
        [SerializeField] private string showAnim;
        [SerializeField] private bool enableHideAnim = false;
        [SerializeField] private string hideAnim;

        private Animation anim;

        /// <summary>
        /// base.Awake must run first, because it subscribes the hooks to the SceneLoader's events.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            anim = GetComponent<Animation>();
        }

        protected override void OnInited(SceneLoader sender)
        {
            base.OnInited(sender);
            if (enableShowAnim)
                anim.Play(showAnim);
        }

        protected override void OnSceneLoadingCompleted(SceneLoader sender)
        {
            base.OnSceneLoadingCompleted(sender);
            if (enableHideAnim)
                anim.Play(hideAnim);
        }
    }
}
