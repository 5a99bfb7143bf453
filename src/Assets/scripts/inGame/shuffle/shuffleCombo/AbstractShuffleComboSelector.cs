/*
 * Base component for one kind of swap combo. ValidateShuffle rejects pairs with a missing
 * position, cell or block and passes the rest to the subclass's CheckRequiredBlocks. Priority sets
 * the selector's order in the controller. ComboFactory points to the factory on the same
 * GameObject, which RequireComponent ensures is present.
 */
using Assets.scripts.inGame;
using Assets.scripts.inGame.shuffle;
using UnityEngine;

namespace Assets.Scripts.inGame.shuffle.shuffleCombo
{
    [RequireComponent(typeof(AbstractShuffleComboFactory))]
    public abstract class AbstractShuffleComboSelector : MonoBehaviour
    {
        public int priority;
        
        public AbstractShuffleComboFactory ComboFactory
        {
            get { return comboFactory; }
        }

        /// <summary>
        /// Null until Start runs.
        /// </summary>
        private AbstractShuffleComboFactory comboFactory;
        
        public int Priority {
            get { return priority; }
        }
        
        public Block TargetBlock { get; set; }
        public CellPosition TargetCellPosition { get; set; }
        
        public Block OtherBlock { get; set; }
        public CellPosition OtherCellPosition { get; set; }
        
        public CellPosition EffectTargetCellPosition { get; set; }


        public bool ValidateShuffle(CellPosition fCellPos, CellPosition sCellPos)
        {
            if (fCellPos == null || fCellPos.cell == null || fCellPos.cell.block == null ||
                sCellPos == null || sCellPos.cell == null || sCellPos.cell.block == null)
            {
                return false;
            }

            return CheckRequiredBlocks(fCellPos, sCellPos);
        }
        
        protected abstract bool CheckRequiredBlocks(CellPosition fCellPos, CellPosition sCellPos);

        /// <summary>
        /// Overrides should call this so that ComboFactory gets set.
        /// </summary>
        protected virtual void Start()
        {
            comboFactory = GetComponent<AbstractShuffleComboFactory>();
        }
    }
}
