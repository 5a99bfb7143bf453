using System.Collections.Generic;
using Assets.scripts.lobby.popups.targetPopup;
using UnityEngine;

namespace Assets.scripts.JewelBay.popups.LevelTargets
{
    /// <summary>
    /// The targets of the level about to be played, with the pre-level boosts the player can take
    /// into it.
    /// </summary>
    public class LevelTargetsPopup : WinConditionsPopup
    {
        [SerializeField]
        protected List<PreingameBoostController> preingameBoosts = new List<PreingameBoostController>();

        /// <summary>
        /// The resource names of the boosts switched on, read when the level starts.
        /// </summary>
        public IEnumerable<string> StartBoostUsage
        {
            get
            {
                List<string> usage = new List<string>();
                foreach (var boost in preingameBoosts)
                {
                    if (boost != null && boost.BoostUsage)
                    {
                        usage.Add(boost.ResourceName);
                    }
                }
                return usage;
            }
        }
    }
}
