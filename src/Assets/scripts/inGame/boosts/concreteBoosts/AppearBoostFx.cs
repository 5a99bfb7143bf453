/*
 * Boost effect that shows itself and plays its Animation, and destroys its own GameObject when the
 * animation ends. When no Animation is found it calls _ReadyToSetBlock at once instead.
 */
using UnityEngine;

namespace Assets.scripts.inGame.boosts.concreteBoosts {

	[RequireComponent(typeof(Animation))]
    public class AppearBoostFx : HornBoostFx {

        override public void _EndAnimation() {
            Destroy(gameObject);
        }

        override public void Play() {
            gameObject.SetActive(true);
            // The component is fetched only once and then reused.
            if (anim == null) {
                anim = GetComponent<Animation>();
            }
            if (anim == null) {
                _ReadyToSetBlock();
                return;
            }
            anim.Play();
        }

    }
}
