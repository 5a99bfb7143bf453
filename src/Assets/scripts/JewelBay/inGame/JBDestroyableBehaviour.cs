/*
 * Lets a component announce its own removal: Destroy only raises DestroyedEvent with itself as the
 * argument, and leaves pooling or cleanup to subscribers.
 */
using System;
using UnityEngine;

namespace Assets.scripts.JewelBay.inGame
{
    public class JBDestroyableBehaviour : MonoBehaviour
    {
        public event Action<JBDestroyableBehaviour> DestroyedEvent;

        public void Destroy()
        {
            if (DestroyedEvent != null)
            {
                DestroyedEvent(this);
            }
        }
    }
}
