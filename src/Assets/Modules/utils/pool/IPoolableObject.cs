using System;

namespace Assets.modules.utils.pool
{
    /// <summary>
    /// An object a pool hands out and takes back. The pool calls initialized() once after making
    /// it, busy() when handing it out and release() when taking it back; the object raises
    /// readyToReleaseEventHandler when it is done with its work.
    /// </summary>
    public interface IPoolableObject
    {
        event Action<IPoolableObject> readyToReleaseEventHandler;

        void initialized();
        void busy();
        void release();
    }
}
