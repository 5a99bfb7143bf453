/*
 * Brush that builds a conveyer path on the editor grid. Each Draw clones a template element layout
 * onto a cell, appends the cell's column and row to the conveyer model's chain if not already
 * there, and labels the clone with its 1-based chain position. Start must run before Draw, as it
 * loads the conveyer model and tints the template with the conveyer's color. Removing an element
 * drops its chain entry and renumbers the remaining clones by their order in layouts.
 */
using System.Collections.Generic;
using Assets.Scripts.Utils.MVVMUtils;
using Assets.scripts.inGame;
using UnityEngine;

namespace Assets.scripts.Match3Editor.InGameEditor4 {
    public class ConveyerElementLayoutSetterBrush : Brush {
        [SerializeField]
        MonoBehavioursModelProvider MBMP;
        [SerializeField]
        public ConveyerCellElementLayout elementLayout;
        public List<ConveyerCellElementLayout> layouts;
        InGameConveyerModel conveyer;
        public override bool Draw(CellPositionLayout cellPosL, BaseModel baseModel = null){
            if (cellPosL == null){ return false; }
            // A cell can hold only one conveyer element; a second Draw on it returns false.
            if (cellPosL.GetComponentInChildren<ConveyerCellElementLayout>() != null) {return false;}
            var nuLayout = NGUITools.AddChild(gameObject, elementLayout.gameObject).GetComponent<ConveyerCellElementLayout>();

            cellPosL.AddElementLayout(nuLayout);
            var pair = new InGameConveyerModel.RowColPair();
            
            pair.Col = cellPosL.Column;
            pair.Row = cellPosL.Row;
            // Skips an existing pair, so redrawing a saved chain labels each cell by its current
            // index instead of extending the chain.
            if(!conveyer.conveyerChain.Contains(pair)){
                conveyer.conveyerChain.Add(pair);
            }
            nuLayout.SetCellNum(conveyer.conveyerChain.IndexOf(pair) + 1);
            layouts.Add(nuLayout);
            return true;
        }
        /// <summary>
        /// Labels are then reassigned in layouts order: if clones 1, 2, 3 exist and 2 is removed,
        /// the remaining ones read 1 and 2.
        /// </summary>
        public void RemoveElementFromChain(ConveyerCellElementLayout el, int col, int row) {
            layouts.Remove(el);
            for (int i = 0; i < conveyer.conveyerChain.Count; i++) {
                if (conveyer.conveyerChain[i].Col == col && conveyer.conveyerChain[i].Row == row) {
                    conveyer.conveyerChain.RemoveAt(i);
                    break;
                }
            }
            RecalcElementLabels();
        }

        void Start() {
            var uiSprite = elementLayout.GetComponent<UI2DSprite>();
            conveyer =(InGameConveyerModel) MBMP._baseModel;
            uiSprite.color = InGameConveyerModel.getColorByEnum( conveyer.color );
            // Clones made in Draw copy the template, so they carry this tint and this brush
            // reference.
            elementLayout.brush = this;
        }
        public void Init(){
            foreach (var layout in layouts) {
                if (layout != null) {
                    Destroy(layout.gameObject);
                }
            }
            layouts = new List<ConveyerCellElementLayout>();

        }
        void RecalcElementLabels() {
            for (int i = 0; i < layouts.Count; i++)
            {
                layouts[i].SetCellNum(i + 1);
            }
        }
    }
}
