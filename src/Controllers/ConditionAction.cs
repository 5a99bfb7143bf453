/*
 * Base condition-action whose condition always holds. IsActive re-evaluates CheckCondition on
 * every read, and StartAction by default only reports that condition without raising anything.
 * Subclasses announce results through OnActionComplete, which fires ActionComplete only when a
 * handler is attached.
 */
using System;

namespace Controllers
{
    public class ConditionAction: IConditionAction
    {
        public bool IsActive
        {
            get
            {
                return CheckCondition();
            }
        }

        public event Action<IConditionAction, ActionStatus> ActionComplete;

        public virtual bool CheckCondition()
        {
            return true;
        }

        public virtual bool StartAction()
        {
            return CheckCondition();
        }

        protected virtual void OnActionComplete(ActionStatus actionStatus)
        {
            if (ActionComplete != null)
            {
                ActionComplete(this, actionStatus);
            }
        }
    }
}
