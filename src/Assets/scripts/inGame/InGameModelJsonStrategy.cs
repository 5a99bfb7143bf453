/*
 * Reads and writes an InGameModel as JSON on top of the reflection-based base strategy. ParseJson
 * and ConvertModelInJson each run the base conversion first. Each then builds an
 * InGameModelRequiredStrategyCompositor and takes six sub-strategies from it. Through
 * requestModels or packModels, those strategies move six required lists between the model and keys
 * such as cellPositions and cellBank, and the method returns false as soon as one list fails.
 * Optional parts (hints, bear areas, tunnel, arising model, queues, conveyers, spawn positions) go
 * directly through their own constructors or ToJson. On the success path the six strategies are
 * handed back with ReleaseStrategies before true is returned.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using Assets.scripts.inGame;
using Assets.scripts.inGame.blockGenerator;
using Assets.modules.utils.Json;

namespace Assets.scripts.inGame {
    #region InGameJsonModels

    public class InGameModelJsonStrategy : ReflectionJsonModelProviderStrategy {
        /// <summary>
        /// The model produced by the base parse is cast to InGameModel below, so modelType must
        /// describe InGameModel or a subtype. A false return from a later required list leaves the
        /// model partly filled with the lists assigned before it.
        /// </summary>
        protected override bool ParseJson(
            JSONNode modelJson,
            Type modelType,
            object arg,
            out object model
        )
        {
            if (!base.ParseJson(modelJson, modelType, arg, out model))
                {return false;}
            
            // A new compositor is made on every call, and InstantiateStrategies must run before
            // its strategy fields are read, or the locals below would not hold usable strategies.
            InGameModelRequiredStrategyCompositor strategyCompositor = 
                new InGameModelRequiredStrategyCompositor();
            strategyCompositor.InstantiateStrategies();
            AbstractModelProviderStrategy cellPositionStrategy =
                strategyCompositor.cellPositionModelStrategy;
            AbstractModelProviderStrategy cellStrategy =
                strategyCompositor.cellModelStrategy;
            AbstractModelProviderStrategy blockStrategy =
                strategyCompositor.blockModelStrategy;
            AbstractModelProviderStrategy resourceStrategy =
                strategyCompositor.inGameResourceModelStrategy;
            AbstractModelProviderStrategy winCondStrategy =
                strategyCompositor.winConditionModelStrategy;
            AbstractModelProviderStrategy generationRulesProvider =
                strategyCompositor.blockGenerationRuleModelStrategy;

            InGameModel inGameModel = (InGameModel)model;

            // Each required list follows the same pattern. A null from requestModels means the
            // sub-strategy failed and the whole parse returns false, while a non-null but empty
            // list is accepted and assigned.
            List<CellPositionModel> cellPositionModels = 
                requestModels<CellPositionModel>(cellPositionStrategy, modelJson["cellPositions"]);
            if (cellPositionModels != null)
            {
                inGameModel.CellPositionModels = cellPositionModels;
            } else {
                return false;
            }

            List<CellModel> cellModels =
                requestModels<CellModel>(cellStrategy, modelJson["cellBank"]);
            if (cellModels != null)
            {
                inGameModel.CellBank = cellModels;
            } else {
                return false;
            }

            List<BlockModel> blockModels =
                requestModels<BlockModel>(blockStrategy, modelJson["blockBank"]);
            if (blockModels != null)
            {
                inGameModel.BlockBank = blockModels;
            } else {
                return false;
            }

            List<InGameResourceModel> ingameResourceModels =
                requestModels<InGameResourceModel>(resourceStrategy, modelJson["inGameResources"]);
            if (ingameResourceModels != null)
            {
                inGameModel.GameResourceModels = ingameResourceModels;
            } else {
                return false;
            }

            List<WinConditionModel> winCondModels =
                requestModels<WinConditionModel>(winCondStrategy, modelJson["winConditions"]);
            if (winCondModels != null)
            {
                inGameModel.WinConditionModels = winCondModels;
            } else {
                return false;
            }

            List<GenerationRulesModel> generationRulesModels =
                requestModels<GenerationRulesModel>(
                    generationRulesProvider,
                    modelJson["blockGenerationRulesBank"]
                );
            if (generationRulesModels != null)
            {
                inGameModel.GenerationRulesModels = generationRulesModels;
            } else {
                return false;
            }

            // Hints are appended to the model's existing Hints list instead of replacing it, so
            // that list must already exist. A missing or null hints key leaves it untouched.
            if (!JSON.IsNull(modelJson, "hints"))
            {
                JSONNode hintsJson = modelJson["hints"];
                for(int i = 0; i < hintsJson.Count; i++) {
                    inGameModel.Hints.Add(new InGameHintModel(hintsJson[i]));
                }
            }

            // Bear areas are likewise appended to the existing BearAreas list, one
            // BearCellAreaModel per array element.
            if (!JSON.IsNull(modelJson, "bearAreas"))
            {
                JSONNode bearAreasJson = modelJson["bearAreas"];
                for(int i = 0; i < bearAreasJson.Count; i++) {
                    inGameModel.BearAreas.Add(new BearCellAreaModel(bearAreasJson[i]));
                }
            }

            if (!JSON.IsNull(modelJson, "tunnel")) {
                inGameModel.Tunnel = new InGameTunnelModel(modelJson["tunnel"]);
            }

            // The arising model is created empty and then filled by FromJson from the node viewed
            // as an object.
            if (!JSON.IsNull(modelJson, "arisingModel"))
            {
                inGameModel.ArisingModel = new InGameArisingModel();
                inGameModel.ArisingModel.FromJson(modelJson["arisingModel"].AsObject);
            }

            if (!JSON.IsNull(modelJson, "generationQueues"))
            {
                inGameModel.Queues = new GenerationQueuesModel(modelJson["generationQueues"]);
            }

            // Conveyers are deduplicated by conveyerName, and a later entry with the same name
            // replaces the earlier one in its original slot. For example, entries A, B, A2 where
            // A2 shares A's name produce the list A2, B. The finished list replaces whatever
            // Conveyers held.
            if (!JSON.IsNull(modelJson, "conveyers"))
            {
                if (inGameModel.Conveyers == null) { inGameModel.Conveyers = new List<InGameConveyerModel>(); }
                JSONArray conveyersJson = modelJson["conveyers"].AsArray;
                List<InGameConveyerModel> tempConveyers = new List<InGameConveyerModel>();
                for(int i = 0; i < conveyersJson.Count; i++)
                {
                    InGameConveyerModel conveyerModel = 
                        new InGameConveyerModel(conveyersJson[i]);
                    InGameConveyerModel conveyerToReplace =
                        tempConveyers.Find(delegate(InGameConveyerModel conv) {
                            return conv.conveyerName == conveyerModel.conveyerName;
                        });

                    if (conveyerToReplace == null)
                    {
                        tempConveyers.Add(conveyerModel);
                    } else {
                        tempConveyers[tempConveyers.IndexOf(conveyerToReplace)] = conveyerModel;
                    }
                }
                inGameModel.Conveyers = tempConveyers;
            }


            // Each element of spawnCellPos becomes one SpawnCellPositionModel appended to the
            // model's existing SpawnCellPositions list.
            if(!JSON.IsNull(modelJson, "spawnCellPos")) {
                JSONArray spawnCellPositionsJson = modelJson["spawnCellPos"].AsArray;
                foreach(JSONNode positionJson in spawnCellPositionsJson) {
                    SpawnCellPositionModel spawnCellPosition = new SpawnCellPositionModel(positionJson);
                    if(spawnCellPosition != null) {
                        inGameModel.SpawnCellPositions.Add(spawnCellPosition);
                    }
                }
            }

            // Hands the six sub-strategies back to the compositor once every part of the JSON has
            // been read.
            strategyCompositor.ReleaseStrategies(
                new List<AbstractModelProviderStrategy> {
                    cellPositionStrategy, cellStrategy,
                    blockStrategy, resourceStrategy,
                    winCondStrategy, generationRulesProvider
                }
            );
                
            return true;
        }

        /// <summary>
        /// Asks the strategy to load models of type T from the node and casts each result to T. A
        /// null from LoadModels is passed on as null so callers can treat it as failure. An element
        /// of another type throws InvalidCastException at the cast.
        /// </summary>
        private List<T> requestModels<T>(AbstractModelProviderStrategy strategy, JSONNode json)
        {
            List<object> models = strategy.LoadModels(typeof(T), json);
            if (models == null)
            {
                return null;
            }
            List<T> typedModels = new List<T>();
            
            foreach(object model in models)
            {
                typedModels.Add((T)model);
            }

            return typedModels;
        }

        /// <summary>
        /// Runs as the reverse of ParseJson. After the base conversion fills jsonModel, the six
        /// required lists are packed under the same keys ParseJson reads, and any failed pack
        /// returns false.
        /// </summary>
        protected override bool ConvertModelInJson(
            object model,
            Type modelType,
            out JSONClass jsonModel
        )
        {
            if (!base.ConvertModelInJson(model, modelType, out jsonModel))
                {return false;}
            
            InGameModel inGameModel = (InGameModel)model;

            
            InGameModelRequiredStrategyCompositor strategyCompositor =
                new InGameModelRequiredStrategyCompositor();
            strategyCompositor.InstantiateStrategies();
            AbstractModelProviderStrategy cellPositionStrategy =
                strategyCompositor.cellPositionModelStrategy;
            AbstractModelProviderStrategy cellStrategy =
                strategyCompositor.cellModelStrategy;
            AbstractModelProviderStrategy blockStrategy =
                strategyCompositor.blockModelStrategy;
            AbstractModelProviderStrategy resourceStrategy =
                strategyCompositor.inGameResourceModelStrategy;
            AbstractModelProviderStrategy winCondStrategy =
                strategyCompositor.winConditionModelStrategy;
            AbstractModelProviderStrategy generationRulesStrategy =
                strategyCompositor.blockGenerationRuleModelStrategy;

            // packModels returns null when PrepareModels reports failure, and that aborts the
            // conversion before later keys are written.
            JSONArray packedCellPositions =
                packModels<CellPositionModel>(cellPositionStrategy, inGameModel.CellPositionModels);
            if (packedCellPositions != null)
            {
                jsonModel["cellPositions"] = packedCellPositions;
            }
            else {return false;}

            JSONArray packedCellModels =
                packModels<CellModel>(cellStrategy, inGameModel.CellBank);
            if (packedCellModels != null)
            {
                jsonModel["cellBank"] = packedCellModels;
            }
            else {return false;}

            JSONArray packedBlockModels =
                packModels<BlockModel>(blockStrategy, inGameModel.BlockBank);
            if (packedBlockModels != null)
            {
                jsonModel["blockBank"] = packedBlockModels;
            }
            else {return false;}

            JSONArray packedResourceModels =
                packModels<InGameResourceModel>(resourceStrategy, inGameModel.GameResourceModels);
            if (packedResourceModels != null)
            {
                jsonModel["inGameResources"] = packedResourceModels;
            }
            else {return false;}

            JSONArray packedWinCondModels =
                packModels<WinConditionModel>(winCondStrategy, inGameModel.WinConditionModels);
            if (packedWinCondModels != null)
            {
                jsonModel["winConditions"] = packedWinCondModels;
            }
            else {return false;}

            JSONArray packedGenRuleModels =
                packModels<GenerationRulesModel>(generationRulesStrategy, inGameModel.GenerationRulesModels);
            if (packedGenRuleModels != null)
            {
                jsonModel["blockGenerationRulesBank"] = packedGenRuleModels;
            }
            else {return false;}

            // Hints, events and bear areas are always written, as empty arrays when their lists
            // are empty. Assigning to index -1 appends each ToJson result to the array.
            JSONArray hintsJson = new JSONArray();
            for (int i = 0; i < inGameModel.Hints.Count; i++) {
                hintsJson[-1] = inGameModel.Hints[i].ToJson();
            }
            jsonModel["hints"] = hintsJson;

            JSONArray eventsJson = new JSONArray();
            for (int i = 0; i < inGameModel.Events.Count; i++) {
                eventsJson[-1] = inGameModel.Events[i].ToJson();
            }
            jsonModel["events"] = eventsJson;

            JSONArray bearJson = new JSONArray();
            for(int i = 0; i < inGameModel.BearAreas.Count; i++) {
                bearJson[-1] = inGameModel.BearAreas[i].ToJson();
            }
            jsonModel["bearAreas"] = bearJson;

            // The tunnel is written only when it is present and IsValid is true, so an invalid
            // tunnel is left out of the output entirely.
            if (inGameModel.Tunnel != null && inGameModel.Tunnel.IsValid) {
                jsonModel["tunnel"] = inGameModel.Tunnel.ToJson();
            }

            if (inGameModel.ArisingModel != null) {
                jsonModel["arisingModel"] = inGameModel.ArisingModel.ToJson(false);
            }

            if (inGameModel.Queues != null) {
                jsonModel["generationQueues"] = inGameModel.Queues.ToJson();
            }
            
            // Unlike the optional fields above, Conveyers is iterated without a null check, so it
            // must be non-null when converting.
            JSONArray conveyersJson = new JSONArray();
            for(int i = 0; i < inGameModel.Conveyers.Count; i++) {
                conveyersJson[-1] = inGameModel.Conveyers[i].ToJson();
            }
            jsonModel["conveyers"] = conveyersJson;


            
            // The number of spawn positions must be zero or from four to eight inclusive; counts
            // of 1 to 3 or above 8 fail the conversion. For example, 3 positions return false,
            // while 0 or 6 pass.
            if (
                ( inGameModel.SpawnCellPositions.Count > 0 &&
                inGameModel.SpawnCellPositions.Count < 4 )
                ||
                inGameModel.SpawnCellPositions.Count > 8
            ) {
                return false;
            }

            // Each spawn position is serialized by parsing its ToString output as JSON, so
            // SpawnCellPositionModel.ToString must yield valid JSON text.
            JSONArray spawnCellPosJson = new JSONArray();
            inGameModel.SpawnCellPositions.ForEach(
                delegate(SpawnCellPositionModel i) {
                    spawnCellPosJson.Add(JSON.Parse(i.ToString()));
                }
            );
            jsonModel["spawnCellPos"] = spawnCellPosJson;

            strategyCompositor.ReleaseStrategies(
                new List<AbstractModelProviderStrategy> {
                    cellPositionStrategy, cellStrategy,
                    blockStrategy, resourceStrategy,
                    winCondStrategy, generationRulesStrategy
                }
            );
            
            return true;
        }
        /// <summary>
        /// Copies the typed list into a List&lt;object&gt; for PrepareModels, which writes into
        /// packedModels. A non-null result from PrepareModels means success; otherwise null is
        /// returned. A null models list throws at ForEach.
        /// </summary>
        private JSONArray packModels<T>(
            AbstractModelProviderStrategy strategy,
            List<T> models
        ) {
            JSONArray packedModels = new JSONArray();
            List<object> _models = new List<object>();
            models.ForEach(
                delegate (T model) {
                    _models.Add(model);
                }
            );
            if (strategy.PrepareModels(typeof(T), _models, packedModels) != null) {
                return packedModels;
            }

            return null;
        }
    }

    #endregion
}
