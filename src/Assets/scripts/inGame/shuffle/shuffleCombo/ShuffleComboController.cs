/*
 * Activates a batch of shuffle combos and raises allCombosActionCompleteEvent once the last of
 * them reports completion, or at once when the batch is empty. The success flag of each completion
 * is not read.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.inGame.grid;
using Assets.Scripts.inGame.shuffle.shuffleCombo;
using UnityEngine;
namespace Assets.Scripts.inGame.shuffle.shuffleCombo
{
    public class ShuffleComboController
    {
        public event Action<ShuffleComboController> allCombosActionCompleteEvent;
        private readonly List<AbstractShuffleCombo> combos;
        private List<AbstractShuffleCombo> activeCombos;

        public ShuffleComboController(List<AbstractShuffleCombo> combos)
        {
            if (combos == null)
            {
                throw new ArgumentNullException("combos");
            }
            this.combos = combos;
        }

        /// <summary>
        /// Every handler is attached before any combo is activated, because a combo may complete
        /// inside its own Activate and its ComboCompleted must already be heard. Activation walks a
        /// copy of the list, since those completions remove entries from activeCombos.
        /// </summary>
        public void activateAllCombos(InGameGrid grid)
        {
            activeCombos = new List<AbstractShuffleCombo>(combos);
            if (activeCombos.Count <= 0)
            {
                if (allCombosActionCompleteEvent != null)
                {
                    allCombosActionCompleteEvent(this);
                }
            }
            else
            {
                activeCombos.ForEach(delegate(AbstractShuffleCombo combo)
                {
                    combo.ComboCompleted += comboCompleteEvent;
                });
                new List<AbstractShuffleCombo>(activeCombos).ForEach(delegate(AbstractShuffleCombo combo)
                {
                    combo.Activate(grid);
                });
            }
        }

        /// <summary>
        /// Detaches from the combo and drops it from the active list; when the count reaches zero
        /// the whole batch is done.
        /// </summary>
        private void comboCompleteEvent(AbstractShuffleCombo combo, bool success)
        {
            combo.ComboCompleted -= comboCompleteEvent;
            activeCombos.Remove(combo);
            if (activeCombos.Count <= 0)
            {
                if (allCombosActionCompleteEvent != null)
                {
                    allCombosActionCompleteEvent(this);
                }
            }
        }
    }
}
