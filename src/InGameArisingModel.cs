/*
 * Holds arising settings, an interval list and a maximum count on the grid. It writes them to JSON
 * and reads them back under the two key constants, on top of what BaseModel stores, and both
 * fields take part in equality and cloning.
 */
using Assets.modules.utils.Json;
using Assets.Scripts.Utils.MVVMUtils;
using System;
using System.Collections.Generic;
using UnityEngine;

public class InGameArisingModel : BaseModel
{
    public const string INTERVALS_FIELD_KEY = "Intervals";
    public const string MAX_ON_GRID_FIELD_KEY = "MaxOnGrid";

    [ModelField(INTERVALS_FIELD_KEY)]
    public List<int> Intervals { get; set; }
    [ModelField(MAX_ON_GRID_FIELD_KEY)]
    public int MaxOnGrid { get; set; }

    public override JSONClass ToJson(bool saveClassType = false)
    {
        JSONClass retJson = base.ToJson(saveClassType);

        // Intervals must be set before saving; MaxOnGrid is written as its string form.
        retJson[INTERVALS_FIELD_KEY] = Intervals.ToJson();
        retJson[MAX_ON_GRID_FIELD_KEY] = MaxOnGrid.ToString();

        return retJson;
    }

    public override void FromJson(JSONClass json)
    {
        base.FromJson(json);

        // A fresh list is made first, so a missing Intervals field loads as an empty list rather
        // than null, and earlier values are dropped.
        Intervals = new List<int>();

        if (json[INTERVALS_FIELD_KEY].AsArray != null)
        {
            Intervals.FromJson(json[INTERVALS_FIELD_KEY].AsArray);
        }
        MaxOnGrid = json[MAX_ON_GRID_FIELD_KEY].AsInt;

    }

    public override int GetHashCode()
    {
        return base.GetHashCode() ^ Intervals.GetHashCode() ^ MaxOnGrid.GetHashCode();
    }

    public override bool Equals(object obj)
    {
        if (!base.Equals(obj))
            return false;

        InGameArisingModel model = obj as InGameArisingModel;

        if (model == null)
            return false;

        if (model.MaxOnGrid != MaxOnGrid)
            return false;

        if (model.Intervals.Count != Intervals.Count)
            return false;

        // Comparison is by position, so [2, 3] and [3, 2] are unequal.
        for (int i = 0;i<model.Intervals.Count;++i)
        {
            if (model.Intervals[i] != Intervals[i])
                return false;
        }

        return true;
    }

    public override object Clone()
    {
        InGameArisingModel model = base.Clone() as InGameArisingModel;

        model.MaxOnGrid = MaxOnGrid;
        // A new list, so changing the clone's intervals leaves the original's list unchanged.
        model.Intervals = new List<int>(Intervals);

        return model;
    }
}
