/*
 * Runs a subclass's scenario as a queue of actions executed one at a time. StartScenario builds
 * the queue with MakeQueue and invokes the first action, and each action must call
 * OnActionCompleted to start the next one. When the queue empties, OnScenarioCompleted runs and
 * then the ScenarioCompleted event fires.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ScenarioQueue
{
    public abstract class MonoBehaviourScenarioQueue : MonoBehaviour
    {
        public event Action<MonoBehaviourScenarioQueue> ScenarioCompleted;

        public void StartScenario()
        {
            // The guard sees only actions still queued: while the last action runs, the queue is
            // already empty, so a restart is allowed at that point.
            if (this.scenarioQueue != null && scenarioQueue.Count > 0)
            {
                DebugConsole.Log("Scenario is already started " + this.name, LogType.Error, true);
                return;
            }
            this.scenarioQueue = MakeQueue();
            TryDoNextAction();
        }

        private Queue<Action> scenarioQueue;

        protected abstract Queue<Action> MakeQueue();

        protected void OnActionCompleted()
        {
            TryDoNextAction();
        }

        protected virtual void OnScenarioCompleted()
        {
            
        }

        private void TryDoNextAction()
        {
            if (this.scenarioQueue.Count == 0)
            {
                FinishScenario();
            }
            else
            {
                this.scenarioQueue.Dequeue()();
            }
        }

        private void FinishScenario()
        {
            OnScenarioCompleted();
            if (this.ScenarioCompleted != null)
                this.ScenarioCompleted(this);
        }
    }
}
