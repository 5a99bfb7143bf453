/*
 * Runs prewin steps one at a time: each StartPreWinStep first tries the main action, then the
 * alternatives in array order, and remembers the resume callback. A started action reports back
 * through a completion callback. When that action is an alternative, it first modifies the main
 * action; then the running flag is cleared and resume is invoked. Init must run first so every
 * configured action gets ExternalInit. Both events are raised as a step begins, the
 * first-iteration one only once.
 */
using System;
using Assets.Modules.utils.singletone;
using Assets.Scripts.inGame;
using Assets.scripts.inGame.InGameCycleController;
using UnityEngine;


namespace Assets.scripts.inGame.InGameCycleController {
    public class BasePreWinController : MonoBehaviour {
        /// <summary>
        /// Looked up on every access; the cast yields null if the registered component is not a
        /// ShuffleInGameCycleController.
        /// </summary>
        protected BaseInGameCycleController ingameCycleController {
            get {
                return SceneComponentProvider.GetComponent(typeof(ShuffleInGameCycleController))
                    as ShuffleInGameCycleController;
            }
        }

        [Header("PreWin")]
        [Tooltip("Основное действие - будет вызываться всегда первым")]
        public BasePreWinAction _mainPreWinAction;
        [Tooltip("Альтернативные действия - будут вызваны в заданном порядке, только если основное не возможно совершить")]
        public BasePreWinAction[] _preWinActions;

        public event Action<BasePreWinController> PreWinIterationStarted;
        public event Action<BasePreWinController> FirstPreWinIterationStarted;

        protected System.Action _resumeAction;
        protected bool _firstIterationPassed;
        protected bool _isExecuting;
    
        public void Init() {
            _mainPreWinAction.ExternalInit();
            if(_preWinActions != null) {
                for(int i = 0; i < _preWinActions.Length; i++) {
                    _preWinActions[i].ExternalInit();
                }
            }
        }

        /// <summary>
        /// Returns true if an action is running or was just started. A call made while an action is
        /// running returns true at once, keeps the earlier resume callback and raises no events. If
        /// nothing could start, it returns false and resume is never called.
        /// </summary>
        public virtual bool StartPreWinStep(System.Action resume) {
            if(_isExecuting) {
                return true;
            }

            if(_firstIterationPassed==false) {
                byte[][] test = new byte[1024][];
                for (int i = 0; i < 1024; i++) {
                    test[i] = new byte[1024];
                }
                test = null;

                FirstPreWinIterationStarted?.Invoke(this);
            }
            _firstIterationPassed = true;
            PreWinIterationStarted?.Invoke(this);

            // Stored before starting, since the completion handlers call it.
            _resumeAction = resume;
            _isExecuting = StartSomeAction();
            return _isExecuting;
        }

        protected virtual bool StartSomeAction() {
            if(StartMainAction()) {
                return true;
            }
            return StartAlternativeAction();
        }

        protected virtual bool StartMainAction() {
            return _mainPreWinAction.TryStartAction(OnMainActionCompleted);
        }

        protected virtual bool StartAlternativeAction() {
            if(_preWinActions == null) {
                return false;
            }

            for(int i = 0; i < _preWinActions.Length; i++) {
                if(_preWinActions[i].TryStartAction(OnAlternativeActionCompleted)) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// An action that reports through the main callback but is not the main action is handled
        /// as an alternative instead.
        /// </summary>
        protected virtual void OnMainActionCompleted(BasePreWinAction completedAction) {
            if(completedAction != _mainPreWinAction) {
                Debug.LogWarning("Completed action is not MainPreWinAction");
                OnAlternativeActionCompleted(completedAction);
                return;
            }
            OnPostActionCompleted(completedAction);
        }

        protected virtual void OnAlternativeActionCompleted(BasePreWinAction completedAction) {
            completedAction.ModifyMainAction(_mainPreWinAction);
            OnPostActionCompleted(completedAction);
        }

        /// <summary>
        /// Clears the flag before resuming so the resume callback can start the next step.
        /// </summary>
        protected virtual void OnPostActionCompleted(BasePreWinAction completedAction) {
            _isExecuting = false;
            _resumeAction();
        }
    }
}
