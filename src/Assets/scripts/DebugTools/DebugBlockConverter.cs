/*
 * Lets a tester rebuild the blocks of chosen cells with a chosen generation rule. ToolAction
 * gathers every BaseBlockGenerationRule in the scene and shows one button per rule name, along
 * with a cancel button. Picking a name stores the first rule with that name. After a delayed call,
 * the tool subscribes to touch-up on every cell position of the current sector. Each qualifying
 * touch runs the rule on that cell's block stack and passes the result to blockSetter. The
 * selection stays active across touches until OnCancelButton unsubscribes and completes the
 * action.
 */
using Assets.Modules.utils;
using Assets.Modules.utils.singletone;
using Assets.Scripts.inGame.grid;
using UnityEngine;

namespace Assets.Scripts.DebugTools
{
    public class DebugBlockConverter : BaseDebugTool
    {
        public BaseBlockSetter blockSetter;
        public DebugButtonsContainer buttonsContainer;
        private BaseBlockGenerationRule[] generators;
        /// <summary>
        /// Only color blocks whose view is one of these names can be converted.
        /// </summary>
        private string[] blockViews =
        {
            "blueBlock",
            "redBlock",
            "cyanBlock",
            "yellowBlock",
            "purpleBlock",
            "greenBlock",
            "blackBlock"
        };

        private BaseBlockGenerationRule selectedGenerator;

        public GameObject cancelButton;

        private static InGameGrid Grid
        {
            get { return (InGameGrid) SceneComponentProvider.GetComponent(typeof (InGameGrid)); }
        }

        protected override void ToolAction()
        {
            generators = GameObject.FindObjectsOfType<BaseBlockGenerationRule>();
            // When the scene has no rules, the tool ends at once without showing buttons or the
            // cancel button.
            if (generators == null || generators.Length == 0)
            {
                CompleteAction();
                return;
            }

            string[] genNames = new string[generators.Length];

            for (int i = 0; i < genNames.Length; i++)
            {
                genNames[i] = generators[i].name;
            }

            cancelButton.SetActive(true);
            buttonsContainer.FillAndShow(genNames, OnGeneratorSelected);
        }

        protected override void CompleteAction()
        {
            generators = null;
            selectedGenerator = null;
            base.CompleteAction();
        }

        private void OnGeneratorSelected(string generatorName)
        {
            buttonsContainer.Hide();

            // Names are compared exactly. If several rules share a name, the first one found wins.
            for (int i = 0; i < generators.Length; i++)
            {
                if (generators[i].name == generatorName)
                {
                    selectedGenerator = generators[i];
                    break;
                }
            }

            // Null here means no rule matched, because CompleteAction cleared any earlier
            // selection.
            if (selectedGenerator == null)
            {
                Debug.LogError("Selected generator not found, aborting");
                CompleteAction();
                return;
            }

            // Cells are subscribed only after the delay, so touches that arrive before it are not
            // handled.
            CoroutineRunner.Instance.DelayedCall(SubscribeToCells, 1);
        }

        private void SubscribeToCells()
        {
            Grid.currentSector.allCellPositionList.ForEach(cellPos => { cellPos.onTouchUpEvent += OnTouchUp; });
        }

        private void UnSubscribeFromCells()
        {
            Grid.currentSector.allCellPositionList.ForEach(cellPos => { cellPos.onTouchUpEvent -= OnTouchUp; });
        }

        private bool ValidateCell(CellPosition cp)
        {
            // The checks are ordered so each member access happens only after its owner is known
            // to be non-null.
            return cp != null
                   && cp.cell != null
                   && cp.cell.block != null
                   && cp.cell.block.blockModel.Type == "colorBlock"
                   && ValidateView(cp.cell.block.blockModel.View);
        }

        private bool ValidateView(string v)
        {
            for (int i = 0; i < blockViews.Length; i++)
            {
                if (v == blockViews[i])
                {
                    return true;
                }
            }
            return false;
        }

        void OnTouchUp(CellPosition cellPos)
        {
            if (ValidateCell(cellPos))
            {
                Generate(cellPos);
            }
        }

        public void OnCancelButton()
        {
            cancelButton.SetActive(false);
            UnSubscribeFromCells();
            CompleteAction();
        }

        /// <summary>
        /// Returns quietly if the cell, the setter or the selected rule is missing.
        /// </summary>
        void Generate(CellPosition cp)
        {
            if(cp == null || cp.cell == null || blockSetter == null || selectedGenerator == null)
            {
                return;
            }
            // The cell's BlockStack is passed as the rule's untyped argument.
            blockSetter.setBlocks(selectedGenerator.createBlocks(cp.cell.BlockStack), cp);
        }
    }

}
