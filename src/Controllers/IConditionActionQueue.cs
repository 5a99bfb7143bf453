using System;
using System.Collections.Generic;

namespace Controllers
{
    /// <summary>
    /// Queue of conditional actions which execute one-by-one.
    /// </summary>
    public interface IConditionActionQueue
    {
        /// <summary>
        /// Indicator which determines state of action queue
        /// </summary>
        bool IsComplete { get; set; }

        /// <summary>
        /// Raised once all actions in the queue have finished.
        /// </summary>
        event Action<IConditionActionQueue> ExecutionComplete;

        List<IConditionAction> GetActiveActions();

        /// <summary>
        /// Runs the actions one by one, each after its condition holds.
        /// </summary>
        void ExecuteActionQueue();
    }
}
