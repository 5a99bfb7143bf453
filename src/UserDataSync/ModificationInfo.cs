/*
 * Carries one field change in the shape shared by the local SQLite table, the server JSON and
 * UDModification, and converts between them. Static maps built once link each synced model class
 * to its local model type string, taken from its GEModelAttribute. They also link that string to
 * the name the server uses. Each conversion translates model_type through these maps, substituting
 * the literal unkown_model_type when a type is not listed. Numbers are held as strings, and the
 * unused one of value and delta is left empty.
 */
using System;
using System.Collections.Generic;

using UnityEngine.Assertions;

using Assets.Scripts.GEManagerImpl.geModelManager.models;
using Assets.scripts.moduleImplementations.GEManagerImpl.geModelManager.models;
using Sales;
using DeepLinks;

using Json = Assets.modules.utils.Json.JSON;
using JSONNode = Assets.modules.utils.Json.JSONNode;
using JSONClass = Assets.modules.utils.Json.JSONClass;
using JSONArray = Assets.modules.utils.Json.JSONArray;

// Converting between different representations of modification
// 1. [SQL table] <-> [ModificationInfo] -- ModificationInfo(DataRow)
// 2. [JSON server request] <-> [ModificationInfo] -- ModificationInfo(JSON), ModificationInfo::ToJson()
// 3. [UDModification] <-> [ModificationInfo] -- ModificationInfo(UDModification), ModificationInfo::ToUDModification()

namespace UserDataSync
{
	public class ModificationInfo
	{
		/// <summary>
		/// These four maps are class to local type, local type to class, local to server name, and
		/// server name to local. They are filled together, so each listed type appears in all four.
		/// </summary>
		private static readonly Dictionary<Type, string> typeToModelType = new Dictionary<Type, string>();
		private static readonly Dictionary<string, Type> modelTypeToType = new Dictionary<string, Type>();
		private static readonly Dictionary<string, string> modelTypeToServerModelType = new Dictionary<string, string>();
		private static readonly Dictionary<string, string> serverModelTypeToModelType = new Dictionary<string, string>();

		public int id;
		public string model_name;
		public string model_type;
		public string field_name;
		public string field_value;
		public string field_delta;
		public int apply_time;
		public bool is_string;
		public string device_id = null; // is not used in parsing from SQLite

		static ModificationInfo()
		{
			GenericPairClass<Type, string>[] pairs = {
				new GenericPairClass<Type, string>(typeof(ConversationModel), "Conversations"),
				new GenericPairClass<Type, string>(typeof(EpisodeModel), "Episodes"),
				new GenericPairClass<Type, string>(typeof(IsoModel), "IsoObjects"),
				new GenericPairClass<Type, string>(typeof(LvlModel), "Levels"),
				new GenericPairClass<Type, string>(typeof(QuestModel), "Quests"),
				new GenericPairClass<Type, string>(typeof(ResourceModel), "Resources"),
				new GenericPairClass<Type, string>(typeof(OfferModel), "Offers"),
				new GenericPairClass<Type, string>(typeof(DeepLinkModel), "DeepLinks"),
				new GenericPairClass<Type, string>(typeof(PersistentPrefModel), "PersistentPrefs")
			};
			// Dictionary.Add throws on a repeated or null key, so every listed class needs a
			// GEModelAttribute and distinct names on both sides. A throw here makes any later use
			// of ModificationInfo fail.
			foreach(var pair in pairs)
			{
				string modelType = GetModelTypeByClass(pair.left);
				string serverModelType = pair.right;
				typeToModelType.Add(pair.left, modelType);
				modelTypeToType.Add(modelType, pair.left);
				modelTypeToServerModelType.Add(modelType, serverModelType);
				serverModelTypeToModelType.Add(serverModelType, modelType);
			}
		}

		// Used for converting UDModification to ModificationInfo
		// This constructor does not assing device_id on default. Further reason for this: LocalModification cannot be applied to server -> do not use it
		public ModificationInfo(int id, UDModification modification)
		{
			this.id = id;
			this.model_name = modification.model_name_id;
			this.model_type = typeToModelType.ContainsKey(modification.modelType) ? typeToModelType[modification.modelType] : "unkown_model_type";
			this.field_name = modification.field_name;

			// is_string wins first, then a present value, then a delta. Example: a modification
			// with only field_delta 3 gives an empty field_value and field_delta "3".
			if(modification.isString)
			{
				field_value = modification.string_value;
				field_delta = String.Empty;
			}
			else if(modification.field_value.HasValue)
			{
				field_value = modification.field_value.Value.ToString();
				field_delta = String.Empty;
			}
			else if(modification.field_delta.HasValue)
			{
				field_value = String.Empty;
				field_delta = modification.field_delta.Value.ToString();
			}
			else
			{
				field_value = String.Empty;
				field_delta = String.Empty;
				Assert.IsTrue(false);
			}
			apply_time = modification.applyTime;
			is_string = modification.isString;
		}

		// Used for converting SQL::DataRow to ModificationInfo.
		public ModificationInfo(DataRow sqlRow)
		{
			try {
				// SQLite integers arrive boxed as Int64; a value beyond the int range is logged
				// and replaced by -1.
				id = Convert.ToInt32((System.Int64)sqlRow["id"]);
			} catch(OverflowException) {
				DebugConsole.Log("int overflow (id of modification): " + (System.Int64)sqlRow["id"]);
				id = -1;
			}
			model_name = (string)sqlRow["model_name"];
			model_type = (string)sqlRow["model_type"];
			field_name = (string)sqlRow["field_name"];
			field_value = (string)sqlRow["field_value"];
			field_delta = (string)sqlRow["field_delta"];
			try {
				apply_time = Convert.ToInt32((System.Int64)sqlRow["apply_time"]);
			} catch(OverflowException) {
				DebugConsole.Log("int overflow (apply_time of modification): " + (System.Int64)sqlRow["apply_time"]);
				apply_time = -1;
			}

			// DoStoreModifications in ModificationsStorage writes this as 1 or 0; any non-zero
			// value reads as true.
			is_string = (System.Int64)sqlRow["is_string"] != 0 ? true : false;
		}

		// Used for converting server JSONNode [assumed as server json response to GET modifications] to ModificationInfo.
		public ModificationInfo(JSONNode json)
		{
			id = json["id"].AsInt;
			device_id = (string)json["device_id"];
			model_name = (string)json["model_name"];
			// The server's model type name is mapped back to the local one.
			model_type = serverModelTypeToModelType.ContainsKey((string)json["model_type"]) ? serverModelTypeToModelType[(string)json["model_type"]] : "unkown_model_type";
			field_name = (string)json["field_name"];

			// in mongo db, after deserializing them in model have null (not string.Empty) values
			field_value = (string)json["field_value"];
			field_delta = (string)json["field_delta"];
			// Missing fields become empty strings, so later checks against string.Empty behave as
			// they do for local records.
			if(field_value == null)
				field_value = String.Empty;
			if(field_delta == null)
				field_delta = String.Empty;

			apply_time = json["apply_time"].AsInt;
			is_string = json["is_string"].AsBool;
		}

		/// <summary>
		/// Returns null when the text does not parse; otherwise defers to the overload below.
		/// </summary>
		public static ModificationInfo[] FromJSON(string jsonString)
		{
			JSONNode json = Json.Parse(jsonString);
			if(json == null) {
				DebugConsole.Log("Failed to parse json\n" + jsonString, UnityEngine.LogType.Error);
				return null;
			}
			return FromJSON(json);
		}

		public static ModificationInfo[] FromJSON(JSONNode json)
		{
			// Expects an object holding a modifications array and builds one record per element,
			// in order. A missing array gives null, and an empty one gives an empty array.
			JSONArray jsonModifications = json["modifications"].AsArray;
			if(jsonModifications == null) {
				DebugConsole.Log("Modifications is null in json\n" + (string)json, UnityEngine.LogType.Error);
				return null;
			}

			ModificationInfo[] output = new ModificationInfo[jsonModifications.Count];
			for(int i = 0; i < jsonModifications.Count; ++i)
				output[i] = new ModificationInfo(jsonModifications[i]);
			return output;
		}

		// Used for converting internal ModificationInfo (id, model_name, model_type, etc) into JSON sent to server
		public JSONNode ToJson(string deviceID)
		{
			JSONNode json = new JSONClass();
			// The caller's device id is sent rather than the device_id field, and model_type is
			// translated to the server name.
			json["device_id"] = deviceID;
			json["id"].AsInt = id;
			json["model_name"] = model_name;
			json["model_type"] = modelTypeToServerModelType.ContainsKey(model_type) ? modelTypeToServerModelType[model_type] : "unkown_model_type";
			json["field_name"] = field_name;
			json["field_value"] = field_value;
			json["field_delta"] = field_delta;
			json["apply_time"].AsInt = apply_time;
			json["is_string"].AsBool = is_string;
			return json;
		}

		public UDModification ToUDModification()
		{
			if(!modelTypeToType.ContainsKey(model_type)) {
				DebugConsole.Log("Unknown model_type " + model_type, UnityEngine.LogType.Error);
				return null;
			}
			// Each branch below marks the result doNotSync and copies apply_time. The delta branch
			// passes null for the value. Example: an empty field_value with field_delta -2 gives a
			// delta of -2.
			if(is_string)
			{
				UDModification modif = UDModification.createStringUDModification(modelTypeToType[model_type], null, model_name, field_name, field_value);
				modif.doNotSync = true;
				modif.applyTime = apply_time;
				return modif;
			}
			else if(field_value != string.Empty)
			{
				int value;
				// A non-numeric text such as 1.5 fails int.TryParse and yields null instead of
				// throwing.
				if(!int.TryParse(field_value, out value)) {
					DebugConsole.Log("Failed to parse field_value " + field_value, UnityEngine.LogType.Error);
					return null;
				}

				UDModification modif = UDModification.createUDModification(modelTypeToType[model_type], null, model_name, field_name, value);
				modif.doNotSync = true;
				modif.applyTime = apply_time;
				return modif;
			}
			else if(field_delta != string.Empty)
			{
				int delta;
				if(!int.TryParse(field_delta, out delta)) {
					DebugConsole.Log("Failed to parse field_delta " + field_delta, UnityEngine.LogType.Error);
					return null;
				}
					
				UDModification modif = UDModification.createUDModification(modelTypeToType[model_type], null, model_name, field_name, null, delta);
				modif.doNotSync = true;
				modif.applyTime = apply_time;
				return modif;
			}
			// Returns null when the model type is unknown, when both the value and the delta are
			// empty, or when a number fails to parse.
			return null;
		}

		public override string ToString()
		{
			// Records read from SQLite or built from a UDModification have no device_id, so they
			// print with LOCAL_MODIFICATION.
			return ToJson(device_id != null ? device_id : "LOCAL_MODIFICATION").ToString();
		}

		private static string GetModelTypeByClass(Type t)
		{
			// Reads geModelSynonym from the class's GEModelAttribute; a class without one is
			// logged and null is returned.
			GEModelAttribute geModelAttr = Attribute.GetCustomAttribute(t, typeof(GEModelAttribute)) as GEModelAttribute;
			if(geModelAttr == null)
			{
				DebugConsole.Log("class doesnt have GEModelAttribute " + t, UnityEngine.LogType.Error);
				return null;
			}
			return geModelAttr.geModelSynonym;
		}
	}
}

/// <summary>
/// Mutable two-value holder, used above to list class and server name pairs.
/// </summary>
public class GenericPairClass<T1,T2>
{
	public T1 left;
	public T2 right;

	public GenericPairClass(T1 left, T2 right)
	{
		this.left = left;
		this.right = right;
	}
}
