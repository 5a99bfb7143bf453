/*
 * Holds one conveyer's name, colour and ordered list of grid nodes, and converts them to and from
 * JSON with the key constants. RowColPair is one node, with its own JSON form and value equality.
 */
using Assets.modules.utils.Json;
using Assets.Scripts.Utils.MVVMUtils;
using System.Collections.Generic;
using UnityEngine;

public class InGameConveyerModel : BaseModel
{
    public enum ConveyerColors
    {
        Red,
        Green,
        Blue,
        Cyan,
        Yellow
    }

    #region Keys

    public const string CONVEYER_NAME = "conveyerName";
    public const string CONVEYER_COLOR = "conveyerColor";
    public const string CONVEYER_NODES = "conveyerNodes";
    public const string NODE_ROW = "nodeRow";
    public const string NODE_COL = "nodeCol";

    #endregion

    [System.Serializable]
    public class RowColPair
    {
        public int Row;
        public int Col;

        public RowColPair()
        {

        }

        public RowColPair(JSONNode json)
        {
            Row = json[NODE_ROW].AsInt;
            Col = json[NODE_COL].AsInt;
        }

        /// <summary>
        /// This constructor takes the column first, the reverse of the field order.
        /// </summary>
        public RowColPair(int c, int r)
        {
            Row = r;
            Col = c;
        }

        public JSONNode ToJson()
        {
            JSONClass json = new JSONClass();
            json[NODE_COL].AsInt = Col;
            json[NODE_ROW].AsInt = Row;
            return json;
        }

        public override bool Equals(object obj)
        {
            if (base.Equals(obj))
                return true;
            var pair = obj as RowColPair;
            if (pair == null)
                return false;
            if (Row == pair.Row && Col == pair.Col)
                return true;
            return false;
        }

        public override int GetHashCode()
        {
            // Equal pairs hash equally. Since XOR ignores order, a pair and its transpose collide:
            // (1,2) and (2,1) both give 74565 ^ 3.
            return 74565 ^ Row ^ Col;
        }
    }

    /// <summary>
    /// Цепочка ячеек.
    /// </summary>
    [SerializeField]
    public List<RowColPair> conveyerChain;

    public string conveyerName;
    public ConveyerColors color;

    public InGameConveyerModel()
    {
        conveyerChain = new List<RowColPair>();
    }

    /// <summary>
    /// Nodes are added in the order of the JSON array, and that order becomes the belt's rotation
    /// order.
    /// </summary>
    public InGameConveyerModel(JSONNode json)
        : this()
    {
        conveyerName = (string)json[CONVEYER_NAME];
        // Any integer is cast without a range check. Values outside the five names map to gray in
        // getColorByEnum.
        color = (ConveyerColors)json[CONVEYER_COLOR].AsInt;
        var conv = json[CONVEYER_NODES];
        for (int i = 0; i < conv.Count; i++)
        {
            var pair = new RowColPair(conv[i]);
            conveyerChain.Add(pair);
        }
    }

    public override int GetHashCode()
    {
        return base.GetHashCode() ^ conveyerName.GetHashCode() ^ conveyerChain.GetHashCode() ^ color.GetHashCode();
    }

    public static Color getColorByEnum(ConveyerColors color)
    {
        switch (color)
        {
            case ConveyerColors.Blue: return Color.blue;
            case ConveyerColors.Cyan: return Color.cyan;
            case ConveyerColors.Green: return Color.green;
            case ConveyerColors.Red: return Color.red;
            case ConveyerColors.Yellow: return Color.yellow;
            default: return Color.gray;
        }
    }

    public JSONNode ToJson()
    {
        var json = new JSONClass();
        json[CONVEYER_NAME] = conveyerName;
        json[CONVEYER_COLOR].AsInt = (int)color;
        for (int i = 0; i < conveyerChain.Count; i++)
        {
            // Null nodes are left out of the JSON, so the node array can be shorter than the
            // chain.
            if (conveyerChain[i] == null)
                continue;
            json[CONVEYER_NODES].AsArray.Add(conveyerChain[i].ToJson());
        }
        return json;
    }

    public override bool Equals(object obj)
    {
        if (!base.Equals(obj))
            return false;
        var conv = (InGameConveyerModel)obj;
        // The chain is compared by list reference, so models whose equal nodes sit in separate
        // lists do not match here.
        return conv.conveyerName == conveyerName && conv.color == color && conv.conveyerChain == conveyerChain;
    }

    public override object Clone()
    {
        var obj = (InGameConveyerModel)base.Clone();
        obj.conveyerName = conveyerName;
        obj.color = color;
        // The list is new, but its RowColPair objects are shared with this model, so editing a
        // node affects both.
        obj.conveyerChain = new List<RowColPair>(conveyerChain);
        return obj;
    }

    internal void Normalize()
    {
        // Drops null nodes and keeps the order of the rest.
        var newList = new List<RowColPair>();
        foreach (var item in conveyerChain)
            if (item != null)
                newList.Add(item);
        conveyerChain = newList;
    }
}
