/*
 * Base class for serializable models identified by an integer id. Subclasses extend ToJson and
 * FromJson to carry their own fields. When saveClassType is set, the JSON also records the runtime
 * type, and FromTypedJson reads it back to create the right subclass before letting that subclass
 * fill itself.
 */
using System.Collections.Generic;
using Assets.modules.utils.Json;
using System;

namespace Assets.Scripts.Utils.MVVMUtils
{
	[System.Serializable]
	public class BaseModel : ICloneable
	{
		public const string CLASS_TYPE_FIELD_NAME = "ClassType";
		public const string ASSEMBLY_NAME_FIELD = "AssemblyName";
		public const string ID_FIELD_NAME = "id";

		[ModelField(ID_FIELD_NAME)]
		public virtual int Id { get; set;}

		/// <summary>
		/// Equality depends only on the runtime type, so two instances of the same class are equal
		/// whatever their ids or fields.
		/// </summary>
		public override bool Equals( object obj )
		{
			if (obj == null)
			{
				return false;
			}

			if( !GetType().Equals( obj.GetType() ) )
			{
				return false;
			}

			return true;
		}
		
		/// <summary>
		/// Every instance hashes to 0, so objects that Equals treats as equal (same type) always
		/// share a hash.
		/// </summary>
		public override int GetHashCode()
		{
			return 0;
		}

		/// <summary>
		/// Returns one more than the highest id, or 0 for an empty sequence. Example: ids 3, 7, 5
		/// raise the result to 4, then to 8, and 5 leaves it at 8.
		/// </summary>
		public static int GetNewModelId<T>( IEnumerable<T> models ) where T : BaseModel
		{
			int maxId = 0;
			foreach (T bm in models)
			{
				if (maxId <= bm.Id)
				{
					maxId = bm.Id + 1;
				}
			}
			return maxId;
		}

		/// <summary>
		/// MemberwiseClone copies fields shallowly, so the copy shares any reference fields a
		/// subclass holds.
		/// </summary>
		public virtual object Clone()
		{
			return MemberwiseClone();
		}

		public virtual bool HasIdField { get { return true; } }

		public virtual bool HasNameField { get { return true; } }

		public virtual JSONClass ToJson(bool saveClassType = false)
		{
			var json = new JSONClass();
			if(saveClassType)
			{
				json[CLASS_TYPE_FIELD_NAME] = GetType().FullName;
				json[ASSEMBLY_NAME_FIELD] = GetType().AssemblyQualifiedName;
			}
			json[ID_FIELD_NAME].AsInt = Id;

			return json;
		}

		public virtual void FromJson(JSONClass json)
		{
			Id = json[ID_FIELD_NAME].AsInt;
		}

		public static BaseModel FromTypedJson(JSONClass json)
		{
			// Resolves the type from the ClassType entry, builds it with its parameterless
			// constructor and lets that subclass's FromJson fill it.
			var type = Type.GetType(json[CLASS_TYPE_FIELD_NAME]);
			var instance = Activator.CreateInstance (type) as BaseModel;
			instance.FromJson (json);
			return instance;
		}

		public static BaseModel FromTypedJson(string json)
		{
			return FromTypedJson(JSONNode.Parse (json) as JSONClass);
		}
	}
}
