/*
 * Pooled particle trail. StartEmitting and StopEmitting switch every particle system and an active
 * flag. ScheduleDestroy waits destroyDelay, then raises TrailDestroyed and returns the trail to
 * the pool, unless emitting has restarted in the meantime.
 */
using Assets.modules.utils.pool;
using UnityEngine;

namespace InGame
{
    public class BlockTrail : PoolableMonoBehaviour
    {
        public event System.Action<BlockTrail> TrailDestroyed;

        public float destroyDelay;
        public ParticleSystem[] particleSystems;

        private bool isTrailActive;

        public void StartEmitting()
        {
            isTrailActive = true;

            for (var i = 0; i < particleSystems.Length; i++)
            {
                particleSystems[i].Play();
            }
        }

        public void StopEmitting()
        {
            isTrailActive = false;

            for (var i = 0; i < particleSystems.Length; i++)
            {
                // Stops new emission only, so existing particles finish their lifetime; false
                // leaves child systems untouched.
                particleSystems[i].Stop(false, ParticleSystemStopBehavior.StopEmitting);
            }
        }

        public void ScheduleDestroy()
        {
            // Cancels earlier tweens on this object, so only the latest scheduled delay counts.
            LeanTween.cancel(gameObject);
            LeanTween.delayedCall(gameObject, destroyDelay, TryDestroy);
        }

        private void TryDestroy()
        {
            // If the trail is active again, it is not released and no retry is scheduled; another
            // ScheduleDestroy call is needed.
            if (isTrailActive)
            {
                return;
            }

            if (TrailDestroyed != null)
            {
                TrailDestroyed(this);
            }

            onReadyToRelease();
        }
    }
}
