/*
 * Redraws a conveyer chain on the scene's editor grid: clears the brush's old clones, then draws
 * each chain cell in order so labels match chain positions.
 */
using UnityEngine;
using Assets.Modules.utils.singletone;
using Assets.scripts.Match3Editor.InGameEditor4;

public class ConveyerCellsGridFiller : MonoBehaviour {

    public ConveyerElementLayoutSetterBrush brush;
    public EditorGrid grid;

    public void FillGrid(InGameConveyerModel conveyer) {
        
        grid = (EditorGrid)SceneComponentProvider.GetComponent(typeof(EditorGrid));
        brush.Init();
        //Draw conveyer
        for (int i = 0; i < conveyer.conveyerChain.Count; i++) {
            var cpl = grid[conveyer.conveyerChain[i].Col, conveyer.conveyerChain[i].Row];
            brush.Draw(cpl);
        }
    }
}
