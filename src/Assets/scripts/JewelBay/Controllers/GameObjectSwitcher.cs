/*
 * Mirrors this component's enabled state onto a list of other objects. Enabling it activates every
 * non-null target, and disabling it deactivates them. Both methods are public and virtual, so code
 * can also switch the targets directly or a subclass can change the behaviour.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Assets.scripts.JewelBay.Controllers 
{
    public class GameObjectSwitcher : MonoBehaviour
    {
        /// <summary>
        /// Public so that Unity serializes it. Null entries are skipped by both methods.
        /// </summary>
        public List<GameObject> _targetObjects = new List<GameObject>();

        public List<GameObject> TargetGameObjects
        {
            get { return _targetObjects; }
        }

        public virtual void EnableTargets()
        {
            foreach (var elem in TargetGameObjects)
            {
                if (elem == null)
                    continue;

                elem.SetActive(true);
            }
        }

        public virtual void DisableTargets()
        {
            foreach (var elem in TargetGameObjects)
            {
                if (elem == null)
                    continue;

                elem.SetActive(false);
            }
        }

        protected virtual void OnEnable()
        {
            EnableTargets();
        }

        protected virtual void OnDisable()
        {
            DisableTargets();
        }
    }
}
