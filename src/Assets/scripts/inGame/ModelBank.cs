/*
 * Holds a set of models indexed three ways: by value, by Id, and as a list in insertion order. The
 * constructors load models with the Ids they already carry and track the largest Id. AddModel
 * reuses the Id of an equal stored model, or else gives the new model the next Id. Lookups return
 * null, or -1 for Ids, when nothing matches.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using Assets.modules.Match3InGameModels.Providers.GridElements.blocks;
using UnityEngine;
using Object = System.Object;
using Assets.modules.utils;
using Assets.modules.utils.Json;
using Assets.Modules.utils.TypeUtils;
using Assets.Scripts.Utils.MVVMUtils;

namespace Assets.scripts.inGame
{
    public class ModelBank
    {
        /// <summary>
        /// Each model maps to itself, so a different instance that is equal to it can find the
        /// stored copy and its Id.
        /// </summary>
        protected Dictionary<BaseModel, BaseModel> modelByModel;
        protected Dictionary<int, BaseModel> modelById;
        protected List<BaseModel> modelsList;
        /// <summary>
        /// Starts at 0 and stays 0 if no loaded Id is positive, so the first added model then gets
        /// Id 1.
        /// </summary>
        int maxId;

        public ModelBank(IEnumerable<BaseModel> modelsSet)
        {
            modelByModel = new Dictionary<BaseModel, BaseModel>();
            modelById = new Dictionary<int, BaseModel>();
            modelsList = new List<BaseModel>();

            foreach (BaseModel model in modelsSet)
            {
                // Dictionary.Add throws on a duplicate key, so the input must not hold two equal
                // models or two models with the same Id.
                modelByModel.Add(model, model);
                modelById.Add(model.Id, model);
                modelsList.Add(model);

                if (model.Id > maxId) maxId = model.Id;
            }
        }

        public ModelBank(IEnumerable<object> modelsSet)
        {
            modelByModel = new Dictionary<BaseModel, BaseModel>();
            modelById = new Dictionary<int, BaseModel>();
            modelsList = new List<BaseModel>();

            foreach (object modelObject in modelsSet)
            {
                // Every element must be a BaseModel; any other object becomes null, and the
                // dictionary Add then throws.
                var model = modelObject as BaseModel;

                modelByModel.Add(model, model);
                modelById.Add(model.Id, model);
                modelsList.Add(model);

                if (model.Id > maxId) maxId = model.Id;
            }
        }

        public List<object> GetModels(Type modelType)
        {
            return CollectionUtils.ToList(modelByModel.Keys, modelType);
        }

        /// <summary>
        /// Returns the internal list itself, so changes the caller makes to it change the bank.
        /// </summary>
        public List<BaseModel> GetModelsList()
        {
            return modelsList;
        }

        public int AddModel(BaseModel model)
        {
            // If an equal model is already stored, its Id is returned and the model passed in
            // keeps its own Id.
            if (modelByModel.ContainsKey(model))
            {
                return modelByModel[model].Id;
            }
            else
            {
                // The caller's model is given a new Id in place, e.g. maxId 7 gives Id 8, and
                // maxId becomes 8.
                model.Id = ++maxId;

                modelById[model.Id] = model;
                modelByModel[model] = model;
                modelsList.Add(model);

                return model.Id;
            }
        }

        /// <summary>
        /// An unknown id logs a warning and returns null.
        /// </summary>
        public object getModelById(int id)
        {
            BaseModel model;
            if (modelById.TryGetValue(id, out model))
                return model;

            Debug.LogWarning(string.Format("bank doesn't include model(id:{0})", id));
            return null;
        }

        /// <summary>
        /// Searches in insertion order and returns the first match, or null.
        /// </summary>
        public object GetModelByPredicate(Predicate<BaseModel> predicate)
        {
            return modelsList.Find(predicate);
        }

        public int getModelId(BaseModel model)
        {
            var modelFromBank = getModelFromBank(model) as BaseModel;

            if (modelFromBank != null)
                return modelFromBank.Id;

            return -1;
        }

        public object getModelFromBank(BaseModel model)
        {
            BaseModel modelInBank;
            if (modelByModel.TryGetValue(model, out modelInBank))
                return modelInBank;
            return null;
        }

        /// <summary>
        /// Matches on Type and View only, ignoring every other field.
        /// </summary>
        public BlockModel GetBlockModelByPartialData(BlockModel model)
        {
            BlockModel toReturn = null;

            foreach (var modelPair in modelByModel)
            {
                BlockModel blockModel = null;
                try
                {
                    blockModel = modelPair.Value as BlockModel;
                }
                catch (InvalidCastException ex)
                {
                    DebugConsole.Log(ex);
                }
                if (blockModel != null && blockModel.Type == model.Type && blockModel.View == model.View)
                {
                    // When several models match, a warning is logged and the last one found is
                    // returned.
                    if (toReturn != null)
                    {
                        Debug.LogWarning("Found several models alike, FIXME or models or just make a better solution");
                    }

                    toReturn = blockModel;
                }
            }

            return toReturn;
        }
    }
}
