// Stand-in for the Facebook SDK (Facebook.Unity.FB): init, login as the stand-in's local user, Graph API calls
// and app requests answered from the local graph (LocalGraph), app links (none arrive), app invites and app
// events (kept in LoggedAppEvents and written to the log). No network. As with the SDK, every callback comes
// on a later frame.
using System;
using System.Collections.Generic;
using Facebook.MiniJSON;
using UnityEngine;

namespace Facebook.Unity
{
	public static class FB
	{
		// App events in the order the game logged them.
		public static readonly List<string> LoggedAppEvents = new List<string>();

		private static Answers answers;

		public static string AppId { get { return LocalGraph.AppId; } }

		private static bool isInitialized;

		public static bool IsInitialized { get { StartIfNewWorld(); return isInitialized; } private set { isInitialized = value; } }

		public static bool IsLoggedIn { get { StartIfNewWorld(); return AccessToken.CurrentAccessToken != null; } }

		// The engine's world was started anew (a new start of the app, whose login lives with its data): the SDK
		// starts uninitialized and logged out, as in a new process.
		private static void StartIfNewWorld()
		{
			if (ReferenceEquals(answers, null) || answers != null) return;
			answers = null;
			isInitialized = false;
			AccessToken.CurrentAccessToken = null;
		}

		public static void Init(Action onInitComplete)
		{
			Answer(delegate
			{
				IsInitialized = true;
				if (onInitComplete != null) onInitComplete();
			});
		}

		public static void ActivateApp()
		{
			LogEvent("ActivateApp");
		}

		public static void LogInWithReadPermissions(IEnumerable<string> permissions, Action<ILoginResult> callback)
		{
			LogIn(permissions, callback);
		}

		public static void LogInWithPublishPermissions(IEnumerable<string> permissions, Action<ILoginResult> callback)
		{
			LogIn(permissions, callback);
		}

		public static void LogOut()
		{
			AccessToken.CurrentAccessToken = null;
		}

		public static void API(string query, HttpMethod method, Action<IGraphResult> callback, IDictionary<string, string> formData = null)
		{
			string error;
			string rawResult = LocalGraph.Call(query, method, formData, out error);
			if (error != null)
				rawResult = Json.Serialize(new Dictionary<string, object> { { "error", new Dictionary<string, object> { { "message", error } } } });
			Answer(callback, new Result(rawResult, error));
		}

		public static void AppRequest(string message, IEnumerable<string> to = null, IEnumerable<object> filters = null, IEnumerable<string> excludeIds = null, int? maxRecipients = null, string data = "", string title = "", Action<IAppRequestResult> callback = null)
		{
			SendAppRequest(message, null, null, to, data, title, callback);
		}

		public static void AppRequest(string message, OGActionType actionType, string objectId, IEnumerable<object> filters = null, IEnumerable<string> excludeIds = null, int? maxRecipients = null, string data = "", string title = "", Action<IAppRequestResult> callback = null)
		{
			SendAppRequest(message, actionType, objectId, null, data, title, callback);
		}

		public static void AppRequest(string message, OGActionType actionType, string objectId, IEnumerable<string> to, string data = "", string title = "", Action<IAppRequestResult> callback = null)
		{
			SendAppRequest(message, actionType, objectId, to, data, title, callback);
		}

		// The app was not opened from an app link here, so the result holds no url.
		public static void GetAppLink(Action<IAppLinkResult> callback)
		{
			Answer(callback, new Result("{}", null));
		}

		public static void LogAppEvent(string logEvent, float? valueToSum = null, Dictionary<string, object> parameters = null)
		{
			LogEvent("LogAppEvent " + logEvent + (valueToSum.HasValue ? " " + valueToSum.Value : string.Empty) + (parameters != null ? " " + Json.Serialize(parameters) : string.Empty));
		}

		public static void LogPurchase(float logPurchase, string currency)
		{
			LogEvent("LogPurchase " + logPurchase + " " + currency);
		}

		public static class Mobile
		{
			// The invite dialog has nobody to show to: the invite is only written to the log.
			public static void AppInvite(Uri appLinkUrl)
			{
				Debug.Log("Facebook stand-in: app invite " + appLinkUrl);
			}

			// The app was not installed from an app link here, so the result holds no url.
			public static void FetchDeferredAppLinkData(Action<IAppLinkResult> callback)
			{
				Answer(callback, new Result("{}", null));
			}
		}

		// Grants the permissions asked for, on top of those already granted, to the local user.
		private static void LogIn(IEnumerable<string> permissions, Action<ILoginResult> callback)
		{
			List<string> granted = new List<string>();
			if (AccessToken.CurrentAccessToken != null)
				granted.AddRange(AccessToken.CurrentAccessToken.Permissions);
			if (permissions != null)
			{
				foreach (string permission in permissions)
					if (!granted.Contains(permission)) granted.Add(permission);
			}
			AccessToken token = new AccessToken(Guid.NewGuid().ToString("N"), LocalGraph.UserId, granted);
			string rawResult = Json.Serialize(new Dictionary<string, object>
			{
				{ "user_id", token.UserId },
				{ "access_token", token.TokenString },
				{ "granted_permissions", granted }
			});
			Answer(delegate
			{
				AccessToken.CurrentAccessToken = token;
				if (callback != null) callback(new Result(rawResult, null));
			});
		}

		// With no recipients given the friend selector would open, and the local user has no friends to
		// pick: the dialog is cancelled. Otherwise the request is kept in the local graph.
		private static void SendAppRequest(string message, OGActionType? actionType, string objectId, IEnumerable<string> to, string data, string title, Action<IAppRequestResult> callback)
		{
			List<object> recipients = new List<object>();
			if (to != null) recipients.AddRange(to);
			if (recipients.Count == 0)
			{
				Answer(callback, new Result(Json.Serialize(new Dictionary<string, object> { { "cancelled", true } }), null, true));
				return;
			}
			Dictionary<string, object> request = new Dictionary<string, object>
			{
				{ "message", message },
				{ "data", data },
				{ "title", title },
				{ "to", recipients },
				{ "from", LocalGraph.From() }
			};
			if (actionType.HasValue) request["action_type"] = actionType.Value;
			if (objectId != null) request["object_id"] = objectId;
			string requestId = LocalGraph.AddObject(request);
			Answer(callback, new Result(Json.Serialize(new Dictionary<string, object> { { "request", requestId }, { "to", recipients } }), null));
		}

		private static void LogEvent(string line)
		{
			LoggedAppEvents.Add(line);
			Debug.Log("Facebook stand-in: " + line);
		}

		private static void Answer<T>(Action<T> callback, T result)
		{
			if (callback != null) Answer(delegate { callback(result); });
		}

		private static void Answer(Action answer)
		{
			StartIfNewWorld();
			if (answers == null)
			{
				GameObject holder = new GameObject("Facebook stand-in");
				UnityEngine.Object.DontDestroyOnLoad(holder);
				answers = holder.AddComponent<Answers>();
			}
			answers.queue.Enqueue(answer);
		}

		// Runs the queued callbacks on the next frame.
		private sealed class Answers : MonoBehaviour
		{
			public readonly Queue<Action> queue = new Queue<Action>();

			private void Update()
			{
				for (int count = queue.Count; count > 0; count--)
					queue.Dequeue()();
			}
		}

		private sealed class Result : ILoginResult, IGraphResult, IAppRequestResult, IAppLinkResult
		{
			public Result(string rawResult, string error, bool cancelled = false)
			{
				RawResult = rawResult;
				Error = error;
				Cancelled = cancelled;
			}

			public string Error { get; private set; }

			public string RawResult { get; private set; }

			public bool Cancelled { get; private set; }

			public string Url { get { return null; } }

			public string TargetUrl { get { return null; } }
		}
	}
}
