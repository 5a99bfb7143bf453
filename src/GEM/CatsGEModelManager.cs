/*
 * Extends the model manager so that, after its base linking, quest models are wired to the
 * transitions that connect them. It also returns the levels of an episode in level-number order.
 */
using Assets.Modules.utils;
using Assets.Modules.utils.singletone;
using Assets.Scripts.GEManagerImpl.geModelManager.models;
using UnityEngine;
using System.Collections.Generic;
using System;

namespace GEM
{
	/// <summary>
	/// Adds quest linking on top of the level-order linking, done under the same lock as the models.
	/// </summary>
	public class CatsGEModelManager : QUAVATRAModelManager
	{
        override public void LinkModels() {
            lock (models)
            {
                base.LinkModels();
                LinkQuests();
            }
        }

        /// <summary>
        /// A transition is linked only when both its src and its dst name existing QuestModels;
        /// otherwise it is skipped silently. Linking fills each quest's child or parent transition
        /// list and the transition's quest references, then CalcQuestDelta runs.
        /// </summary>
        void LinkQuests() {
            List<GEModel> tl = getModels(typeof(Transition));

            foreach (GEModel m in tl) {
                Transition t = m as Transition;
                
                QuestModel sq = getModelByName(typeof(QuestModel), t.src) as QuestModel;
                if (sq == null) continue;
                
                QuestModel dq = getModelByName(typeof(QuestModel), t.dst) as QuestModel;
                if (dq == null) continue;

                sq.childTransitions.Add(t);
                dq.parentTransitions.Add(t);

                t.SourceQuest = sq;
                t.DestinationQuest = dq;

            }

            CalcQuestDelta();
        }

        /// <summary>
        /// Does nothing until the manager reports IsLoaded; otherwise passes all quest models and
        /// DialogueFactoriesController.fgID to a new ProgressByStarsSetter.
        /// </summary>
        public void CalcQuestDelta() {
            if (!IsLoaded) return;

            var ql = getModels(typeof(QuestModel));

            int fgID = DialogueFactoriesController.fgID;
            var calc = new ProgressByStarsSetter(ql,fgID);

        }

        public List<LvlModel> GetEpisodeLevels(EpisodeModel episode)
        {
            var ll = getModels(typeof (LvlModel));
            List < LvlModel > lvls = new List<LvlModel>();
            foreach (GEModel m in ll) {
                if (  ( m as LvlModel).Episode == episode) {
                    lvls.Add(m as LvlModel);
                }
            }

            // Sorts ascending by calcLvlNumber. List.Sort is unstable, so levels with the same
            // number may come back in either order.
            lvls.Sort((m1, m2) => {
                            int lm1 = m1.calcLvlNumber();
                            int lm2 = m2.calcLvlNumber();
                            if (lm1 < lm2) return -1;
                            if (lm1 == lm2) return 0;
                            return 1;
                        });


            return lvls;
        }

    }
}
