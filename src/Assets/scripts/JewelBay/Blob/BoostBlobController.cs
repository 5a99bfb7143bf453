/*
 * Asks for this blob to be displayed whenever the assigned boost activates, at most once per delay
 * window of real time since startup. It subscribes to the boost on registration and unsubscribes
 * on destroy.
 */
using Assets.scripts.inGame.boosts;
using Assets.scripts.inGame.InGameCycleController;
using UnityEngine;

namespace Assets.scripts.JewelBay.Blob
{
    public class BoostBlobController : BlobController
    {

        private float _currentDelay = 0f;


        public Boost _boost;

        public float _delay = 3f;

        public override void Register(AbstractInGameCycleController inGameCycleController)
        {
            _boost.activateEventHandler += BoostActivateEventHandler;
        }

        private void BoostActivateEventHandler(Boost boost)
        {
            // The gate uses real time, so pausing or scaling game time does not affect it. With
            // _delay 3, activations at 10 s and 12 s display once; one at 13.5 s displays again.
            if (Time.realtimeSinceStartup - _currentDelay > _delay)
            {
                DisplayOrderEventHandler(this);
                _currentDelay = Time.realtimeSinceStartup;
            }
        }

        private void OnDestroy()
        {
            _boost.activateEventHandler -= BoostActivateEventHandler;
        }
    }
}
