/*
 * Keeps, for each character name, the set of idle items that can currently start for that
 * character, filled by filler components. Init first creates an empty set for every main and
 * additional character name that any filler declares. It then lets each filler initialise, and
 * fillers push items in through UpdateIdleContainer, which later changes also use. IdleItem
 * carries its own priority and cooldown counters, which TryResetPriority and SetOnCooldown change.
 */
using System.Collections.Generic;
using UnityEngine;

using DS = PixelCrushers.DialogueSystem;

namespace Lobby
{
    [RequireComponent(typeof(IsoIdleObject))]
    public class DynamicIdleContainer : MonoBehaviour
    {
        /// <summary>
        /// Assigned by hand or through the Get fillers menu, and Init reads every element.
        /// </summary>
        public IdleContainerFiller[] fillers;

        /// <summary>
        /// Rebuilt from scratch by each Init and not saved with the object.
        /// </summary>
        [System.NonSerialized]
        public Dictionary<string, HashSet<IdleItem>> groups;

        public void Init()
        {
            // Keys are created up front because UpdateIdleContainer indexes groups directly, and
            // an unknown name would throw KeyNotFoundException.
            groups = new Dictionary<string, HashSet<IdleItem>>();

            for (int i = fillers.Length - 1; i >= 0; i--)
            {
                IdleItem[] fillerItems = fillers[i].IdleItems;

                for (int j = fillerItems.Length - 1; j >= 0; j--)
                {
                    if (!groups.ContainsKey(fillerItems[j].mainCharacterName))
                    {
                        groups[fillerItems[j].mainCharacterName] = new HashSet<IdleItem>();
                    }

                    // Init reads this array for every item, whatever its start condition, so it
                    // must be non-null even when it is empty.
                    string[] additionalCharacters = fillerItems[j].additionalCharacterNames;
                    for (int k = additionalCharacters.Length - 1; k >= 0; k--)
                    {
                        if (!groups.ContainsKey(additionalCharacters[k]))
                        {
                            groups[additionalCharacters[k]] = new HashSet<IdleItem>();
                        }
                    }
                }
            }

            // Fillers are initialised only after every key exists, because their Init may push
            // items into groups straight away.
            for (int i = fillers.Length - 1; i >= 0; i--)
            {
                fillers[i].Init(this);
            }
        }

        /// <summary>
        /// Removals run before additions, so an item that is in both lists ends up present. Null
        /// lists are skipped. Because groups are HashSets, adding an item twice or removing an
        /// absent one changes nothing.
        /// </summary>
        public void UpdateIdleContainer(List<IdleItem> idlesToAdd, List<IdleItem> idlesToRemove)
        {
            if (idlesToRemove != null)
            {
                for (int i = idlesToRemove.Count - 1; i >= 0; i--)
                {
                    IdleItem idle = idlesToRemove[i];
                    switch (idle.startCondition)
                    {
                        case (IdleItem.StartCondition.everybodyIsFree):
                            groups[idle.mainCharacterName].Remove(idle);
                            break;

                        // Only someoneIsFree items are also filed under their additional
                        // characters. everybodyIsFree and mainIsFree items are filed only under
                        // the main character.
                        case (IdleItem.StartCondition.someoneIsFree):
                            groups[idle.mainCharacterName].Remove(idle);
                            for (int j = idle.additionalCharacterNames.Length - 1; j >= 0; j--)
                            {
                                groups[idle.additionalCharacterNames[j]].Remove(idle);
                            }
                            break;

                        case (IdleItem.StartCondition.mainIsFree):
                            groups[idle.mainCharacterName].Remove(idle);
                            break;
                    }
                }
            }

            if (idlesToAdd != null)
            {
                for (int i = idlesToAdd.Count - 1; i >= 0; i--)
                {
                    IdleItem idle = idlesToAdd[i];
                    switch (idle.startCondition)
                    {
                        case (IdleItem.StartCondition.everybodyIsFree):
                            groups[idle.mainCharacterName].Add(idle);
                            break;

                        case (IdleItem.StartCondition.someoneIsFree):
                            groups[idle.mainCharacterName].Add(idle);
                            for (int j = idle.additionalCharacterNames.Length - 1; j >= 0; j--)
                            {
                                groups[idle.additionalCharacterNames[j]].Add(idle);
                            }
                            break;

                        case (IdleItem.StartCondition.mainIsFree):
                            groups[idle.mainCharacterName].Add(idle);
                            break;
                    }
                }
            }
        }

        [ContextMenu("Get fillers")]
        public void GetAllFillers()
        {
            // Replaces the array with every IdleContainerFiller on this same GameObject.
            fillers = GetComponents<IdleContainerFiller>();
        }

        /// <summary>
        /// Unity calls Reset when the component is added or reset in the editor. Here it links this
        /// container into the required IsoIdleObject.
        /// </summary>
        private void Reset()
        {
            IsoIdleObject idleObj = GetComponent<IsoIdleObject>();

            if (idleObj == null)
            {
                Debug.LogError("failed to get IsoIdleObject");
                return;
            }

            idleObj.idleContainer = this;
        }
    }

    /// <summary>
    /// Supplies IdleItems for the container's key set, and from Init on it can push changes through
    /// idleContainer.
    /// </summary>
    public abstract class IdleContainerFiller : MonoBehaviour
    {
        protected DynamicIdleContainer idleContainer;
        public abstract IdleItem[] IdleItems
        {
            get;
        }

        /// <summary>
        /// Overrides must call this first so that idleContainer is set before they update it.
        /// </summary>
        public virtual void Init(DynamicIdleContainer idleContainer)
        {
            this.idleContainer = idleContainer;
        }
    }

    [System.Serializable]
    public class IdleItem
    {
        public string idleName;
        public int priority;
        public int cooldown = 1;

        public StartCondition startCondition;
        public string mainCharacterName;
        public string[] additionalCharacterNames; 

        [System.NonSerialized]
        public int currentCooldown;

        /// <summary>
        /// -1 marks an item whose priority has not been set yet, and neither runtime counter is
        /// saved.
        /// </summary>
        [System.NonSerialized]
        public int currentPriority = -1;

        /// <summary>
        /// The first call on a fresh item copies priority at once. After SetOnCooldown with
        /// cooldown 2, the calls count currentCooldown 2→1 and 1→0, and the third call restores
        /// priority.
        /// </summary>
        public void TryResetPriority()
        {
            if (currentPriority < 0)
            {
                currentPriority = priority;
                return;
            }

            if (currentCooldown > 0)
            {
                --currentCooldown;
            }
            else
            {
                currentPriority = priority;
            }
        }

        /// <summary>
        /// Drops the current priority to 0 and arms the countdown that TryResetPriority consumes.
        /// </summary>
        public void SetOnCooldown()
        {
            currentCooldown = cooldown;
            currentPriority = 0;
        }

        public enum StartCondition
        {
            everybodyIsFree,
            someoneIsFree,
            mainIsFree
        }
    }


}
