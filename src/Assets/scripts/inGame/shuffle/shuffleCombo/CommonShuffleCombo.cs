/*
 * Turns combo groups into combo actions (conversion, conversion plus damage, or damage) and runs
 * them. Each action either starts on Activate or waits for the group just before it to complete.
 * The cells targeted by all actions, plus the two cells passed in, are locked from construction
 * until the combo completes or is cleaned up. Finished actions are set to null in comboActions,
 * and once every slot is null the combo completes.
 */
using Assets.Scripts.inGame.grid;
using System.Collections.Generic;
using Assets.scripts.inGame;
using Assets.scripts.inGame.shuffle;

namespace Assets.Scripts.inGame.shuffle.shuffleCombo
{
    public class CommonShuffleCombo : AbstractShuffleCombo
    {
        protected AbstractComboAction[] comboActions;
        /// <summary>
        /// Per action, the index of the action it waits for, or -1 to start on Activate.
        /// </summary>
        protected int[] actionChains;
        protected AbstractBlockSetter blockSetter;
        protected BlockModel blockModel;

        /// <summary>
        /// Cached lock set; it is rebuilt only when null or when a rebuild is forced.
        /// </summary>
        protected HashSet<CellPosition> affectedCellPosition;


        public CommonShuffleCombo(ComboGroup[] comboGroups, AbstractBlockSetter blockSetter, BlockModel blockModel, CellPosition targetCellPos, CellPosition otherCellPos, string comboSoundVariation, bool carpet = false)
            :base(targetCellPos, otherCellPos, comboSoundVariation)
        {
            this.blockSetter = blockSetter;
            this.blockModel = blockModel;
            CreateComboActions(comboGroups, carpet);
            // Cells are locked at construction, before Activate.
            LockAffectedCellPositions(true);
        }

        public override void Activate(InGameGrid grid)
        {
            base.Activate(grid);

            for (int i = 0; i < comboActions.Length; i++)
            {
                // Only unchained actions start here; chained ones start from
                // OnComboActionCompleted.
                if(actionChains[i] == -1)
                    comboActions[i].StartAction();
            }
        }

        public override HashSet<CellPosition> GetAffectedCellPositions()
        {
            // Null slots from finished actions add nothing, so a rebuild covers only pending
            // targets plus the two combo cells.
            affectedCellPosition = new HashSet<CellPosition>();
            for(int i = 0; i < comboActions.Length; i++)
            {
                for (int j = 0; comboActions[i] != null && j < comboActions[i].Targets.Length; j++)
                {
                    affectedCellPosition.Add(comboActions[i].Targets[j]);
                }
            }
            affectedCellPosition.Add(targetCellPos);
            affectedCellPosition.Add(otherCellPos);
            return affectedCellPosition;
        }
        
        protected void CreateComboActions(ComboGroup[] groups, bool carpet)
        {
            comboActions = new AbstractComboAction[groups.Length];
            actionChains = new int[groups.Length];

            for (int i = 0; i < groups.Length; i++)
            {
                switch (groups[i].comboAction)
                {
                    case ComboActionType.conversion:
                        comboActions[i] = new ConversionComboAction(blockModel, groups[i].specialConversions, blockSetter, groups[i].targets, groups[i].groupEffect, groups[i].startDelay);
                        break;
                    case ComboActionType.conversionAndDamage:
                        comboActions[i] = new ConversionAndDamageComboAction(blockModel, groups[i].specialConversions, blockSetter, groups[i].targets, groups[i].groupEffect, groups[i].startDelay);
                        break;
                    case ComboActionType.damage:
                        comboActions[i] = new DamageComboAction(groups[i].targets, groups[i].groupEffect, groups[i].startDelay, carpet);
                        break;
                    default:
                        break;
                }
                comboActions[i].ComboActionCompleted += OnComboActionCompleted;

                switch (groups[i].comboFlowType)
                {
                    case ComboFlowType.afterPrevious:
                        // A first group marked afterPrevious gets 0 - 1 = -1, so it starts on
                        // Activate like startOnActivate.
                        actionChains[i] = i - 1;
                        break;
                    case ComboFlowType.startOnActivate:
                    default:
                        actionChains[i] = -1;
                        break;
                }
            }
        }

        /// <summary>
        /// Clears the finished action's slot and starts every action chained to that index; for
        /// example, chains [-1,0,1] run actions 0, 1 and 2 in sequence.
        /// </summary>
        protected void OnComboActionCompleted(AbstractComboAction comboAction)
        {
            comboAction.ComboActionCompleted -= OnComboActionCompleted;

            for(int i = 0; i < comboActions.Length; i++)
            {
                if(comboActions[i] == comboAction)
                {
                    comboActions[i] = null;
                    for(int j = 0; j < actionChains.Length; j++)
                    {
                        if(actionChains[j] == i)
                        {
                            comboActions[j].StartAction();
                        }
                    }
                }
            }

            CheckForCompletion();
        }

        protected void CheckForCompletion()
        {
            for(int i = 0; i < comboActions.Length; i++)
            {
                // Returns at the first pending action; completion happens only when every slot is
                // null.
                if (comboActions[i] != null)
                    return;
            }

            CompleteCombo();
        }

        protected override void CompleteCombo()
        {
            LockAffectedCellPositions(false);
            base.CompleteCombo();
        }

        protected void LockAffectedCellPositions(bool toLock, bool force = false)
        {
            // With force, the set is rebuilt from the current targets before the lock state is
            // applied.
            if (affectedCellPosition == null || force)
                GetAffectedCellPositions();

            foreach (CellPosition pos in affectedCellPosition)
                pos.IsLock = toLock;
        }
        protected override void CleanUp()
        {
            // Unlocks first, then unhooks and aborts the pending actions so they cannot call back
            // into this combo.
            LockAffectedCellPositions(false, false);
            for(int i = 0; i < comboActions.Length; i++)
            {
                if (comboActions[i] == null)
                    continue;
                comboActions[i].ComboActionCompleted -= OnComboActionCompleted;
                comboActions[i].Abort();
            }
            base.CleanUp();
        }

        public void RemoveCellPositions(List<CellPosition> cellpos)
        {
            // Unlocks with the old set, shrinks every pending action's targets, then relocks with
            // a forced rebuild, so removed cells end up unlocked while the two combo cells stay
            // locked.
            LockAffectedCellPositions(false, false);
            for(int i = 0; i < comboActions.Length; ++i)
            {
                if (comboActions[i] != null)
                    comboActions[i].RemoveTargets(cellpos);
            }
            LockAffectedCellPositions(true, true);
        }
    }
}
