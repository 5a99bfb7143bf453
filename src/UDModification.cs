/*
 * Describes one change to a user-data field and works out which model type it targets. The static
 * factories build the runtime kind with id 0, a fresh GUID as name, the target type, an id or a
 * name id, and either an integer value and delta or a string value. The create-model variant
 * stores the new model's info as a string under a reserved field name. Setting model_name looks
 * the name up in a static synonym table, filled once on first use by scanning the assembly for
 * GEModel subclasses, and stores the match in modelType.
 */
using System;
using System.Reflection;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// describes user data modification event
/// </summary>
public class UDModification : GEModel
{
    // string to identify modification, that create model (in stored field_name)
    public const string CREATING_MODEL_FIELD_NAME = "CREATE_MODEL";
    private string _model_name;
    /// <summary>
    /// Set true by the string and create-model factories, which fill string_value instead of
    /// field_value.
    /// </summary>
    public bool isString;
    public bool doNotSync;
    public int applyTime = -1;

    public UDModification(int id, string name) : base(id, name)
    {
        // Constructor-built instances count as non-dynamic; only the static factories below set
        // the flag true, through object initializers that run after this constructor.
        isDynamicModification = false;
    }

    [ModelFieldAttribute("model_name")]
    public string model_name
    {
        get
        {
            return _model_name;
        }
        set
        {
            // Setting the same name again returns early, so the synonym lookup and its warning run
            // only when the name changes; two nulls also compare equal here.
            if (string.Equals(value, _model_name))
            {
                return;
            }

            _model_name = value;
            UpdateModelType();
        }
    }

    public Type modelType { get; private set; }
    public int? model_id { get; set; }
    public string model_name_id { get; set; }
    [ModelField("field_name")]
    public string field_name { get; set; }
    public int? field_value { get; set; }
    public int? field_delta { get; set; }
    public string string_value { get; set; }
    public bool isDynamicModification { get; private set; }
    /// <summary>
    /// True for instances from createModelCreatingModification, or for any whose field_name is set
    /// to the reserved constant.
    /// </summary>
    public bool isModelCreatingModification
    {
        get
        {
            return field_name == CREATING_MODEL_FIELD_NAME;
        }
    }

    /// <summary>
    /// Overload for targets addressed by integer id; model_name_id stays null.
    /// </summary>
    public static UDModification createUDModification(Type modelType, int modelId, string geUdFieldName, int? value, int? delta = null)
    {
        return createUDModification(modelType, modelId, null, geUdFieldName, value, delta);
    }

    /// <summary>
    /// Overload for targets addressed by name id; model_id stays null.
    /// </summary>
    public static UDModification createUDModification(Type modelType, string modelNameId, string geUdFieldName, int? value, int? delta = null)
    {
        return createUDModification(modelType, null, modelNameId, geUdFieldName, value, delta);
    }

    /// <summary>
    /// For example, createUDModification(t, 5, null, "gold", 100) yields model_id 5, field_value
    /// 100 and field_delta null, because delta defaults to null.
    /// </summary>
    public static UDModification createUDModification(Type modelType, int? modelId, string modelNameId, string geUdFieldName, int? value, int? delta = null)
    {
        return new UDModification(0, Guid.NewGuid().ToString())
        {
            modelType = modelType, 
            model_id = modelId, 
            model_name_id = modelNameId, 
            field_name = geUdFieldName, 
            field_value = value, 
            field_delta = delta, 
            isDynamicModification = true
        };
    }

    public static UDModification createStringUDModification(Type modelType, int? modelId, string modelNameId, string geUdFieldName, string value)
    {
        return new UDModification(0, Guid.NewGuid().ToString())
        {
            modelType = modelType, 
            model_id = modelId, 
            model_name_id = modelNameId, 
            field_name = geUdFieldName, 
            string_value = value, 
            isString = true, 
            isDynamicModification = true
        };
    }

    public static UDModification createModelCreatingModification(Type modelType, int? modelId, string modelNameId, string newModelInfo)
    {
        return new UDModification(0, Guid.NewGuid().ToString())
        {
            modelType = modelType, 
            model_id = modelId, 
            model_name_id = modelNameId, 
            field_name = CREATING_MODEL_FIELD_NAME, 
            string_value = newModelInfo, 
            isString = true, 
            isDynamicModification = true
        };
    }

    /// <summary>
    /// IsSubclassOf leaves out GEModel itself but includes indirect subclasses. Passing inherit
    /// true lets a GEModelAttribute on a base class supply the synonym; without an attribute the
    /// plain type name is the key.
    /// </summary>
    private static void initGEModelNameSynonyms()
    {
        geModelNameSynonyms = new Dictionary<string, Type>();
        var baseType = typeof(GEModel);

        var allTypes = Assembly.GetAssembly(typeof(UDModification)).GetTypes();
        foreach (var type in allTypes)
        {
            if (!type.IsSubclassOf(baseType))
            {
                continue;
            }

            var synonym = type.Name;
            var attributes = type.GetCustomAttributes(typeof (GEModelAttribute), true);
            if (attributes != null && attributes.Length > 0)
            {
                synonym = ((GEModelAttribute) attributes[0]).geModelSynonym;
            }

            try
            {
                // Dictionary.Add throws on a repeated key, so the first type registered under a
                // synonym stays and later ones are only logged.
                geModelNameSynonyms.Add(synonym, type);
            }
            catch (Exception)
            {
                Debug.LogWarning(string.Format("GEModelSynonymMap: more than one type on synonym! type:{0} synonym:{1}", type.Name, synonym));
            }
        }
    }

    private void UpdateModelType()
    {
        // The table is static, so it is built once and shared by every instance.
        if (geModelNameSynonyms == null)
        {
            initGEModelNameSynonyms();
        }

        Type type;
        // An unknown name sets modelType to null rather than keeping the previous type.
        if (geModelNameSynonyms.TryGetValue(_model_name, out type))
        {
            modelType = type;
        }
        else
        {
            Debug.LogWarning(string.Format("geModelNameSynonyms has not {0}!", _model_name ?? string.Empty));
            modelType = null;
        }
    }

    private static Dictionary<string, Type> geModelNameSynonyms = null;
}
