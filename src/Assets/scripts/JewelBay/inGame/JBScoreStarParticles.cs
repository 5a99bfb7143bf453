/*
 * Each time the object is enabled, schedules its own Destroy after _duration seconds, so a
 * subscribed factory can despawn it.
 */
using Assets.Modules.utils;
using UnityEngine;

namespace Assets.scripts.JewelBay.inGame
{
    public class JBScoreStarParticles : JBDestroyableBehaviour
    {
        public float _duration;

        private void OnEnable()
        {
            CoroutineRunner.Instance.DelayedCall(Destroy, _duration, false);
        }
    }
}
