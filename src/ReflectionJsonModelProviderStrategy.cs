/*
 * Builds models from JSON and writes them back by reflection over public properties tagged with a
 * model field attribute. ParseJsonArray and WriteInJson first collect the type, setter and getter
 * of each tagged property into instance fields, run the base loop, then clear those fields.
 * ParseJson and ConvertModelInJson read the fields, so they work only inside those two calls.
 * Reading creates each model through the model factory for its type, then sets each field that is
 * present and non-null in the JSON.
 */
using Assets.scripts.inGame;
using Assets.modules.utils.Json;
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public class ReflectionJsonModelProviderStrategy : BaseJsonModelProviderStrategy
{
    /// <summary>
    /// Keyed by JSON field name. Filled only while a parse or a write is in progress, and null
    /// otherwise.
    /// </summary>
    private Dictionary<string, Type> currentModelPropertyTyps;
    private Dictionary<string, MethodInfo> currentModelPropertySetters;
    private Dictionary<string, MethodInfo> currentModelPropertyGetters;



    public ReflectionJsonModelProviderStrategy()
        : base()
    {
    }

    protected override List<object> ParseJsonArray(Type modelType, JSONArray inputDataJsonArray, object arg)
    {
        getModelPropertyInfo(modelType, out currentModelPropertyTyps, out currentModelPropertySetters, out currentModelPropertyGetters);
        List<object> models = base.ParseJsonArray(modelType, inputDataJsonArray, arg);

        // save memory
        currentModelPropertyTyps = null;
        currentModelPropertySetters = null;
        currentModelPropertyGetters = null;

        return models;
    }

    protected override bool ParseJson(JSONNode modelJson, Type modelType, object arg, out object model)
    {
        model = null;

        object[] createInstanceParams;
        // A false result from the hook rejects this element, and with it the whole array in the
        // base loop. Null parameters select the parameterless factory call.
        if (GetCreateInstanceParams(modelJson, out createInstanceParams))
        {
            model = (createInstanceParams != null) ?
                ModelFactoryProvider.GetModelFactory(modelType).CreateModel(modelType, createInstanceParams) :
                ModelFactoryProvider.GetModelFactory(modelType).CreateModel(modelType);
        }
        else
        {
            return false;
        }

        // parsing fields
        foreach(KeyValuePair<string, Type> property in currentModelPropertyTyps)
        {
            // Missing or null JSON fields are skipped, so the model keeps its own value for them.
            if (JSON.IsNull(modelJson, property.Key)) continue;

            // Only NotImplementedException is caught, logged and skipped. Any other exception from
            // the conversion or the setter propagates.
            try
            {
                object field = modelJson[property.Key].As(property.Value);
                // A conversion that yields null also leaves the property unset.
                if (field != null)
                {
                    currentModelPropertySetters[property.Key].Invoke(model, new object[] { field });
                }
            }
            catch (NotImplementedException exception)
            {
                Debug.LogException(exception);
                Debug.LogWarning(string.Format("json exception: modelType:{0} field:{1}", modelType.Name, property.Key));
                continue;
            }
        }
        return true;
    }

    /// <summary>
    /// Hook for subclasses that need constructor arguments from the JSON. The default asks for none
    /// and always succeeds.
    /// </summary>
    protected virtual bool GetCreateInstanceParams(JSONNode modelJson, out object[] createInstanceParams)
    {
        createInstanceParams = null;
        return true;
    }

    protected override List<object> WriteInJson(Type modelType, List<object> models, JSONNode dataPointerJson)
    {
        getModelPropertyInfo(modelType, out currentModelPropertyTyps, out currentModelPropertySetters, out currentModelPropertyGetters);
        List<object> descriptors = base.WriteInJson(modelType, models, dataPointerJson);

        // save memory
        currentModelPropertyTyps = null;
        currentModelPropertySetters = null;
        currentModelPropertyGetters = null;

        return descriptors;
    }

    protected override bool ConvertModelInJson(object model, Type modelType, out JSONClass jsonModel)
    {
        jsonModel = new JSONClass();
        
        // Each mapped property is read through its getter and stored under its field name. This
        // method always reports success.
        foreach (KeyValuePair<string, Type> pair in currentModelPropertyTyps)
        {
            object value = currentModelPropertyGetters[pair.Key].Invoke(model, new object[] { });
            jsonModel[pair.Key].SetAs(pair.Value, value);
        }
        return true;
    }

    protected void getModelPropertyInfo(Type modelType, out Dictionary<string, Type> modelPropertyTypes, out Dictionary<string, MethodInfo> modelPropertySetters, out Dictionary<string, MethodInfo> modelPropertyGetters)
    {
        modelPropertyTypes = new Dictionary<string, Type>();
        modelPropertySetters = new Dictionary<string, MethodInfo>();
        modelPropertyGetters = new Dictionary<string, MethodInfo>();

        // A property is mapped only if it carries the attribute, has a non-empty field name, and
        // is both readable and writable.
        foreach (PropertyInfo property in modelType.GetProperties())
        {
            Attribute fieldAttr = Attribute.GetCustomAttribute(property, typeof(ModelFieldAttribute), true);
            if (fieldAttr == null) continue;
            string fieldName = (fieldAttr as ModelFieldAttribute).fieldName;
            if (string.IsNullOrEmpty(fieldName))
            {
                Debug.LogWarning(string.Format("filedName in GEModelFieldAttribute is null or empty! modelType:{0} prName:{1}", modelType.Name, property.Name));
                continue;
            }
            if (!(property.CanWrite && property.CanRead)) continue;
            // A duplicate field name makes the first Add throw before the setter and getter Adds
            // run. The three maps therefore stay in step, and the first property with that name is
            // kept.
            try
            {
                modelPropertyTypes.Add(fieldName, property.PropertyType);
                modelPropertySetters.Add(fieldName, property.GetSetMethod());
                modelPropertyGetters.Add(fieldName, property.GetGetMethod());
            }
            catch (Exception exception)
            {
                Debug.LogWarning(string.Format("more that one properties have one GEModelFieldAttribute::fieldName! modelType:{0} prName:{1} fieldName:{2}", modelType.Name, property.Name, fieldName));
                Debug.LogException(exception);
            }
        }

        // A type with no mapped properties only logs a warning. Parsing then yields models with
        // every property left as the factory made it.
        if(modelPropertyTypes.Count <= 0)
            Debug.LogWarning(string.Format("modelPropertyTypes.Count <= 0! modelType: {0}", modelType.Name));
    }

}
