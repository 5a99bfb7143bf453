/*
 * Base behaviour for actions that run before a win is declared. TryStartAction checks
 * availability, stores the blob manager and completion callback, marks the action as executing,
 * then defers the subclass's StartAction through a coroutine until the cycle controller reports
 * that nothing is happening and no collapse is running. A subclass calls OnActionCompleted when it
 * is done, which waits the same way before clearing IsExecuting and handing this instance to the
 * callback.
 */
using System;
using System.Collections;
using Assets.Modules.utils.singletone;
using Assets.scripts.inGame.blob;
using UnityEngine;

namespace Assets.scripts.inGame.InGameCycleController
{
    public abstract class BasePreWinAction : MonoBehaviour
    {
        protected BlobManager _blobManager;
        protected Action<BasePreWinAction> _completionCallback;

        public virtual bool IsExecuting { get; protected set; }

        /// <summary>
        /// Resolved through the scene provider on every access, so nothing is cached between
        /// frames.
        /// </summary>
        protected BaseInGameCycleController ingameCycleController =>
            (ShuffleInGameCycleController) SceneComponentProvider.GetComponent(typeof(ShuffleInGameCycleController));

        protected abstract void StartAction();
        protected abstract bool CheckForActionAvailability();

        public virtual bool TryStartAction(Action<BasePreWinAction> completionCallback)
        {
            // When unavailable, nothing is initialised and the callback is never invoked, so the
            // caller must handle the false result itself.
            if (!CheckForActionAvailability())
                return false;
            Init(completionCallback);
            WaitTillNothingIsHappening(StartAction);
            return true;
        }

        public virtual void ExternalInit()
        {
        }

        public virtual void ModifyMainAction(BasePreWinAction mainPreWinAction)
        {
        }

        protected virtual void Init(Action<BasePreWinAction> completionCallback)
        {
            _blobManager = (BlobManager) SceneComponentProvider.GetComponent(typeof(BlobManager));
            _completionCallback = completionCallback;
            IsExecuting = true;
        }

        protected void OnActionCompleted()
        {
            WaitTillNothingIsHappening(_OnActionCompleted);
        }

        protected void WaitTillNothingIsHappening(Action action)
        {
            StartCoroutine(Waiting(action));
        }

        protected IEnumerator Waiting(Action action)
        {
            // Skipping one frame means the action never runs inside the caller's own call stack,
            // even when nothing is busy.
            yield return null;
            // A missing controller ends the wait at once, so the action still runs after that
            // first frame.
            while (ingameCycleController != null &&
                   (ingameCycleController.IsSomethingHappening() || ingameCycleController.CollapseSolver.IsCollapsing))
                yield return null;
            action.Invoke();
        }

        protected virtual void _OnActionCompleted()
        {
            IsExecuting = false;
            // A null callback is allowed; the action then only clears its executing flag.
            if (_completionCallback != null)
                _completionCallback.Invoke(this);
        }

        protected virtual void ConfirmActivity(float additionalTime = 0f)
        {
            ingameCycleController.ConfirmActivityFor(additionalTime);
        }
    }
}
