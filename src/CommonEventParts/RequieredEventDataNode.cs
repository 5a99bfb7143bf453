/*
 * Holds an event type and its list of argument filters, and can copy them deeply. It converts them
 * to and from a JSON object with EventType as the enum name and EventArgs as an array of the
 * arguments.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.modules.utils.Json;
using UnityEngine;

//	Fields required for Designers Events
namespace CommonEventParts
{
	[Serializable]
	public class RequieredEventDataNode
	{
		public const string EVENT_TYPE = "EventType";
		public const string EVENT_ARGS = "EventArgs";

		[SerializeField]
		public EventTypesEnum eventType = EventTypesEnum.QUEST_STATE_EVENT;
		[SerializeField]
		public List<RequiredEventArgs> args = new List<RequiredEventArgs>();

		public RequieredEventDataNode()
		{
		}

		/// <summary>
		/// Each argument is rebuilt through its own copy constructor, so the copy and the source
		/// share no RequiredEventArgs instances.
		/// </summary>
		public RequieredEventDataNode(RequieredEventDataNode from)
		{
			eventType = from.eventType;
			for (int i = 0; i < from.args.Count; i++)
			{
				args.Add(new RequiredEventArgs(from.args[i]));
			}
		}

		public JSONNode ToJson()
		{
			var o = new JSONClass();
			o[EVENT_TYPE] = eventType.ToString();
			o[EVENT_ARGS] = ArgsToJson(args);

			return o;
		}

		public static JSONArray ArgsToJson(List<RequiredEventArgs> args)
		{
			JSONArray o = new JSONArray();
			// A null list serializes as an empty array.
			if (args == null)
				return o;
			for (int i = 0; i < args.Count; i++)
			{
				o[i] = args[i].ToJson();
			}

			return o;
		}

		public void ArgsFromJson(JSONNode node)
		{
			args = new List<RequiredEventArgs>();

			JSONArray arr = node.AsArray;
			for (int i = 0; i < arr.Count; i++)
			{
				RequiredEventArgs arg = new RequiredEventArgs();
				// An argument whose FromJson throws is dropped without notice, so the list can
				// come back shorter than the JSON array.
				try
				{
					arg.FromJson(arr[i]);
					args.Add(arg);
				}
				catch (Exception) { }
			}
		}

		public void FromJson(JSONNode node)
		{
			// Enum.Parse throws on a name that is not an EventTypesEnum member. Because this
			// happens before the arguments are read, args is then left unchanged.
			eventType = (EventTypesEnum)Enum.Parse(typeof(EventTypesEnum), (string)node[EVENT_TYPE]);
			ArgsFromJson(node[EVENT_ARGS]);
		}
	}
}
