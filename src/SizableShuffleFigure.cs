using System.Collections.Generic;

#if UNITY_EDITOR
using UnityEngine;
#endif
 
public class SizableShuffleFigure : IShuffleFigure
{
    public List<CellPosition> cellPositions { get; private set; }
    public BaseShuffleFigureModel figureModel { get; private set; }

    public SizableShuffleFigure(BaseShuffleFigureModel model, List<CellPosition> cellPositions) {
        this.cellPositions = new List<CellPosition>(cellPositions);
        this.figureModel = model;
    }
}
