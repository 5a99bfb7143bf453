/*
 * For a pair of cells, picks the selector of highest priority whose ValidateShuffle accepts them,
 * and can have that selector's factory build the combo. Start sorts the selectors by descending
 * priority. Before Start runs, ValidateCombo returns the first match in list order.
 */
using System.Collections.Generic;
using Assets.Modules.utils.singletone;
using Assets.Scripts.inGame.shuffle.shuffleCombo;
using UnityEngine;

namespace Assets.scripts.inGame.shuffle.shuffleCombo
{
    public class BaseShuffleComboFactoryController : MonoBehaviour
    {
        public List<AbstractShuffleComboSelector> factorySelectors;

        /// <summary>
        /// Builds the combo of the first selector that accepts the pair. It is flagged isCarpet when
        /// either cell has a carpet layer.
        /// </summary>
        public AbstractShuffleCombo CreateCombos(CellPosition fCellPos, CellPosition sCellPos)
        {
            AbstractShuffleComboSelector selector = ValidateCombo(fCellPos, sCellPos);

            bool isCarpet = false;
            
            if (selector != null)
            {
                isCarpet = CheckCarpet(fCellPos) || CheckCarpet(sCellPos);
            }
            
            // Returns null when no selector matches. isCarpet is computed only when one does.
            return selector == null ? null : selector.ComboFactory.CreateCombo(fCellPos, sCellPos, isCarpet);
        }

        public AbstractShuffleComboSelector ValidateCombo(CellPosition fCellPos, CellPosition sCellPos)
        {
            // A linear scan in which the first match wins.
            for (int i = 0; i < factorySelectors.Count; i++)
            {
                if (factorySelectors[i].ValidateShuffle(fCellPos, sCellPos))
                {
                    return factorySelectors[i];
                }
            }

            return null;
        }

        void Start()
        {
            // List.Sort is not stable, so selectors with equal priority may end up in any order.
            factorySelectors.Sort(delegate(AbstractShuffleComboSelector sf1, AbstractShuffleComboSelector sf2)
            {
                // Higher priority sorts first; equal priorities compare as equal.
                return sf2.Priority.CompareTo(sf1.Priority);
            });
        }

        private bool CheckCarpet(CellPosition cp)
        {
            var itCell = cp.cell;
            // Walks from cp.cell through each decoratedCell in turn. For example, a cell whose
            // decoratedCell has type "carpetCell" returns true on the second step.
            while (itCell != null)
            {
                if (itCell.cellModel.Type == "carpetCell")
                    return true;
                
                itCell = itCell.decoratedCell;
            }

            return false;
        }
    }
}
