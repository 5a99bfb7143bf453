/*
 * Runs a list of condition-gated actions one at a time. Starting from the front, it picks the
 * first action whose CheckCondition is true, subscribes to its ActionComplete and starts it. When
 * that action completes, it searches forward from the action's position for the next eligible one.
 * The queue ends, setting IsComplete, clearing the executing flag and raising ExecutionComplete,
 * when no eligible action remains, when the action marked by ForceComplete finishes, or when the
 * overridable CheckProgressCondition returns false. The list can be replaced only while the queue
 * is not executing.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

namespace Controllers
{
	public class ConditionActionQueue : BaseDisposable, IConditionActionQueue
	{
		public event Action<IConditionActionQueue> ExecutionComplete;

		/// <summary>
		/// True from StartQueue until ActionsQueueComplete; it blocks re-initialising and
		/// re-starting the queue.
		/// </summary>
		protected bool _isExecuting;
		/// <summary>
		/// When set, the queue ends as soon as this action reports completion.
		/// </summary>
		protected IConditionAction _lastActionToComplete;
		protected IConditionAction _activeAction;

		/// <summary>
		/// Holds a copy of the caller's list, so later changes to that list do not affect the
		/// queue.
		/// </summary>
		protected List<IConditionAction> _currentActions = new List<IConditionAction>();

		protected bool _isComplete;
		public bool IsComplete
		{
			get { return _isComplete; }
			set { _isComplete = value; }
		}

		public ConditionActionQueue()
		{
			InitThis();
		}

		public ConditionActionQueue(List<IConditionAction> conditionActions)
		{
			InitThis();
			InitConditionActions(conditionActions);
		}

		/// <summary>
		/// Returns null instead of an empty queue when the list is null or empty.
		/// </summary>
		public static ConditionActionQueue CreateNotEmptyConditionActionQueue(List<IConditionAction> conditionActions)
		{
			if (conditionActions == null || conditionActions.Count == 0)
				return null;

			return new ConditionActionQueue(conditionActions);
		}

		public virtual void InitConditionActions(List<IConditionAction> conditionActions)
		{
			if (_isExecuting)
			{
				UnityEngine.Debug.LogError("Attemp to init executing ConditionActionQueue");
				return;
			}

			// Unsubscribes from the old actions before the list is replaced, so they can no longer
			// advance this queue.
			if (_currentActions != null)
			{
				CleanUpActions();
			}

			_currentActions = conditionActions != null ? new List<IConditionAction>(conditionActions) : new List<IConditionAction>();
		}

		/// <summary>
		/// Does not stop the running action; it only sets the stop point. With [A,B,C] and B
		/// active, ForceComplete() ends the queue when B completes, and C is never started.
		/// </summary>
		public virtual void ForceComplete(IConditionAction lastActionToComplete = null)
		{
			_lastActionToComplete = lastActionToComplete == null ? _activeAction : lastActionToComplete;
		}

		public virtual void ExecuteActionQueue()
		{
			if (_isExecuting)
			{
				UnityEngine.Debug.LogError("ConditionActionQueue has already been started");
				return;
			}

			ExecuteQueue();
		}

		/// <summary>
		/// A null list is ignored silently, and the queue is not started.
		/// </summary>
		public virtual void ExecuteActionQueue(List<IConditionAction> conditionActions)
		{
			if (_isExecuting)
			{
				UnityEngine.Debug.LogError("ConditionActionQueue has already been started");
				return;
			}

			if (conditionActions == null)
				return;

			InitConditionActions(conditionActions);
			ExecuteActionQueue();
		}

		/// <summary>
		/// Evaluates every condition now, independent of execution, and returns the matching
		/// actions in queue order.
		/// </summary>
		public virtual List<IConditionAction> GetActiveActions()
		{
			var retVal = new List<IConditionAction>();
			for (int i = 0; i < _currentActions.Count; i++)
			{
				if (_currentActions[i].CheckCondition())
				{
					retVal.Add(_currentActions[i]);
				}
			}

			return retVal;
		}

		protected virtual void InitThis()
		{
			_isComplete = false;
			_isExecuting = false;

			_lastActionToComplete = null;
		}

		protected virtual void StartQueue()
		{
			_isExecuting = true;

			var nextAction = GetNextAction(null);
			if (nextAction == null)
			{
				ActionsQueueComplete();
				return;
			}

			ApplyConditionAction(nextAction);
		}

		protected virtual void ExecuteQueue()
		{
			// An empty list completes at once, so ExecutionComplete fires synchronously inside
			// ExecuteActionQueue.
			if (_currentActions == null || _currentActions.Count == 0)
			{
				ActionsQueueComplete();
			}
			else
			{
				StartQueue();
			}
		}

		protected virtual void OnActionComplete(IConditionAction action, ActionStatus actionStatus)
		{
			// Unsubscribing first means a repeated ActionComplete from the same action cannot
			// advance the queue a second time.
			action.ActionComplete -= OnActionComplete;

			var nextAction = GetNextAction(action);
			if (nextAction == null)
			{
				ActionsQueueComplete();
				return;
			}

			ApplyConditionAction(nextAction);
		}

		protected virtual IConditionAction GetNextAction(IConditionAction action)
		{
			if (!CheckProgressCondition())
				return null;

			if (_lastActionToComplete != null && action == _lastActionToComplete)
				return null;

			// Searches from just after the first position of the completed action; with [A,B,C],
			// if A completes and B's condition is false, C is returned. An action not in the list
			// gives IndexOf -1, so the search restarts at 0.
			var startIndex = action == null ? 0 : (_currentActions.IndexOf(action) + 1);

			for (int i = startIndex; i < _currentActions.Count; i++)
			{
				var nextAction = _currentActions[i];
				// Null entries are skipped, and conditions are evaluated when the previous action
				// completes rather than when the queue started.
				if (nextAction != null && nextAction.CheckCondition())
				{
					return nextAction;
				}
			}

			return null;
		}

		/// <summary>
		/// Override point; returning false ends the queue at the next step without starting another
		/// action.
		/// </summary>
		protected virtual bool CheckProgressCondition()
		{
			return true;
		}

		protected virtual void ActionsQueueComplete()
		{
			// Both flags are set before the event, so handlers see a finished, non-executing
			// queue.
			IsComplete = true;
			_isExecuting = false;

			if (ExecutionComplete != null)
			{
				ExecutionComplete(this);
			}
		}

		protected virtual void ApplyConditionAction(IConditionAction action)
		{
			if (action == null)
			{
				UnityEngine.Debug.LogError("EMPTY Condition Action");
				return;
			}

			// _activeAction is what ForceComplete uses when it is called with no argument.
			_activeAction = action;
			_activeAction.ActionComplete += OnActionComplete;
			_activeAction.StartAction();
		}

		/// <summary>
		/// Unsubscribing from the actions runs in the unmanaged step, so it also happens on the
		/// finalizer path.
		/// </summary>
		protected override void CleanUpUnmanaged()
		{
			CleanUpActions();

			base.CleanUpUnmanaged();
		}

		protected virtual void CleanUpActions()
		{
			for (int i = 0; i < _currentActions.Count; i++)
			{
				var action = _currentActions[i];
				if (action != null)
				{
					action.ActionComplete -= OnActionComplete;
				}
			}
		}

		protected override void Dispose(bool disposing)
		{
			// Only a warning; disposal continues either way.
			if(!IsComplete)
				Debug.LogWarning("Disposing not completed ConditionActionQueue");
			base.Dispose(disposing);
		}
	}
}
