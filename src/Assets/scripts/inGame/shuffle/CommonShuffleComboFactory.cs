/*
 * Builds a CommonShuffleCombo from group parameters set in the inspector, and resolves each
 * group's target cells and effect through the combo selector's last match. CreateCombo reads the
 * target block, target cell and other cell from that selector and turns each ComboGroupParams
 * entry into a ComboGroup. It can also mark either swapped block to be destroyed when the combo
 * activates. A group's target cells come from a list of search rules whose results are merged in
 * order without duplicates. Start must run before CreateCombo, because Start is where
 * comboSelector is fetched.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.inGame.gridElement.blocks.behaviour;
using Assets.Scripts.inGame.shuffle.shuffleCombo;
using UnityEngine;
namespace Assets.scripts.inGame.shuffle
{
    public class CommonShuffleComboFactory : AbstractShuffleComboFactory
    {
        /// <summary>
        /// When true, the selector's TargetBlock is marked for destruction at activation;
        /// destroyOther does the same for OtherBlock.
        /// </summary>
        public bool destroyTarget = false;
        public bool destroyOther = false;

        public ComboGroupParams[] comboParams;
        public AbstractBlockSetter blockSetter;
        public AbstractShuffleComboSelector comboSelector;

        /// <summary>
        /// The fCellPos and sCellPos arguments are not read. Positions and blocks come from
        /// comboSelector, so it must already describe the swapped pair, as its CheckRequiredBlocks
        /// sets it.
        /// </summary>
        public override AbstractShuffleCombo CreateCombo(CellPosition fCellPos, CellPosition sCellPos, bool carpet)
        {
            CommonShuffleCombo combo = new CommonShuffleCombo(GetComboGroups(comboParams), blockSetter,
                comboSelector.TargetBlock.blockModel, comboSelector.TargetCellPosition,
                comboSelector.OtherCellPosition, comboSoundVariation, carpet);
            if (destroyTarget)
            {
                combo.MarkBlockForDestructAtActivation(comboSelector.TargetBlock);
            }
            if (destroyOther)
            {
                combo.MarkBlockForDestructAtActivation(comboSelector.OtherBlock);
            }
            return combo;
        }

        protected override void Start()
        {
            base.Start();
            // Replaces any selector assigned in the inspector with the one on this GameObject,
            // after base.Start has run.
            comboSelector = GetComponent<AbstractShuffleComboSelector>();
        }

        /// <summary>
        /// Produces one ComboGroup per entry, in the same order. An entry without a groupEffect
        /// gets a null effect; otherwise its effect is created for the selector's
        /// EffectTargetCellPosition and TargetBlock.
        /// </summary>
        protected ComboGroup[] GetComboGroups(ComboGroupParams[] comboGroupParams)
        {
            ComboGroup[] cg = new ComboGroup[comboGroupParams.Length];
            for (int i = 0; i < comboGroupParams.Length; ++i)
            {
                cg[i] = new ComboGroup(GetTargetCellPositions(comboGroupParams[i].targetParams),
                    comboGroupParams[i].groupEffect == null
                        ? null
                        : comboGroupParams[i].groupEffect.CreateComboEffect(
                            comboSelector.EffectTargetCellPosition,
                            comboSelector.TargetBlock),
                    comboGroupParams[i].comboAction, comboGroupParams[i].comboFlowType, comboGroupParams[i].startDelay,
                    comboParams[i].specialConversions);
            }
            return cg;
        }

        /// <summary>
        /// Runs each search rule in turn and merges the results in first-seen order; a rule type
        /// with no case adds nothing. Most rules search around TargetCellPosition, but byView
        /// searches around OtherCellPosition. Example: allAround followed by hLine over the same
        /// row keeps each shared cell once, at the place where allAround put it.
        /// </summary>
        protected CellPosition[] GetTargetCellPositions(CellPositionSearchParams[] searchParams)
        {
            List<CellPosition> targets = new List<CellPosition>();
            for (int i = 0; i < searchParams.Length; ++i)
            {
                switch (searchParams[i].searchRule)
                {
                    case CellPositionSearchRuleType.allAround:
                        AddToTargetList(targets,
                            GetCellPositionsAround(comboSelector.TargetCellPosition, searchParams[i].radius));
                        break;
                    case CellPositionSearchRuleType.byId:
                        AddToTargetList(targets,
                            GetCellPositionsAroundById(comboSelector.TargetCellPosition, searchParams[i].radius));
                        break;
                    case CellPositionSearchRuleType.byLinkBit:
                        AddToTargetList(targets,
                            GetCellPositionsAroundByLinkBit(comboSelector.TargetCellPosition, searchParams[i].radius));
                        break;
                    case CellPositionSearchRuleType.hLine:
                        AddToTargetList(targets,
                            GetCellPositionsInLineH(comboSelector.TargetCellPosition, searchParams[i].radius,
                                searchParams[i].length));
                        break;
                    case CellPositionSearchRuleType.vLine:
                        AddToTargetList(targets,
                            GetCellPositionsInLineV(comboSelector.TargetCellPosition, searchParams[i].radius,
                                searchParams[i].length));
                        break;
                    case CellPositionSearchRuleType.otherCell:
                        // When the other block is a firework, the target position is stored on
                        // that block before the other cell is added as this rule's only target.
                        FireworkBlock fb = comboSelector.OtherBlock as FireworkBlock;
                        if (fb != null)
                        {
                            fb.shuffleCell = comboSelector.TargetCellPosition;
                        }
                        AddToTargetList(targets, new List<CellPosition>() {comboSelector.OtherCellPosition});
                        break;
                    case CellPositionSearchRuleType.byView:
                        AddToTargetList(targets,
                            GetCellPositionsAroundByView(comboSelector.OtherCellPosition, searchParams[i].viewName,
                                searchParams[i].radius));
                        break;
                }
            }
            return targets.ToArray();
        }

        /// <summary>
        /// Appends only cells not already present, as List.Contains judges them, so repeated rules
        /// or overlapping shapes never add a cell twice.
        /// </summary>
        protected void AddToTargetList(List<CellPosition> targets, List<CellPosition> addTargets)
        {
            for (int i = 0; i < addTargets.Count; ++i)
            {
                if (!targets.Contains(addTargets[i]))
                {
                    targets.Add(addTargets[i]);
                }
            }
        }
    }
}
