/*
 * Base component for pooled scene objects. busy activates an object for use. release and
 * initialized deactivate it and move it under the scene's PoolStorageParent. onReadyToRelease
 * raises an event so the owning pool can take the object back. The storage parent is looked up
 * once, in Awake.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Assets.Modules.utils;
using Assets.Modules.utils.singletone;

namespace Assets.modules.utils.pool
{
    public class PoolableMonoBehaviour : MonoBehaviour, IPoolableObject
    {
        public event Action<IPoolableObject> readyToReleaseEventHandler;

        protected Transform parentOnRelease;

        public virtual void release()
        {
            // Unity's overloaded equality makes this true for a destroyed component, so releasing
            // after destruction does nothing.
            if (this == null || gameObject == null)
                return;
            if (gameObject != null)
                gameObject.SetActive(false);
            if (parentOnRelease != null)
                transform.parent = parentOnRelease;
        }

        public virtual void busy()
        {
            gameObject.SetActive(true);
            onBusy();
        }

        public virtual void initialized()
        {
            gameObject.SetActive(false);
            if (parentOnRelease != null)
            {
                transform.parent = parentOnRelease;
		        transform.localPosition = Vector3.zero;
            }
        }

        protected virtual void onBusy()
        {
        }

        protected void onReadyToRelease(float? delay = null)
        {
            // A null, zero or negative delay raises the event at once. Otherwise the wait runs on
            // CoroutineRunner rather than on this object.
            if (delay != null && delay > 0)
                CoroutineRunner.Instance.StartCoroutine(sendReadyToReleaseEventWithDelay(delay.Value));
            else
                sendReadyToReleaseEvent();
        }

        protected virtual void Awake()
        {
            RegisterComponents();
        }

	    protected virtual void RegisterComponents()
        {
		    // Finds the parent only if PoolStorageParent's Awake has already registered it.
		    // Otherwise parentOnRelease stays null and objects are not reparented.
		    PoolStorageParent poolStorageParent = SceneComponentProvider.GetComponent(typeof(PoolStorageParent)) as PoolStorageParent;
            if (poolStorageParent != null)
                parentOnRelease = poolStorageParent.transform;
        }

        IEnumerator sendReadyToReleaseEventWithDelay(float delay)
        {
            yield return new WaitForSeconds(delay);
            sendReadyToReleaseEvent();
        }

        void sendReadyToReleaseEvent()
        {
            if (readyToReleaseEventHandler != null)
                readyToReleaseEventHandler(this);
        }
    }
}
