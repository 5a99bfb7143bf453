/*
 * Debug tool that adds or removes characters whose IsoAlive Name is "captain". Each public button
 * stores the action to run in currentAction and then calls ActivateTool. ActivateTool's ToolAction
 * finds the first such character, runs the stored action and reports completion. That first
 * character is cached in mainCat and serves both as the template for clones and as the character
 * to hide when nothing else is left.
 */
using System;
using System.Collections.Generic;
using Assets.Modules.utils;
using Assets.Modules.utils.singletone;
using UnityEngine;

namespace Assets.Scripts.DebugTools
{
    public class CatTestController : BaseDebugTool
    {
        private Action currentAction;
        private IsoAlive mainCat;

        private string isoAliveName = "captain";

        public void AddCat()
        {
            currentAction = AddAction;
            ActivateTool();
        }

        public void DisableCat()
        {
            currentAction = DeactivateAction;
            ActivateTool();
        }

        /// <summary>
        /// CompleteAction runs even when no character was found, so the tool reports itself as used
        /// either way.
        /// </summary>
        protected override void ToolAction()
        {
            //Some short init

            if (TryFindMainCat())
            {
                currentAction.Invoke();
            }

            CompleteAction();
        }

        void AddAction()
        {
            // When the main character is visible, a copy is placed under the same parent;
            // otherwise the hidden original is shown again and its Start is re-run through
            // SendMessage.
            if (mainCat.gameObject.activeInHierarchy)
            {
                Transform newCat = Instantiate(mainCat.gameObject).transform;
                newCat.parent = mainCat.transform.parent;
            }
            else
            {
                mainCat.gameObject.SetActive(true);
                mainCat.SendMessage("Start");
            }
        }

        void DeactivateAction()
        {
            IsoAlive[] targets = FindTargets();
            // Clones go first: a found character other than mainCat is destroyed, and mainCat is
            // hidden only when it is the first match or nothing is found.
            if (targets.Length > 0 && targets[0] != mainCat)
            {
                Destroy(targets[0].gameObject);
            }
            else
            {
                mainCat.gameObject.SetActive(false);
            }
        }

        private bool TryFindMainCat()
        {
            if (mainCat != null)
            {
                return true;
            }

            IsoAlive[] allAlive = FindTargets();

            Debug.Log("CATS: " + allAlive.Length);

            if (allAlive.Length == 0)
            {
                Debug.LogError("No isoAlive");
                return false;
            }

            mainCat = allAlive[0];
            return true;
        }

        IsoAlive[] FindTargets()
        {
            var allTargets = FindObjectsOfType<IsoAlive>();
            var outTargets = new List<IsoAlive>();
            for (int i = 0; i < allTargets.Length; i++)
            {
                if (allTargets[i].Name == isoAliveName)
                {
                    outTargets.Add(allTargets[i]);
                }
            }

            return outTargets.ToArray();
        }
    }
}
