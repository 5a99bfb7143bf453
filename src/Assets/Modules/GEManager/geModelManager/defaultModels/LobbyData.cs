/*
 * Summarises a level for the lobby: win targets, star score thresholds, resources and difficulty.
 * Update builds the summary from an InGameModel, ParseJson reads it back from the JSON that ToJson
 * writes, and SQLite strategies store that JSON. Update and ParseJson refill the same lists in
 * place, so callers holding those list references see the new contents. IsEmpty starts true and is
 * cleared only by Update with a non-null model or by any ParseJson call.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Assets.modules.utils.Json;
using Assets.scripts.inGame;

namespace Assets.modules.GEManager.geModelManager.defaultModels
{
    /// <summary>
    /// Targets holds one summary row per win condition and FullTargets holds the detail rows;
    /// Update keeps the two lists the same length.
    /// </summary>
    public class LobbyData : ICloneable
    {
        /// <summary>
        /// The lists start empty rather than null, so Update, ParseJson and ToJson can clear or
        /// enumerate them without checks.
        /// </summary>
        public LobbyData()
        {
            FullTargets = new List<FullTarget>();
            Targets = new List<Target>();
            Resources = new List<Resource>();
            Stars = new List<int>();

            IsEmpty = true;
        }

        public List<FullTarget> FullTargets { get; set; }
        public List<Target> Targets { get; set; }
        public List<Resource> Resources { get; set; }
        public int DifficultLevel { get; set; }
        public List<int> Stars { get; set; }
        public bool IsEmpty { get; private set; }

        /// <summary>
        /// Rebuilds targets and stars from the model's win conditions, then resources, then
        /// difficulty. A null model returns at once, leaving every field and IsEmpty unchanged.
        /// </summary>
        public void Update(InGameModel inGame)
        {
            if (inGame == null)
            {
                Debug.LogWarning("inGame == null");
                return;
            }

            FullTargets.Clear();
            Targets.Clear();
            Stars.Clear();
            // Each condition is matched against three kinds; any other kind is skipped without a
            // warning.
            foreach (var condition in inGame.WinConditionModels)
            {
                // The as-casts return null for types that don't match, and the if-else chain below
                // picks the first cast that succeeded.
                var blockCondition = condition as BlockWinConditionModel;
                var cellCondition = condition as CellWinConditionModel;
                var scoreCondition = condition as ScoreWinConditionModel;

                List<Target> targets = new List<Target>();

                // view and amount make the single summary Target, and targets collects the
                // per-block detail rows for the FullTarget.
                string view = null;
                int amount = 0;
                if (blockCondition != null) {
                    // The summary view comes from TargetBlock, while the detail rows come from the
                    // TargetBlocks list. Each detail row repeats TargetBlockCount: three ids with
                    // a count of 10 give three detail rows of 10 and one summary row of 10.
                    BlockModel block = inGame.GetModelById<BlockModel> (blockCondition.TargetBlock);
                    if (block != null)
                        view = block.View;
                
                    amount = blockCondition.TargetBlockCount;

                    foreach (var targetId in blockCondition.TargetBlocks)
                    {
                        // Ids with no BlockModel are skipped, so only missing blocks leave targets
                        // empty.
                        BlockModel targetBlockModel = inGame.GetModelById<BlockModel>(targetId);
                        if (targetBlockModel == null)
                            continue;

                        targets.Add(new Target
                        {
                            TargetView = targetBlockModel.View,
                            TargetAmount = blockCondition.TargetBlockCount
                        });
                    }
                }
                else if (cellCondition != null) {
                    CellModel cell = inGame.GetModelById<CellModel> (cellCondition.TargetCell);
                    if (cell != null)
                    {
                        view = cell.View;

                        targets.Add(new Target
                        {
                            TargetView = cell.View,
                            TargetAmount = cellCondition.TargetCellCount
                        });
                    }
                    // The amount is set even when the cell is missing, but targets then stays
                    // empty and the condition is dropped below.
                    amount = cellCondition.TargetCellCount;
                }
                else if (scoreCondition !=null)
                {
                    // Score conditions only add a star threshold and leave targets empty, so each
                    // one also reaches the warning below.
                    Stars.Add(scoreCondition.TargetScore);
                }
                else
                {
                    continue;
                }

                // A condition is added only when at least one detail row was resolved, which keeps
                // Targets[i] and FullTargets[i] describing the same condition.
                if (targets.Count == 0)
                {
                    Debug.LogWarning("targetView.Count == 0");
                    continue;
                }

                Targets.Add(new Target { TargetView = view, TargetAmount = amount });
                FullTargets.Add(new FullTarget { Targets = targets });
            }

            // Steps resources are reported as "moves" and times resources as "times"; other
            // resource kinds are ignored.
            Resources.Clear();
            foreach (var resource in inGame.GameResourceModels)
            {
                var stepsResource = resource as StepsInGameResourceModel;
                var timesResource = resource as TimesInGameResourceModel;

                if (stepsResource != null)
                {
                    Resources.Add(new Resource {Type = "moves", Amount = stepsResource.StepCount});
                }
                if (timesResource != null)
                {
                    Resources.Add(new Resource { Type = "times", Amount = timesResource.Times });
                }
            }

            DifficultLevel = inGame.DifficultLevel;

            IsEmpty = false;
        }

        public object Clone()
        {
            // Each list gets a new copy, so changing the original's lists in place leaves the
            // clone as it was.
            var result = (LobbyData) MemberwiseClone();
            result.FullTargets = new List<FullTarget>(FullTargets);
            result.Targets = new List<Target>(Targets);
            result.Stars = new List<int>(Stars);
            result.Resources = new List<Resource>(Resources);
            return result;
        }

        /// <summary>
        /// The JSON has "fullTargets", an object keyed "target", "target1", "target2" and so on,
        /// each mapping view to amount; "targets", mapping view to amount; "stars" as an array of
        /// strings; "resources" as an array of type and amount; and "difficultLevel". Targets that
        /// share a view become one key, and the last amount wins.
        /// </summary>
        public JSONNode ToJson()
        {
            var result = new JSONClass();

            // fullTargets
            var fullTargets = new JSONClass();
            var fullTargetIndex = 0;
            foreach (var fullTarget in FullTargets)
            {
                var fullTargetJson = new JSONClass();
                foreach (var target in fullTarget.Targets)
                {
                    fullTargetJson[target.TargetView].AsInt = target.TargetAmount;
                }

                // Each FullTarget gets its own key; the first keeps "target".
                fullTargets[fullTargetIndex == 0 ? "target" : "target" + fullTargetIndex] = fullTargetJson;
                fullTargetIndex++;
            }
            result["fullTargets"] = fullTargets;

            // targets
            var targets = new JSONClass();
            foreach (var target in Targets)
            {
                targets[target.TargetView].AsInt = target.TargetAmount;
            }
            result["targets"] = targets;

            // stars
            var stars = new JSONArray();
            foreach (var star in Stars)
            {
                // Assigning at index -1 appends to a SimpleJSON array.
                stars[-1] = star.ToString();
            }
            result["stars"] = stars;

            // resources
            var resources = new JSONArray();
            foreach (var resource in Resources)
            {
                var item = new JSONClass();

                item["type"] = resource.Type;
                item["amount"] = resource.Amount.ToString();

                resources[-1] = item;
            }
            result["resources"] = resources;

            result["difficultLevel"].AsInt = DifficultLevel;

            return result;
        }

        /// <summary>
        /// Always returns true and clears IsEmpty before any check, so an empty string still marks
        /// the data as filled. Sections are read in the order targets, stars, resources,
        /// difficultLevel, and the first missing one ends the parse. For example, JSON with targets
        /// and stars but no resources replaces Targets, FullTargets and Stars and keeps the old
        /// Resources and DifficultLevel.
        /// </summary>
        public bool ParseJson(string jsonString) {
            IsEmpty = false;
            if (string.IsNullOrEmpty(jsonString))
                return true;

            JSONNode json = JSONNode.Parse(jsonString);
            // A missing "targets" section returns before anything is cleared, so every list keeps
            // its previous contents.
            if (JSON.IsNull(json, "targets"))
            {
                Debug.LogWarning(string.Format("lobbyData json doesn't has targets field"));
                return true;
            }

            FullTargets.Clear();
            // "fullTargets" is optional: when it is absent, FullTargets stays empty after the
            // clear above.
            if (!JSON.IsNull(json, "fullTargets"))
            {
                // Children are read in document order and their key names are ignored, so
                // FullTargets order follows the JSON order.
                foreach (var fullTargetJson in json["fullTargets"].Childs)
                {
                    List<Target> targets = new List<Target>();
                    foreach (var entry in fullTargetJson.AsObject)
                    {
                        var targetItem = (KeyValuePair<string, JSONNode>) entry;
                        targets.Add(new Target
                        {
                            TargetView = targetItem.Key,
                            TargetAmount = targetItem.Value.AsInt
                        });
                    }

                    FullTargets.Add(new FullTarget {Targets = targets});
                }
            }

            Targets.Clear();
            foreach (var target in json["targets"].AsObject)
            {
                var targetItem = (KeyValuePair<string, JSONNode>) target;
                Targets.Add(new Target { TargetView = targetItem.Key, TargetAmount = targetItem.Value.AsInt });
            }

            if (JSON.IsNull(json, "stars"))
            {
                Debug.LogWarning(string.Format("lobbyData json doesn't has stars field"));
                return true;
            }

            Stars.Clear();
            foreach (var star in json["stars"].Childs)
            {
                // ToJson writes stars as strings, and AsInt converts them back.
                Stars.Add(star.AsInt);
            }

            if (JSON.IsNull(json, "resources"))
            {
                Debug.LogWarning(string.Format("lobbyData json doesn't has resources field"));
                return true;
            }

            Resources.Clear();
            foreach (var resource in json["resources"].Childs)
            {
                var item = new Resource
                {
                    Type = resource["type"],
                    Amount = resource["amount"].AsInt
                };
                Resources.Add(item);
            }

            if (JSON.IsNull(json, "difficultLevel"))
            {
                Debug.LogWarning(string.Format("lobbyData json doesn't has difficultLevel field"));
                return true;
            }
            DifficultLevel = json["difficultLevel"].AsInt;

            return true;
        }

        /// <summary>
        /// Copying this struct copies only its list reference, so the entries of a cloned
        /// FullTargets share their inner Targets lists with the original.
        /// </summary>
        public struct FullTarget
        {
            public List<Target> Targets { get; set; }
        }

        public struct Target {
            public string TargetView { get; set; }
            public int TargetAmount { get; set; }
        }
        public struct Resource {
            public string Type { get; set; }
            public int Amount { get; set; }
        }
    }
}
