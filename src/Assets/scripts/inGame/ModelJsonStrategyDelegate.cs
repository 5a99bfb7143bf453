/*
 * Dispatches the loading and saving of a mixed list of models to per-type strategies. On load,
 * every element of a flat JSON array is grouped by the string found at the key field. Each key is
 * resolved to a Type through modelTypeMap and then to a strategy through strategiesMap, and that
 * strategy loads the group with LoadModels. On save, models are grouped by their runtime type, and
 * each group goes to its strategy's PrepareModels. Init must be called first to supply both maps.
 * A missing key field, an unknown key or an unregistered type makes the whole call return null,
 * discarding groups already processed.
 */
using Assets.modules.utils.Json;
using System;
using System.Collections.Generic;

namespace Assets.scripts.inGame
{
    public class ModelJsonStrategyDelegate : BaseJsonModelProviderStrategy
    {
        #region properties
        private Dictionary<string, Type> modelTypeMap;
        private Dictionary<Type, AbstractModelProviderStrategy> strategiesMap;
        /// <summary>
        /// Path of the key field, "type" by default, read through parseJsonPath; Init replaces it.
        /// </summary>
        private string jsonFieldWithKeyString = "type";
        #endregion
        #region api
        /// <summary>
        /// Stores the dictionaries by reference, not as copies, so later edits to the caller's maps
        /// change how this delegate resolves types.
        /// </summary>
        public void Init(string jsonFieldWithKeyString, Dictionary<string, Type> modelTypeMap, Dictionary<Type, AbstractModelProviderStrategy> strategiesMap)
        {
            this.jsonFieldWithKeyString = jsonFieldWithKeyString;
            this.modelTypeMap = modelTypeMap;
            this.strategiesMap = strategiesMap;
        }
        /// <summary>
        /// Results come back group by group, not in input order. For inputs keyed [a, b, a], the
        /// output is the two a models followed by the b model.
        /// </summary>
        protected override List<object> ParseJsonArray(Type modelType, JSONArray inputDataJsonArray, object arg)
        {//inputDataJsonArray is a flat array of models
            List<object> resVector = new List<object>();

            Dictionary<string, JSONArray> strParsedArray = new Dictionary<string, JSONArray>();

            for (int i = 0; i < inputDataJsonArray.Count; ++i)
            {
                // Stops at the first element that lacks the key field, and no partial list is
                // returned.
                if (!packJsonModel(strParsedArray, inputDataJsonArray[i]))
                    return null;
            }
            #region requesting
            // The strategy for each group receives every node of that key at once, and its models
            // are appended after those of earlier groups.
            foreach (var sub in strParsedArray)
            {
                var requested = requestModels(sub.Key, sub.Value, arg);

                if (requested != null)
                {
                    resVector.AddRange(requested);
                }
                else return null;
            }
            #endregion

            return resVector;
        }

        /// <summary>
        /// Appends the node to the array for its key, creating that array the first time the key
        /// appears; assigning at index -1 appends. Returns false only when the key field is absent.
        /// </summary>
        protected bool packJsonModel(Dictionary<string, JSONArray> jsonModelsContainer, JSONNode jsonModel)
        {
            #region utillity checks
            var strValueNode = jsonModel.parseJsonPath(jsonFieldWithKeyString);
            if (strValueNode == null)
            {
                UnityEngine.Debug.LogWarning(string.Format("jsonModel has not field:{0}!", jsonFieldWithKeyString));
                return false;
            }
            #endregion
            string key = strValueNode.Value;
            if (jsonModelsContainer.ContainsKey(key))
            {
                jsonModelsContainer[key][-1] = jsonModel;
            }
            else
            {
                JSONArray newArray = new JSONArray();
                newArray[-1] = jsonModel;
                jsonModelsContainer.Add(key, newArray);
            }

            return true;
        }
        /// <summary>
        /// Resolves in two steps, key string to concrete Type and then Type to strategy. The
        /// sub-strategy receives the concrete Type, not the outer modelType.
        /// </summary>
        protected List<object> requestModels(string keyStr, JSONArray jsonModels, object arg)
        {
            if (!modelTypeMap.TryGetValue(keyStr, out Type concreteModelType))
            {
                UnityEngine.Debug.LogWarning(string.Format("can not find concreteModelType for keyStr:{0}!", keyStr));
                return null;
            }

            if (!strategiesMap.TryGetValue(concreteModelType, out AbstractModelProviderStrategy strategy))
            {
                UnityEngine.Debug.LogWarning(string.Format("can not find strategy for keyStr:{0}!", keyStr));
                return null;
            }
            return strategy.LoadModels(concreteModelType, jsonModels, arg);
        }

        /// <summary>
        /// Parsing one model at a time does not apply here, because whole groups go to
        /// sub-strategies; calling this throws NotSupportedException.
        /// </summary>
        protected sealed override bool ParseJson(JSONNode modelJson, Type modelType, object arg, out object model)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// The same dataPointerJson is passed to each group's strategy, and the returned lists are
        /// joined in group order.
        /// </summary>
        protected override List<object> WriteInJson(Type modelType, List<object> models, JSONNode dataPointerJson)
        {
            List<object> resVector = new List<object>();
             Dictionary<Type, List<object>> typedModels = new Dictionary<Type, List<object>>();
            foreach (var model in models)
            {
                if (!packModel(typedModels, model))
                    return null;
            }

            foreach (var sub in typedModels)
            {
                var requested = requestJsonModels(sub.Key, sub.Value, dataPointerJson);

                if (requested != null)
                {
                    resVector.AddRange(requested);
                }
                else return null;
            }
            return resVector;
        }
        /// <summary>
        /// Groups models by their exact runtime type and always returns true.
        /// </summary>
        protected bool packModel(Dictionary<Type, List<object>> modelsContainer, object model)
        {
            var type = model.GetType();
            if (modelsContainer.ContainsKey(type))
                modelsContainer[type].Add(model);
            else
                modelsContainer.Add(type, new List<object>() { model });

            return true;
        }
        /// <summary>
        /// A runtime type without a registered strategy logs a warning and makes the whole save
        /// return null.
        /// </summary>
        protected List<object> requestJsonModels(Type modelConcreteType, List<object> models, JSONNode jsonContainer)
        {
            if (!strategiesMap.TryGetValue(modelConcreteType, out AbstractModelProviderStrategy strategy))
            {
                UnityEngine.Debug.LogWarning(string.Format("can not find strategy for modelConcreteType:{0}!", modelConcreteType.Name));
                return null;
            }
            return strategy.PrepareModels(modelConcreteType, models, jsonContainer, false);
        }

        protected sealed override bool ConvertModelInJson(object model, Type modelType, out JSONClass jsonModel)
        {
            throw new NotSupportedException();
        }
        #endregion
    }
}
