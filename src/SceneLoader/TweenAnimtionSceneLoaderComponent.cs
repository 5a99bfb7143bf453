/*
 * Plays a show tween forward when the SceneLoader initialises and a hide tween when its scene has
 * loaded, skipping either one if unassigned; it does not destroy the loader.
 */
using UnityEngine;

namespace SceneLoader
{
    public class TweenAnimtionSceneLoaderComponent : SceneLoaderComponent
    {
        [SerializeField] private UITweener showAnim;
        [SerializeField] private UITweener hideAnim;

        protected override void OnInited(SceneLoader sender)
        {
            base.OnInited(sender);
            if (showAnim != null)
                showAnim.PlayForward();
        }

        protected override void OnSceneLoadingCompleted(SceneLoader sender)
        {
            base.OnSceneLoadingCompleted(sender);
            if (hideAnim != null)
                hideAnim.PlayForward();
        }
    }
}
