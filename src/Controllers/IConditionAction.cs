using System;

namespace Controllers
{
    /// <summary>
    /// Action which activates only when condition resolved.
    /// </summary>
    public interface IConditionAction
    {
        /// <summary>
        /// Raised once the action ends, with its result.
        /// </summary>
        event Action<IConditionAction, ActionStatus> ActionComplete;
        /// <summary>
        /// Condition for an action which need to be followed before current action starts.
        /// </summary>
        /// <returns>Result of checking.</returns>
        bool CheckCondition();
        /// <summary>
        /// Starts action when condition completed.
        /// </summary>
        bool StartAction();
    }
}
