using System;
using Assets.modules.utils.Json;
using UnityEngine;

namespace CommonEventParts
{
	/// <summary>
	/// One argument a designer event must carry: its key and the value it must have.
	/// </summary>
	[Serializable]
	public class RequiredEventArgs
	{
		public const string ARG_TYPE = "ArgType";
		public const string ARG_VALUE = "ArgValue";

		[SerializeField]
		public EventArgsEnum argType;
		[SerializeField]
		public string argValue;

		public RequiredEventArgs()
		{
		}

		public RequiredEventArgs(RequiredEventArgs from)
		{
			argType = from.argType;
			argValue = from.argValue;
		}

		public JSONNode ToJson()
		{
			var o = new JSONClass();
			o[ARG_TYPE] = argType.ToString();
			o[ARG_VALUE] = argValue;

			return o;
		}

		/// <summary>
		/// Enum.Parse throws on an unknown or missing key name.
		/// </summary>
		public void FromJson(JSONNode node)
		{
			argType = (EventArgsEnum)Enum.Parse(typeof(EventArgsEnum), (string)node[ARG_TYPE]);
			argValue = node[ARG_VALUE];
		}
	}
}
