/*
 * Three serializable cell models that add nothing to CellModel, so only their type tells them
 * apart.
 */
using Assets.modules.utils.Json;
using System;

namespace Assets.scripts.inGame
{
    [Serializable]
    public class SimpleCellModel : CellModel
    {
    }

    [Serializable]
    public class HoneyCellModel : CellModel
    {
    }

    [Serializable]
    public class MilkCellModel : CellModel
    {

    }
}
