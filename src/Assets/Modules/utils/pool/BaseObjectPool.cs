/*
 * Keeps reusable objects in two lists, released (idle) and busy, and creates new ones through the
 * supplied factory. The constructor pre-fills the released list. getObject hands out the first
 * idle object, or makes a new one when none is idle, and moves it to the busy list. The object's
 * ready-to-release event moves it back.
 */
using System;
using System.Collections.Generic;

namespace Assets.modules.utils.pool
{
    public class BaseObjectPool : IObjectPool
    {

        protected Func<object, IPoolableObject> factoryMethod;
        protected List<IPoolableObject> releasedObjects = new List<IPoolableObject>();
        protected List<IPoolableObject> busyObjects = new List<IPoolableObject>();

        public BaseObjectPool(int startPoolSize, Func<object, IPoolableObject> factoryMethod, object startArgs = null)
        {
            // Zero is allowed and simply starts with an empty pool.
            if (startPoolSize < 0) throw new ArgumentOutOfRangeException();
            this.factoryMethod = factoryMethod;
            for (var i = 0; i < startPoolSize; i++)
            {
                var obj = factoryMethod(startArgs);
                // A null result from the factory is skipped here, so the pool may start with fewer
                // than startPoolSize objects.
                if (obj != null)
                    onPoolableObjectCreate(obj);
            }
        }

        public T getObject<T>(object args = null) where T : IPoolableObject
        {
            T obj;
            if (releasedObjects.Count > 0)
                obj = (T)releasedObjects[0];
            else
            {
                obj = (T)factoryMethod(args);
                onPoolableObjectCreate(obj);
            }
            // A freshly created object was already added to releasedObjects by
            // onPoolableObjectCreate, so this Remove is needed for both paths.
            releasedObjects.Remove(obj);
            busyObjects.Add(obj);
            obj.busy();
            // The handler is detached again in onReadyToReleaseEvent, so each checkout adds it
            // only once.
            obj.readyToReleaseEventHandler += onReadyToReleaseEvent;
            return obj;
        }

        protected virtual void onPoolableObjectCreate(IPoolableObject obj)
        {
            obj.initialized();
            releasedObjects.Add(obj);
        }

        protected void onReadyToReleaseEvent(IPoolableObject obj)
        {
            obj.readyToReleaseEventHandler -= onReadyToReleaseEvent;
            busyObjects.Remove(obj);
            obj.release();
            releasedObjects.Add(obj);
        }
    }
}
