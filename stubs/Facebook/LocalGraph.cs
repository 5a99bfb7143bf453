// Stand-in for the Facebook Graph API: the graph the Facebook SDK stand-in (FB) answers from, kept on this
// machine: the app, the local user (with an empty friends list) and the objects and app requests posted
// during the run. Answers are the JSON text the Graph API gives; there is no network.
using System;
using System.Collections.Generic;
using Facebook.MiniJSON;

namespace Facebook.Unity
{
	internal static class LocalGraph
	{
		public const string AppId = "100000000000001";
		public const string UserId = "100000000000002";

		private static readonly Dictionary<string, object> app = new Dictionary<string, object>
		{
			{ "id", AppId },
			{ "name", "Local app" },
			{ "namespace", "localapp" }
		};

		private static readonly Dictionary<string, object> user = new Dictionary<string, object>
		{
			{ "id", UserId },
			{ "name", Environment.UserName },
			{ "installed", true }
		};

		private static readonly Dictionary<string, Dictionary<string, object>> objects = new Dictionary<string, Dictionary<string, object>>();
		private static int lastObjectNumber;

		// The local user as the "from" field of what the user posts.
		public static Dictionary<string, object> From()
		{
			return new Dictionary<string, object> { { "id", UserId }, { "name", user["name"] } };
		}

		// The query is a Graph path ("me", "me/friends", an object id), optionally with "?name=value&..."
		// parameters. Returns the answer's JSON, or null with the error message in error.
		public static string Call(string query, HttpMethod method, IDictionary<string, string> formData, out string error)
		{
			error = null;
			Dictionary<string, string> parameters = formData == null ? new Dictionary<string, string>() : new Dictionary<string, string>(formData);
			string path = query ?? string.Empty;
			int queryStart = path.IndexOf('?');
			if (queryStart >= 0)
			{
				foreach (string pair in path.Substring(queryStart + 1).Split('&'))
				{
					int equals = pair.IndexOf('=');
					if (equals > 0)
						parameters[Uri.UnescapeDataString(pair.Substring(0, equals))] = Uri.UnescapeDataString(pair.Substring(equals + 1));
				}
				path = path.Substring(0, queryStart);
			}
			string[] parts = path.Trim('/').Split('/');
			string id = parts[0] == "me" ? UserId : parts[0];
			string edge = parts.Length > 1 ? parts[1] : null;

			switch (method)
			{
				case HttpMethod.GET:
					if (edge == null)
					{
						Dictionary<string, object> node = Node(id);
						if (node != null)
							return Json.Serialize(SelectFields(node, parameters));
					}
					else if (id == UserId && (edge == "friends" || edge == "invitable_friends"))
					{
						return Json.Serialize(new Dictionary<string, object> { { "data", new List<object>() } });
					}
					break;
				case HttpMethod.POST:
					Dictionary<string, object> created = new Dictionary<string, object>();
					foreach (KeyValuePair<string, string> parameter in parameters)
						created[parameter.Key] = parameter.Value;
					created["from"] = From();
					return Json.Serialize(new Dictionary<string, object> { { "id", AddObject(created) } });
				case HttpMethod.DELETE:
					if (edge == null && objects.Remove(id))
						return Json.Serialize(new Dictionary<string, object> { { "success", true } });
					break;
			}
			error = "Unsupported " + method + " request: " + path;
			return null;
		}

		// Stores a new object and returns its id.
		public static string AddObject(Dictionary<string, object> fields)
		{
			lastObjectNumber++;
			string id = UserId + "_" + lastObjectNumber;
			fields["id"] = id;
			objects[id] = fields;
			return id;
		}

		private static Dictionary<string, object> Node(string id)
		{
			if (id == UserId) return user;
			if (id == AppId) return app;
			Dictionary<string, object> node;
			return objects.TryGetValue(id, out node) ? node : null;
		}

		// With a "fields" parameter only those fields that the node holds are given.
		private static Dictionary<string, object> SelectFields(Dictionary<string, object> node, Dictionary<string, string> parameters)
		{
			string fields;
			if (parameters == null || !parameters.TryGetValue("fields", out fields))
				return new Dictionary<string, object>(node);
			Dictionary<string, object> selected = new Dictionary<string, object>();
			foreach (string field in fields.Split(','))
			{
				object value;
				if (node.TryGetValue(field.Trim(), out value))
					selected[field.Trim()] = value;
			}
			return selected;
		}
	}
}
