/*
 * Plays a boost effect that moves between two points. Play starts the Animation and its start
 * sound; with no Animation, it fires _ReadyToSetBlock straight away. The underscore-prefixed
 * methods raise the ReadyToFly or ReadyToSetBlock event and then play the flight or landing sound.
 * FlyTo tweens the object to a destination with LeanTween. _EndAnimation cancels that tween and
 * snaps the object back.
 */
using Assets.modules.Sounds;
using Assets.Modules.utils.singletone;
using UnityEngine;
using System;

namespace Assets.scripts.inGame.boosts.concreteBoosts
{
    /// <summary>
    /// RequireComponent makes Unity add an Animation, which Awake then caches into anim.
    /// </summary>
    [RequireComponent(typeof(Animation))]
    public class HornBoostFx : MonoBehaviour
    {
        public event Action ReadyToFly;
        public event Action ReadyToSetBlock;

        public float flyingTime;
        public LeanTweenType flyingEasing;
        public Vector3 startPosition;
        public Animation anim;
        public string soundEvent = "MulticolorBoostStart";
        public string flySound = "MulticolorFlight";
        public string landSound = "MulticolorLanding";

        public Animation Anim { get { return anim; } }

        public virtual void Play()
        {
            // Re-reads the component in case anim was cleared after Awake.
            if (anim == null)
            {
                anim = GetComponent<Animation>();
            }

            if (anim == null)
            {
                _ReadyToSetBlock();
                return;
            }


            Singleton<AudioManager>.Instance.SoundController.Play(soundEvent, transform.position);
            anim.Play();
        }

        public void Stop() { }

        public void FlyTo(Vector3 dst)
        {
            // The position saved here is what _EndAnimation restores. If _EndAnimation runs
            // without FlyTo, it uses whatever startPosition already holds.
            startPosition = transform.position;

            LeanTween.move(gameObject, dst, flyingTime)
                .setEase(flyingEasing);
        }

        void Awake()
        {
            anim = GetComponent<Animation>();
        }

        public void _ReadyToFly()
        {
            if (ReadyToFly != null)
            {
                ReadyToFly();
            }
            Singleton<AudioManager>.Instance.SoundController.Play(flySound, transform.position);
        }

        public void _ReadyToSetBlock()
        {
            if (ReadyToSetBlock != null)
            {
                ReadyToSetBlock();
            }
            Singleton<AudioManager>.Instance.SoundController.Play(landSound, transform.position);
        }

        /// <summary>
        /// Cancels every LeanTween running on this object, not only the one started by FlyTo.
        /// </summary>
        public virtual void _EndAnimation()
        {
            LeanTween.cancel(gameObject);

            transform.position = startPosition;
        }
    }
}
