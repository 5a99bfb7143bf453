/*
 * Loads the InGame model for levels and selectors one at a time, and reports progress, failure and
 * completion through optional callbacks. LoadAllInGameModels builds two queues, either from the
 * given lists or from the manager's models that have no InGame yet. LoadNextLvl drains levels
 * before selectors, and each request calls back into onInGameModelLoadingComplete, which dequeues
 * the head and requests the next item. A failed load raises the failure callback but the run goes
 * on, so the success callback still fires once both queues are empty.
 */
using Assets.scripts.inGame;
using System;
using System.Collections.Generic;

namespace Assets.Scripts.Loader
{
    public class InGameModelLoadingController
    {
        private readonly EditorJBGEModelManager modelManager;

        /// <summary>
        /// These callbacks are optional, and a null one is skipped.
        /// </summary>
        private readonly Action LoadingSuccessCompletedEvent;
        private readonly Action LoadingFailureCompletedEvent;
        private readonly Action<float> LoadingProgressedEvent;

        private Queue<LvlModel> lvlQueue;
        private Queue<InGameSelectorModel> selectorQueue;
        /// <summary>
        /// The number of items at the start of the run, used as the denominator for progress.
        /// </summary>
        private int startLvlCount;

        public InGameModelLoadingController(EditorJBGEModelManager modelManager, Action LoadingSuccessCompletedEvent = null, Action LoadingFailureCompletedEvent = null, Action<float> LoadingProgressedEvent = null)
        {
            this.modelManager = modelManager;
            this.LoadingSuccessCompletedEvent = LoadingSuccessCompletedEvent;
            this.LoadingFailureCompletedEvent = LoadingFailureCompletedEvent;
            this.LoadingProgressedEvent = LoadingProgressedEvent;
        }

        public void LoadAllInGameModels(List<LvlModel> lvls = null, List<InGameSelectorModel> selectors = null)
        {
            // lvlQueue is set on the first call and not reset afterwards, so only the first call
            // on an instance loads anything; later calls report failure.
            if (lvlQueue != null)
            {
                onFailureLoading("lvlQueue != null");
                return;
            }
            // When no list is given, only levels whose InGame is still null are taken.
            if(lvls == null)
            {
                List<GEModel> lvlGeModels = modelManager.getModels(typeof(LvlModel));
                lvls = new List<LvlModel>();
                for(int i = 0;i<lvlGeModels.Count;i++)
                {
                    LvlModel lvlModel = lvlGeModels[i] as LvlModel;
                    if (lvlModel.InGame == null)
                    {
                        lvls.Add(lvlModel);
                    }
                }
            }

            if(selectors == null)
            {
                List<GEModel> selectorGeModels = modelManager.getModels(typeof(InGameSelectorModel));
                selectors = new List<InGameSelectorModel>();
                for (int i = 0; i < selectorGeModels.Count; i++)
                {
                    InGameSelectorModel selectorModel = selectorGeModels[i] as InGameSelectorModel;
                    if (selectorModel.InGame == null)
                    {
                        selectors.Add(selectorModel);
                    }
                }
            }
            lvlQueue = new Queue<LvlModel>(lvls);
            selectorQueue = new Queue<InGameSelectorModel>(selectors);
            // If both queues are empty, LoadNextLvl reports success at once and progress is never
            // reported.
            startLvlCount = lvlQueue.Count + selectorQueue.Count;
            LoadNextLvl();
        }

        private void LoadNextLvl()
        {
            if (lvlQueue.Count > 0)
            {
                // Peek keeps the item at the head until its callback runs; that callback dequeues
                // from the same queue, levels while any remain and then selectors.
                modelManager.LoadInGameModel(lvlQueue.Peek(), onInGameModelLoadingComplete);
            }
            else if(selectorQueue.Count > 0)
            {
                modelManager.LoadInGameModel(selectorQueue.Peek(), onInGameModelLoadingComplete);
            }
            else
            {
                onSuccessLoading();
            }
        }

        private void onInGameModelLoadingComplete(InGameModel inGame)
        {
            if (inGame != null)
            {
                if (lvlQueue.Count > 0)
                {
                    lvlQueue.Dequeue();
                }
                else if(selectorQueue.Count > 0)
                {
                    selectorQueue.Dequeue();
                }
                onLoadingProgressing();
                LoadNextLvl();
            }
            else
            {
                if (lvlQueue.Count > 0)
                    lvlQueue.Dequeue();
                else if (selectorQueue.Count > 0)
                    selectorQueue.Dequeue();
                // The empty message raises the failure callback without writing a log line, and
                // loading continues with the next item.
                onFailureLoading(string.Empty);
                LoadNextLvl();
            }
        }

        private void onLoadingProgressing()
        {
            if (LoadingProgressedEvent != null)
                LoadingProgressedEvent(1.0f - (float)(lvlQueue.Count + selectorQueue.Count) / startLvlCount);
        }

        private void onFailureLoading(string msgError)
        {
            if(!string.IsNullOrEmpty(msgError))
                UnityEngine.Debug.LogWarning(msgError);
            if (LoadingFailureCompletedEvent != null)
                LoadingFailureCompletedEvent();
        }

        private void onSuccessLoading()
        {
            DebugConsole.Log("inGameModel loading success complete");
            if (LoadingSuccessCompletedEvent != null)
                LoadingSuccessCompletedEvent();
        }

    }
}
