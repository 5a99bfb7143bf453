/*
 * Repaints the coloured blocks of the editor grid at random while avoiding ready-made lines of
 * three. Awake pairs each colour model with its brush. RefillGrid collects the colours the
 * generation settings enable and visits every cell, column by column. For each base cell that is
 * empty or holds an enabled colour, FillCellPos removes the old block. It then paints a random
 * enabled colour that the two previous cells in its row or its column do not already share.
 */
using System.Linq;
using UnityEngine;
using System.Collections.Generic;
using Assets.Scripts.Utils.MVVMUtils;
using System;

namespace Assets.scripts.Match3Editor.InGameEditor4
{
    public class GridFiller : MonoBehaviour 
    {
        [SerializeField]
        EditorGrid grid;
        [SerializeField]
        InGameSettings settings;
        [SerializeField]
        int blockLayer;
        [SerializeField]
        int simpleCellLayer;

        [Header("Elements")]
        [SerializeField]
        MonoBehavioursModelProvider red;
        [SerializeField]
        MonoBehavioursModelProvider green;
        [SerializeField]
        MonoBehavioursModelProvider blue;
        [SerializeField]
        MonoBehavioursModelProvider yellow;
        [SerializeField]
        MonoBehavioursModelProvider purple;
        [SerializeField]
        MonoBehavioursModelProvider cayn;
        [SerializeField]
        MonoBehavioursModelProvider black;

        [Header("Brushes")]
        [SerializeField]
        Brush redB;
        [SerializeField]
        Brush greenB;
        [SerializeField]
        Brush blueB;
        [SerializeField]
        Brush yellowB;
        [SerializeField]
        Brush purpleB;
        [SerializeField]
        Brush caynB;
        [SerializeField]
        Brush blackB;

        /// <summary>
        /// Maps each colour model to the brush that paints it. It is filled in Awake, so RefillGrid
        /// must not run before Awake. Dictionary.Add throws if two providers yield equal models.
        /// </summary>
        private Dictionary<BaseModel, Brush> colorBrusMap;

        private void Awake()
        {
            colorBrusMap = new Dictionary<BaseModel, Brush>();
            colorBrusMap.Add((BaseModel)red.GetModel(typeof(BaseModel)), redB);
            colorBrusMap.Add((BaseModel)green.GetModel(typeof(BaseModel)), greenB);
            colorBrusMap.Add((BaseModel)blue.GetModel(typeof(BaseModel)), blueB);
            colorBrusMap.Add((BaseModel)yellow.GetModel(typeof(BaseModel)), yellowB);
            colorBrusMap.Add((BaseModel)purple.GetModel(typeof(BaseModel)), purpleB);
            colorBrusMap.Add((BaseModel)cayn.GetModel(typeof(BaseModel)), caynB);
            colorBrusMap.Add((BaseModel)black.GetModel(typeof(BaseModel)), blackB);
        }

        public void RefillGrid()
        {
            // Built from the same GetModel calls as the map keys, so the later brush lookup relies
            // on BaseModel equality matching those keys.
            HashSet<BaseModel> colorElementsSet = new HashSet<BaseModel>();
            if (settings.genSettings.IsGenerate("redBlock"))
                colorElementsSet.Add((BaseModel)red.GetModel(typeof(BaseModel)));
            if (settings.genSettings.IsGenerate("greenBlock"))
                colorElementsSet.Add((BaseModel)green.GetModel(typeof(BaseModel)));
            if (settings.genSettings.IsGenerate("blueBlock"))
                colorElementsSet.Add((BaseModel)blue.GetModel(typeof(BaseModel)));
            if (settings.genSettings.IsGenerate("yellowBlock"))
                colorElementsSet.Add((BaseModel)yellow.GetModel(typeof(BaseModel)));
            if (settings.genSettings.IsGenerate("purpleBlock"))
                colorElementsSet.Add((BaseModel)purple.GetModel(typeof(BaseModel)));
            if (settings.genSettings.IsGenerate("cyanBlock"))
                colorElementsSet.Add((BaseModel)cayn.GetModel(typeof(BaseModel)));
            if (settings.genSettings.IsGenerate("blackBlock"))
                colorElementsSet.Add((BaseModel)black.GetModel(typeof(BaseModel)));

            // With at least three colours, at least one always survives the rule checker, which
            // removes at most two (one per direction). With fewer colours the whole refill is
            // skipped and the grid is left unchanged.
            if (colorElementsSet.Count < 3)
                return;

            for (int i = 0; i < grid.Width; i++)
            {
                for (int j = 0; j < grid.Height; j++)
                {
                    FillCellPos(grid[i, j], colorElementsSet);
                }
            }
        }

        void FillCellPos(CellPositionLayout cellPos, HashSet<BaseModel> colorElementsSet)
        {
            var simpleCell = cellPos.ElementLayouts.FirstOrDefault(el => el.Layer == simpleCellLayer);

            // Only positions that have a base cell receive a block.
            if (simpleCell == null)
                return;

            var simpleBlock = cellPos.ElementLayouts.FirstOrDefault(el => el.Layer == blockLayer);

            if (simpleBlock != null)
            {
                var model = (BaseModel)simpleBlock.GetComponent<MonoBehavioursModelProvider>().GetModel(typeof(BaseModel));

                // An enabled colour is cleared so it can be re-rolled. A block whose model is not
                // in the set stays, and the cell is left alone.
                if (colorElementsSet.Contains(model))
                    cellPos.RemoveElementLayout(simpleBlock);
                else
                    return;
            }

            //Rule checker

            var cell1 = grid[cellPos.Column - 1, cellPos.Row];
            // These are the two cells before this one along the row (columns −1 and −2) and along
            // the column (rows −1 and −2). The nested loops visit both pairs earlier in the same
            // pass.
            var cell2 = grid[cellPos.Column - 2, cellPos.Row];

            var cell3 = grid[cellPos.Column, cellPos.Row - 1];
            var cell4 = grid[cellPos.Column, cellPos.Row - 2];

            // Start from every enabled colour and strike out any that would complete a line of
            // three.
            var allowedColors = new HashSet<BaseModel>(colorElementsSet);

            if(cell1 != null && cell2 != null)
            {
                var block1 = cell1.ElementLayouts.FirstOrDefault(el => el.Layer == blockLayer);
                var block2 = cell2.ElementLayouts.FirstOrDefault(el => el.Layer == blockLayer);
                if (block1 != null && block2 != null)
                {
                    var model1 = (BaseModel)block1.GetComponent<MonoBehavioursModelProvider>().GetModel(typeof(BaseModel));
                    var model2 = (BaseModel)block2.GetComponent<MonoBehavioursModelProvider>().GetModel(typeof(BaseModel));

                    // Example: if the two cells to the left both hold red, red is removed, so this
                    // cell cannot make red-red-red.
                    if (model1.Equals(model2))
                        allowedColors.Remove(model1);
                }
            }

            if (cell3 != null && cell4 != null)
            {
                var block3 = cell3.ElementLayouts.FirstOrDefault(el => el.Layer == blockLayer);
                var block4 = cell4.ElementLayouts.FirstOrDefault(el => el.Layer == blockLayer);
                if (block3 != null && block4 != null)
                {
                    var model3 = (BaseModel)block3.GetComponent<MonoBehavioursModelProvider>().GetModel(typeof(BaseModel));
                    var model4 = (BaseModel)block4.GetComponent<MonoBehavioursModelProvider>().GetModel(typeof(BaseModel));

                    if (model3.Equals(model4))
                        allowedColors.Remove(model3);
                }
            }

            if(allowedColors.Count > 0)
            {
                // Picks a random index into an array copy of the allowed set and paints that
                // colour with its mapped brush.
                var randomModel = allowedColors.ToArray()[Assets.Modules.utils.CDRandom.RandomValue(0, allowedColors.Count)];
                colorBrusMap[randomModel].Draw(cellPos, null);
            }
        }
    }
}
