/*
 * Holds the data for one in-game tutorial hint and converts it to and from JSON. Unlocked cells
 * are two parallel lists of columns and rows, and the JSON also fills an InGameUIMaskModel with
 * visible cells and booster indexes. Unlocked skill names are not stored but derived from the
 * mask's booster indexes through the fixed BoosterNames table. Clone, Equals and GetHashCode work
 * over the same members.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Utils.MVVMUtils;
using Assets.modules.utils.Json;
using Assets.modules.utils;

public class InGameHintModel : BaseModel
{
    /// <summary>
    /// Grid and skills start locked with nothing unlocked; InGameUIMaskModel stays null here, which
    /// GetUnlockedSkillNames turns into an empty list.
    /// </summary>
    public InGameHintModel() : base()
    {
        LockGrid = true;
        UnlockedCellPosColumns = new List<int>();
        UnlockedCellPosRows = new List<int>();
        LockSkills = true;
        HintMessage = string.Empty;
        ShowNextButton = false;
    }

    /// <summary>
    /// A name's position is its booster index as stored in unlockedBoosters; index 1 maps to
    /// boostSwapElements. Reordering this array changes which skill every saved hint unlocks.
    /// </summary>
    private static string[] BoosterNames =
    {
            "boostHammer",
            "boostSwapElements",
            "boostBailer",
            "boostColorBomb",
            "boostCannonHor"
        };

    public InGameHintModel(JSONNode json) : this()
        {
            // LockGrid and LockSkills are not read from JSON, so they keep the true values set by
            // this().
            MoveNumber = json["moves"].AsInt;
            HintMessage = json["message"];

            JSONNode unlockedCells = json["unlockedCells"];
            // Each entry is a [column, row] pair: [[3,4],[5,4]] gives columns [3,5] and rows
            // [4,4].
            for (int i = 0; i < unlockedCells.Count; i++)
            {
                UnlockedCellPosColumns.Add(unlockedCells[i][0].AsInt);
                UnlockedCellPosRows.Add(unlockedCells[i][1].AsInt);
            }

            JSONNode visibleCells = json["visibleCells"];
            List<int> indics = new List<int>();
            List<int> row = new List<int>();
            for (int i = 0; i < visibleCells.Count; i++)
            {
                indics.Add(visibleCells[i][0].AsInt);
                row.Add(visibleCells[i][1].AsInt);
            }

            JSONNode visibleBoosts = json["unlockedBoosters"];
            List<int> boosts = new List<int>();
            for (int i = 0; i < visibleBoosts.Count; i++)
            {
                boosts.Add(visibleBoosts[i].AsInt);
            }

            // Following Clone's argument order, the mask gets no target indexes, false resource,
            // star bar and score flags, the booster indexes, and the visible cells.
            InGameUIMaskModel = new InGameUIMaskModel(new int[] {}, false, false, false, boosts.ToArray(), indics.ToArray(), row.ToArray());
            ShowNextButton = json["showNextButton"].AsBool;
        }

    public bool LockGrid { get; set; }
    public List<int> UnlockedCellPosColumns { get; set; }
    public List<int> UnlockedCellPosRows { get; set; }

    public bool LockSkills { get; set; }
    public List<string> UnlockedSkillNames
    {
        get { return GetUnlockedSkillNames(); }
    }

    public string HintMessage { get; set; }

    public IInGameUIMaskModel InGameUIMaskModel { get; set; }

    public int MoveNumber { get; set; }

    public bool ShowNextButton { get; set; }

    public JSONNode ToJson()
        {
            JSONClass json = new JSONClass();
            // LockGrid and LockSkills are not written either, matching the JSON constructor.
            json["moves"].AsInt = this.MoveNumber;
            json["message"] = this.HintMessage;

            JSONArray visibleCells = new JSONArray();

            for (int i = 0; i < this.InGameUIMaskModel.cellPosColumns.Length; i++)
            {
                var pos = new JSONArray();
                // Index -1 on a JSONArray appends, so each cell becomes a two-element [column,
                // row] array, the shape the constructor reads.
                pos[-1].AsInt = this.InGameUIMaskModel.cellPosColumns[i];
                pos[-1].AsInt = this.InGameUIMaskModel.cellPosRows[i];
                visibleCells[-1] = pos;
            }

            json["visibleCells"] = visibleCells;

            JSONArray unlockedCells = new JSONArray();

            // The row list must be at least as long as the column list.
            for (int i = 0; i < this.UnlockedCellPosColumns.Count; i++)
            {
                var pos = new JSONArray();
                pos[-1].AsInt = this.UnlockedCellPosColumns[i];
                pos[-1].AsInt = this.UnlockedCellPosRows[i];
                unlockedCells[-1] = pos;
            }

            json["unlockedCells"] = unlockedCells;

            JSONArray boosters = new JSONArray();

            for (int i = 0; i < this.InGameUIMaskModel.visibleBoostIndexes.Length; i++)
            {
                boosters[-1].AsInt = this.InGameUIMaskModel.visibleBoostIndexes[i];
            }

            json["unlockedBoosters"] = boosters;
            json["showNextButton"].AsBool = this.ShowNextButton;
            return json;
        }

    public override object Clone()
        {
            InGameHintModel clone = (InGameHintModel)base.Clone();
            // The cell lists are copied into new lists, so edits to the clone's lists leave this
            // model unchanged; members not set here come from base.Clone.
            clone.UnlockedCellPosColumns = new List<int>();
            UnlockedCellPosColumns.ForEach(c => clone.UnlockedCellPosColumns.Add(c));
            clone.UnlockedCellPosRows = new List<int>();
            UnlockedCellPosRows.ForEach(r => clone.UnlockedCellPosRows.Add(r));
            clone.ShowNextButton = ShowNextButton;
            // The mask model is rebuilt from this model's mask values instead of being shared as
            // one object.
            clone.InGameUIMaskModel = new InGameUIMaskModel(InGameUIMaskModel.visibleTargetIndexes, InGameUIMaskModel.isShowResource,
                InGameUIMaskModel.isShowStarBar, InGameUIMaskModel.isShowScores, InGameUIMaskModel.visibleBoostIndexes,
                InGameUIMaskModel.cellPosColumns, InGameUIMaskModel.cellPosRows);

            return clone;
        }

    public override bool Equals(object obj)
    {
        if (!base.Equals(obj))
        {
            return false;
        }

        InGameHintModel m = (InGameHintModel)obj;
        // After base.Equals passes, members are compared one by one: the lists through
        // CollectionUtils.IsEquals, and the mask through static Equals, which also treats two null
        // masks as equal.
        return m.LockGrid == LockGrid
               && m.LockSkills == LockSkills
               && string.Equals(m.HintMessage, HintMessage)
               && m.MoveNumber == MoveNumber
               && m.ShowNextButton == ShowNextButton
               && CollectionUtils.IsEquals(m.UnlockedCellPosColumns, UnlockedCellPosColumns)
               && CollectionUtils.IsEquals(m.UnlockedCellPosRows, UnlockedCellPosRows)
               && Equals(m.InGameUIMaskModel, InGameUIMaskModel);
    }

    public override int GetHashCode()
    {
        // XORs the hashes of the same members Equals compares; MoveNumber enters as its raw int
        // value.
        return base.GetHashCode()
               ^ LockGrid.GetHashCode()
               ^ LockSkills.GetHashCode()
               ^ MoveNumber
               ^ ShowNextButton.GetHashCode()
               ^ HintMessage.GetHashCode()
               ^ IEnumerableExtension.GetElementsHashCode(UnlockedCellPosColumns)
               ^ IEnumerableExtension.GetElementsHashCode(UnlockedCellPosRows)
               ^ (InGameUIMaskModel == null ? 0 : InGameUIMaskModel.GetHashCode());
    }

    private List<string> GetUnlockedSkillNames()
        {
            // Builds a new list on each read of UnlockedSkillNames; out-of-range indexes are
            // dropped, so visibleBoostIndexes [4, 9] yields only boostCannonHor.
            List<string> tempList = new List<string>();
            if(this.InGameUIMaskModel != null){
                for (int i = 0; i < this.InGameUIMaskModel.visibleBoostIndexes.Length; i++){
                    int boostInd = this.InGameUIMaskModel.visibleBoostIndexes[i];
                    if ((boostInd >= 0) && (boostInd < BoosterNames.Length)) {
                        tempList.Add(BoosterNames[boostInd]);
                    }
                } 
            }
            return tempList;
        }
}
