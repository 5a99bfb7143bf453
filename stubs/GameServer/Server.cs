// Stand-in for the game's own servers: the game backend (session, user-data sync, focus groups, karma,
// social requests, player progress, the player's data, update files), the migration and level-editor API,
// the editor admin with the licence check, the asset server and the analytics server. One instance answers
// every host the code names (the engine stand-in's UNITY_HOSTS points them all here), so requests are
// routed by path. Requests come as the game's NetworkRequest sends them: a form POST whose "_method" field
// names the verb and whose "data" field holds the JSON; without fields, a plain GET. Everything is kept in
// memory and every answer is made from the request and from what earlier requests (or a test) stored.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace GameServer
{
	public class Server
	{
		class Request
		{
			public string Verb;
			public string Path;
			public string BaseUrl;
			public Dictionary<string, string> Query;
			public Dictionary<string, string> Form;
			public JsonNode Data;
			public Session Session;
			public Match Match;
		}

		class Reply
		{
			public int Status;
			public string Body;
			public byte[] Bytes;
			public string ContentType;
		}

		class Route
		{
			public string[] Verbs;
			public Regex Path;
			public bool NeedsSession;
			public Func<Request, Reply> Handle;
		}

		class Session
		{
			public string Token;
			public string DeviceId;
			public Account Account;
		}

		class Account
		{
			// The social user id, or the device id of an account without a social login.
			public string Uid;
			public readonly HashSet<string> Devices = new HashSet<string>();
			// Kept in the order of their ids.
			public readonly List<JsonObject> Modifications = new List<JsonObject>();
			public string FocusGroup;
			public string ExportKey;
		}

		class SocialRequest
		{
			public int Id;
			public int RequestId;
			public string To;
			public Account From;
		}

		class StoredFile
		{
			public byte[] Content;
			public int Version;
		}

		class FocusGroup
		{
			public string Name;
			public JsonNode Info;
			public JsonNode Products;
		}

		static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

		// The hosts of the code that send requests to the game's own servers.
		static readonly string[] Hosts =
		{
			"app.game-backend.example", "dev.game-backend.example", "editor-admin.example", "203.0.113.10",
			"app.game-server.example", "dev.game-server.example", "app.sync.example", "dev.sync.example",
			"webgl-server.example", "vk.game-host.example", "ok.game-host.example", "fb.game-host.example"
		};

		// The social request types; a type's id is its place in this list, from 1.
		static readonly string[] SocialRequestTypes =
		{
			"ask_life", "send_life", "ask_rum", "send_rum", "ask_invite", "send_invite",
			"send_moves", "thank_moves", "get_coins", "send_coins", "get_moves"
		};

		// The editor's servers (by their names in the editor) that an editor login may use unless it
		// was given its own.
		static readonly string[] EditorServers = { "local", "mobile dev", "mobile release" };

		// The level editor's tree: each kind lives under the one before it, linked by its field here.
		static readonly string[] EditorKinds = { "season", "episode", "level", "level-adaptation" };
		static readonly string[] EditorLinks = { null, "season_id", "episode_id", "level_id" };
		static readonly string[] EditorLists = { "seasons", "episodes", "levels", "levelAdaptations" };
		// The other lists of the editor's "models" answer; this server keeps none of these models.
		static readonly string[] EditorOtherLists =
		{
			"modifications", "products", "productPrices", "productModifications", "ingamePriceModifications",
			"startLevelModifications", "winLevelModifications", "resources"
		};

		readonly object gate = new object();
		readonly List<Route> routes = new List<Route>();
		HttpListener listener;

		readonly Dictionary<string, Session> sessions = new Dictionary<string, Session>();
		readonly Dictionary<string, Account> accounts = new Dictionary<string, Account>();
		long lastModificationId;
		readonly List<SocialRequest> socialRequests = new List<SocialRequest>();
		int lastSocialRequestId;
		readonly Dictionary<string, StoredFile> files = new Dictionary<string, StoredFile>();
		readonly Dictionary<int, FocusGroup> focusGroups = new Dictionary<int, FocusGroup>();
		JsonNode karmaConstants;
		readonly List<JsonObject> migrations = new List<JsonObject>();
		long lastMigrationTime;
		readonly Dictionary<string, KeyValuePair<string, string[]>> editorUsers = new Dictionary<string, KeyValuePair<string, string[]>>();
		readonly SortedDictionary<int, JsonObject>[] editorTree =
		{
			new SortedDictionary<int, JsonObject>(), new SortedDictionary<int, JsonObject>(),
			new SortedDictionary<int, JsonObject>(), new SortedDictionary<int, JsonObject>()
		};
		readonly int[] editorLastIds = new int[4];
		readonly List<JsonObject> analyticsEvents = new List<JsonObject>();

		public int Port { get; private set; }

		/// <summary>
		/// The value of UNITY_HOSTS that points every host of the code at this server.
		/// </summary>
		public string UnityHosts
		{
			get { return string.Join(";", Hosts.Select(h => h + "=127.0.0.1:" + Port)); }
		}

		public Server()
		{
			// The game backend; the session paths answer 401 without a token this server issued.
			Add("post", "/mobile/auth", false, Login);
			Add("delete", "/mobile/auth", true, Logout);
			Add("put", "/ping", true, Ping);
			Add("put", "/mobile/modifications", true, StoreModifications);
			Add("post", "/mobile/modifications", true, GetModifications);
			Add("get", "/focus-group/([^/]+)", true, GetFocusGroupProducts);
			Add("get", "/focus-group/([^/]+)/info", true, GetFocusGroupInfo);
			Add("post", "/mobile/user/update-focus-group", true, UpdateFocusGroup);
			Add("post", "/mobile/user/switch-focus-group", true, SwitchFocusGroup);
			Add("get", "/karma/constants", true, GetKarmaConstants);
			Add("get", "/mobile/social-requests", true, GetSocialRequests);
			Add("post", "/mobile/social-requests", true, CreateSocialRequests);
			Add("delete", "/mobile/social-requests", true, RemoveSocialRequests);
			Add("get", "/mobile/players/progress", true, GetPlayersProgress);
			Add("get", "/mobile/players/top", true, GetPlayersTop);
			Add("get", "/mobile/user/info", true, GetUserInfo);
			Add("delete", "/mobile/user/info", true, DeleteUserInfo);
			Add("delete", "/mobile/user/progress", true, DeleteUserProgress);
			Add("get", "/mobile/user/export/([0-9a-f]+)", false, ExportUser);
			Add("get", "/update-file/([^/]+)", false, GetUpdateFile);
			Add("get", "/mobile-migration", false, GetMigrations);
			// The editor admin, the licence check and the level-editor API.
			Add("get|post|put|delete", "/build/check", false, CheckBuild);
			Add("post", "/editor/login", false, EditorLogin);
			Add("get", "/editor-api/(?:models|all)", false, Editor(EditorModels));
			Add("put", "/editor-api/level/load", false, Editor(CloneLevels));
			Add("post", "/editor-api/mobile-migration", false, Editor(SaveMigration));
			Add("get", "/editor-api/mobile-migration/last-timestamp", false, Editor(LastMigrationTime));
			Add("get|post|put|delete", "/editor-api/season(?:/.*)?", false, Editor(EditorTree));
			// The game's default focus group (FocusGroupModel.DEFAULT_FOR_SERVER_ID), no products until given some.
			focusGroups[1] = new FocusGroup { Name = "default", Products = new JsonArray() };
		}

		void Add(string verbs, string path, bool needsSession, Func<Request, Reply> handle)
		{
			routes.Add(new Route { Verbs = verbs.Split('|'), Path = new Regex("^" + path + "$"), NeedsSession = needsSession, Handle = handle });
		}

		#region Start, stop and what a test sets

		/// <summary>
		/// Listens on 127.0.0.1:port; port 0 takes a free one (then read Port).
		/// </summary>
		public void Start(int port)
		{
			if (port == 0)
			{
				TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
				probe.Start();
				port = ((IPEndPoint)probe.LocalEndpoint).Port;
				probe.Stop();
			}
			HttpListener current = new HttpListener();
			current.Prefixes.Add("http://127.0.0.1:" + port + "/");
			current.Start();
			listener = current;
			Port = port;
			Task.Run(async () =>
			{
				while (true)
				{
					HttpListenerContext context;
					try
					{
						context = await current.GetContextAsync();
					}
					catch (Exception)
					{
						return;
					}
					_ = Task.Run(() => Serve(context));
				}
			});
		}

		public void Stop()
		{
			if (listener != null)
			{
				listener.Close();
				listener = null;
			}
		}

		/// <summary>
		/// An editor login that /editor/login and /editor-api/... accept, and the editor's servers it
		/// may use (all of them when none are given).
		/// </summary>
		public void AddEditorUser(string login, string password, params string[] servers)
		{
			lock (gate) editorUsers[login] = new KeyValuePair<string, string[]>(password, servers.Length > 0 ? servers : EditorServers);
		}

		/// <summary>
		/// A file of the asset server, also offered by /update-file/{path}; each put raises its version.
		/// </summary>
		public void PutFile(string path, byte[] content)
		{
			lock (gate)
			{
				StoredFile file;
				files.TryGetValue(path.TrimStart('/'), out file);
				files[path.TrimStart('/')] = new StoredFile { Content = content, Version = file == null ? 1 : file.Version + 1 };
			}
		}

		public void PutFile(string path, string text)
		{
			PutFile(path, Encoding.UTF8.GetBytes(text));
		}

		/// <summary>
		/// The karma tables of /karma/constants, in the server's shape (levelProgressTiers, deltas, settings).
		/// </summary>
		public void SetKarmaConstants(string json)
		{
			lock (gate) karmaConstants = JsonNode.Parse(json);
		}

		/// <summary>
		/// A focus group: its info (LevelsFocusGroup, ProductsFocusGroup, ...) and its products array; either may be null.
		/// </summary>
		public void SetFocusGroup(int id, string name, string infoJson, string productsJson)
		{
			lock (gate)
			{
				focusGroups[id] = new FocusGroup
				{
					Name = name,
					Info = infoJson == null ? null : JsonNode.Parse(infoJson),
					Products = productsJson == null ? null : JsonNode.Parse(productsJson)
				};
			}
		}

		/// <summary>
		/// Forgets every issued token, as a server does when its sessions expire.
		/// </summary>
		public void ForgetSessions()
		{
			lock (gate) sessions.Clear();
		}

		public List<string> AnalyticsEventNames()
		{
			lock (gate) return analyticsEvents.Select(e => Str(e["name"])).ToList();
		}

		#endregion

		#region Transport

		void Serve(HttpListenerContext context)
		{
			Reply reply;
			try
			{
				reply = Answer(context.Request);
			}
			catch (Exception e)
			{
				reply = Text(500, e.Message);
			}
			try
			{
				byte[] body = reply.Bytes ?? Encoding.UTF8.GetBytes(reply.Body ?? string.Empty);
				context.Response.StatusCode = reply.Status;
				context.Response.ContentType = reply.ContentType;
				context.Response.ContentLength64 = body.Length;
				context.Response.OutputStream.Write(body, 0, body.Length);
				context.Response.Close();
			}
			catch (Exception)
			{
				// the client went away
			}
		}

		Reply Answer(HttpListenerRequest http)
		{
			string body = string.Empty;
			if (http.HasEntityBody)
			{
				using (StreamReader reader = new StreamReader(http.InputStream, Encoding.UTF8))
				{
					body = reader.ReadToEnd();
				}
			}
			Request r = new Request();
			r.Path = http.Url.AbsolutePath;
			r.BaseUrl = "http://" + http.Url.Authority;
			r.Query = ParseFields(http.Url.Query.TrimStart('?'));
			bool isForm = http.ContentType != null && http.ContentType.StartsWith("application/x-www-form-urlencoded", StringComparison.OrdinalIgnoreCase);
			r.Form = isForm ? ParseFields(body) : new Dictionary<string, string>();
			string verb;
			r.Verb = r.Form.TryGetValue("_method", out verb) ? verb.ToLowerInvariant() : http.HttpMethod.ToLowerInvariant();
			string data;
			if (r.Form.TryGetValue("data", out data))
			{
				r.Data = ParseJson(data);
			}

			lock (gate)
			{
				string authorization = http.Headers["Authorization"];
				if (authorization != null && authorization.StartsWith("Bearer ", StringComparison.Ordinal))
				{
					sessions.TryGetValue(authorization.Substring("Bearer ".Length), out r.Session);
				}
				bool pathKnown = false;
				foreach (Route route in routes)
				{
					Match match = route.Path.Match(r.Path);
					if (!match.Success)
					{
						continue;
					}
					pathKnown = true;
					if (!route.Verbs.Contains(r.Verb))
					{
						continue;
					}
					if (route.NeedsSession && r.Session == null)
					{
						return Json(401, ErrorJson("unauthorized", "no session for this token"));
					}
					r.Match = match;
					return route.Handle(r);
				}
				return pathKnown ? Text(405, "no " + r.Verb + " on " + r.Path) : AnalyticsOrFile(r);
			}
		}

		/// <summary>
		/// The analytics packets go to whatever address the tracker names, so they are known by their
		/// content; any other GET is a file of the asset server, or 404.
		/// </summary>
		Reply AnalyticsOrFile(Request r)
		{
			JsonObject packet = r.Data as JsonObject;
			if (r.Verb == "post" && packet != null && packet["events"] is JsonArray)
			{
				foreach (JsonNode e in (JsonArray)packet["events"])
				{
					JsonObject stored = e as JsonObject;
					if (stored == null)
					{
						continue;
					}
					stored = (JsonObject)stored.DeepClone();
					stored["device_id"] = Str(packet["device_id"]);
					stored["version"] = Str(packet["version"]);
					analyticsEvents.Add(stored);
				}
				return Text(200, "ok");
			}
			StoredFile file;
			if (r.Verb == "get" && files.TryGetValue(Uri.UnescapeDataString(r.Path.TrimStart('/')), out file))
			{
				return new Reply { Status = 200, Bytes = file.Content, ContentType = "application/octet-stream" };
			}
			return Text(404, "not found: " + r.Path);
		}

		#endregion

		#region Session

		Reply Login(Request r)
		{
			JsonObject d = r.Data as JsonObject;
			string deviceId = d == null ? null : Str(d["deviceId"]);
			if (string.IsNullOrEmpty(deviceId))
			{
				return Error("bad_request", "deviceId is missing");
			}
			string socialId = Str(d["socialUserId"]) ?? string.Empty;
			string direction = Str(d["mergeDirection"]);

			Account device = AccountFor("device:" + deviceId, deviceId);
			Account account = device;
			if (socialId != string.Empty)
			{
				account = AccountFor("social:" + socialId, socialId);
				if (!account.Devices.Contains(deviceId))
				{
					// A device new to the account brings its progress so far; when the account has
					// progress too, the client chooses which one stays.
					bool both = device.Modifications.Count > 0 && account.Modifications.Count > 0;
					if (both && direction != "use_device" && direction != "use_server")
					{
						return Json(new JsonObject { ["mergeRequired"] = true, ["rank"] = Rank(account) });
					}
					if (direction == "use_server")
					{
						device.Modifications.Clear();
					}
					else if (both)
					{
						account.Modifications.Clear();
					}
					account.Modifications.AddRange(device.Modifications);
					account.Modifications.Sort((a, b) => Num(a["id"]).CompareTo(Num(b["id"])));
					device.Modifications.Clear();
				}
			}
			account.Devices.Add(deviceId);

			string token = NewKey();
			sessions[token] = new Session { Token = token, DeviceId = deviceId, Account = account };
			JsonObject answer = new JsonObject { ["token"] = token, ["rank"] = Rank(account) };
			int group;
			if (int.TryParse(account.FocusGroup, out group))
			{
				answer["currentFocusGroup"] = group;
				FocusGroup focusGroup;
				if (focusGroups.TryGetValue(group, out focusGroup) && focusGroup.Info is JsonObject)
				{
					foreach (KeyValuePair<string, JsonNode> field in (JsonObject)focusGroup.Info)
					{
						answer["current" + field.Key] = field.Value == null ? null : field.Value.DeepClone();
					}
				}
			}
			return Json(answer);
		}

		Reply Logout(Request r)
		{
			sessions.Remove(r.Session.Token);
			return Json(new JsonObject());
		}

		Reply Ping(Request r)
		{
			return Json(new JsonObject { ["time"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds() });
		}

		Account AccountFor(string key, string uid)
		{
			Account account;
			if (!accounts.TryGetValue(key, out account))
			{
				accounts[key] = account = new Account { Uid = uid };
			}
			return account;
		}

		#endregion

		#region User-data sync

		Reply StoreModifications(Request r)
		{
			JsonArray list = r.Data as JsonArray;
			if (list == null || list.Any(m => !(m is JsonObject) || Str(m["model_type"]) == null || Str(m["field_name"]) == null))
			{
				return Error("bad_request", "data is not an array of modifications");
			}
			JsonArray ids = new JsonArray();
			foreach (JsonNode item in list)
			{
				JsonObject modification = (JsonObject)item.DeepClone();
				modification["id"] = ++lastModificationId;
				modification["device_id"] = r.Session.DeviceId;
				r.Session.Account.Modifications.Add(modification);
				ids.Add(lastModificationId);
			}
			return Json(new JsonObject { ["ids"] = ids });
		}

		/// <summary>
		/// The account's modifications from its other devices, after the last id the client names for
		/// each device.
		/// </summary>
		Reply GetModifications(Request r)
		{
			JsonArray known = r.Data == null ? new JsonArray() : r.Data as JsonArray;
			if (known == null)
			{
				return Error("bad_request", "data is not an array of last modifications");
			}
			Dictionary<string, long> lastIds = new Dictionary<string, long>();
			foreach (JsonNode item in known)
			{
				if (item is JsonObject && Str(item["device_id"]) != null)
				{
					lastIds[Str(item["device_id"])] = Num(item["last_modification"]);
				}
			}
			JsonArray result = new JsonArray();
			foreach (JsonObject modification in r.Session.Account.Modifications)
			{
				string deviceId = Str(modification["device_id"]);
				long after;
				lastIds.TryGetValue(deviceId, out after);
				if (deviceId != r.Session.DeviceId && Num(modification["id"]) > after)
				{
					result.Add(modification.DeepClone());
				}
			}
			return Json(new JsonObject { ["modifications"] = result });
		}

		/// <summary>
		/// The account's level fields folded from its modifications in order: level name, field, value.
		/// </summary>
		static Dictionary<string, Dictionary<string, long>> Levels(Account account)
		{
			Dictionary<string, Dictionary<string, long>> levels = new Dictionary<string, Dictionary<string, long>>();
			foreach (JsonObject modification in account.Modifications)
			{
				string name = Str(modification["model_name"]);
				string field = Str(modification["field_name"]);
				if (Str(modification["model_type"]) != "Levels" || Str(modification["is_string"]) == "true" || name == null || field == null)
				{
					continue;
				}
				Dictionary<string, long> fields;
				if (!levels.TryGetValue(name, out fields))
				{
					levels[name] = fields = new Dictionary<string, long>();
				}
				long value = Field(fields, field);
				long number;
				if (long.TryParse(Str(modification["field_value"]), out number))
				{
					value = number;
				}
				else if (long.TryParse(Str(modification["field_delta"]), out number))
				{
					value += number;
				}
				else
				{
					continue;
				}
				fields[field] = value;
			}
			return levels;
		}

		static long Field(Dictionary<string, long> fields, string name)
		{
			long value;
			fields.TryGetValue(name, out value);
			return value;
		}

		/// <summary>
		/// How many levels the account has won: a level is won once its score is above 0.
		/// </summary>
		static int Rank(Account account)
		{
			return Levels(account).Values.Count(f => Field(f, "score") > 0);
		}

		/// <summary>
		/// Stuck: a level failed (state 2) and not won.
		/// </summary>
		static bool IsStuck(Account account)
		{
			return Levels(account).Values.Any(f => Field(f, "state") == 2 && Field(f, "score") <= 0);
		}

		#endregion

		#region Focus groups and karma

		Reply GetFocusGroupProducts(Request r)
		{
			FocusGroup focusGroup = FocusGroupOf(r);
			if (focusGroup == null || focusGroup.Products == null)
			{
				return Error("not_found", "no products for focus group " + r.Match.Groups[1].Value);
			}
			return Json(new JsonObject { ["products"] = focusGroup.Products.DeepClone() });
		}

		Reply GetFocusGroupInfo(Request r)
		{
			FocusGroup focusGroup = FocusGroupOf(r);
			if (focusGroup == null || focusGroup.Info == null)
			{
				return Error("not_found", "no focus group " + r.Match.Groups[1].Value);
			}
			return Json(focusGroup.Info.DeepClone());
		}

		FocusGroup FocusGroupOf(Request r)
		{
			int id;
			FocusGroup focusGroup;
			return int.TryParse(r.Match.Groups[1].Value, out id) && focusGroups.TryGetValue(id, out focusGroup) ? focusGroup : null;
		}

		Reply UpdateFocusGroup(Request r)
		{
			string focusGroup = r.Data == null ? null : Str(r.Data["focusGroup"]);
			if (focusGroup == null)
			{
				return Error("bad_request", "focusGroup is missing");
			}
			r.Session.Account.FocusGroup = focusGroup;
			return Json(new JsonObject { ["focusGroup"] = focusGroup });
		}

		Reply SwitchFocusGroup(Request r)
		{
			string next;
			if (!r.Form.TryGetValue("nextFocusGroup", out next) || next == string.Empty)
			{
				return Error("bad_request", "nextFocusGroup is missing");
			}
			string previous = r.Session.Account.FocusGroup;
			r.Session.Account.FocusGroup = next;
			return Json(new JsonObject { ["prevFocusGroup"] = previous, ["focusGroup"] = next });
		}

		Reply GetKarmaConstants(Request r)
		{
			if (karmaConstants == null)
			{
				return Error("not_found", "the server holds no karma constants");
			}
			return Json(karmaConstants.DeepClone());
		}

		#endregion

		#region Social requests and players

		JsonObject SocialRequestJson(SocialRequest request)
		{
			return new JsonObject
			{
				["id"] = request.Id,
				["request_id"] = request.RequestId,
				["to"] = request.To,
				["user"] = new JsonObject { ["uid"] = request.From.Uid }
			};
		}

		Reply GetSocialRequests(Request r)
		{
			Account me = r.Session.Account;
			JsonArray types = new JsonArray();
			for (int i = 0; i < SocialRequestTypes.Length; i++)
			{
				types.Add(new JsonObject { ["id"] = i + 1, ["type"] = SocialRequestTypes[i], ["cooldown"] = 0 });
			}
			return Json(new JsonObject
			{
				["requests"] = types,
				["incomingRequests"] = new JsonArray(socialRequests.Where(s => s.To == me.Uid).Select(s => (JsonNode)SocialRequestJson(s)).ToArray()),
				["outgoingRequests"] = new JsonArray(socialRequests.Where(s => s.From == me).Select(s => (JsonNode)SocialRequestJson(s)).ToArray())
			});
		}

		Reply CreateSocialRequests(Request r)
		{
			JsonArray list = r.Data as JsonArray;
			if (list == null || list.Any(s => !(s is JsonObject) || Num(s["request_id"]) < 1 || Num(s["request_id"]) > SocialRequestTypes.Length || string.IsNullOrEmpty(Str(s["to"]))))
			{
				return Error("bad_request", "data is not an array of requests");
			}
			JsonArray created = new JsonArray();
			foreach (JsonNode item in list)
			{
				SocialRequest request = new SocialRequest { Id = ++lastSocialRequestId, RequestId = (int)Num(item["request_id"]), To = Str(item["to"]), From = r.Session.Account };
				socialRequests.Add(request);
				created.Add(SocialRequestJson(request));
			}
			return Json(created);
		}

		/// <summary>
		/// Removes the account's requests among the ids; an accepted send_life gives its receiver a life.
		/// </summary>
		Reply RemoveSocialRequests(Request r)
		{
			JsonArray list = r.Data as JsonArray;
			if (list == null)
			{
				return Error("bad_request", "data is not an array of ids");
			}
			Account me = r.Session.Account;
			HashSet<long> ids = new HashSet<long>(list.Select(Num));
			List<SocialRequest> removed = socialRequests.Where(s => ids.Contains(s.Id) && (s.To == me.Uid || s.From == me)).ToList();
			JsonArray answer = new JsonArray();
			foreach (SocialRequest request in removed)
			{
				socialRequests.Remove(request);
				JsonObject json = SocialRequestJson(request);
				if (request.To == me.Uid && SocialRequestTypes[request.RequestId - 1] == "send_life")
				{
					json["deleteModifications"] = new JsonArray(new JsonObject
					{
						["model_name"] = "resource", ["model_id"] = "life", ["field_name"] = "count", ["field_delta"] = 1
					});
				}
				answer.Add(json);
			}
			return Json(answer);
		}

		JsonArray Uids(Request r)
		{
			return r.Data == null ? null : r.Data["uids"] as JsonArray;
		}

		Reply GetPlayersProgress(Request r)
		{
			JsonArray uids = Uids(r);
			if (uids == null)
			{
				return Error("bad_request", "uids are missing");
			}
			JsonArray result = new JsonArray();
			foreach (JsonNode uid in uids)
			{
				Account account;
				if (accounts.TryGetValue("social:" + Str(uid), out account))
				{
					result.Add(new JsonObject { ["uid"] = account.Uid, ["rank"] = Rank(account), ["isStuck"] = IsStuck(account) });
				}
			}
			return Json(result);
		}

		Reply GetPlayersTop(Request r)
		{
			JsonArray uids = Uids(r);
			string level = r.Data == null ? null : Str(r.Data["level"]);
			if (uids == null || level == null)
			{
				return Error("bad_request", "uids or level are missing");
			}
			List<JsonObject> results = new List<JsonObject>();
			foreach (JsonNode uid in uids)
			{
				Account account;
				Dictionary<string, long> fields;
				if (accounts.TryGetValue("social:" + Str(uid), out account) && Levels(account).TryGetValue(level, out fields) && Field(fields, "score") > 0)
				{
					results.Add(new JsonObject
					{
						["score"] = Field(fields, "score"), ["stars"] = Field(fields, "stars"), ["user"] = new JsonObject { ["uid"] = account.Uid }
					});
				}
			}
			return Json(new JsonArray(results.OrderByDescending(e => Num(e["score"])).Take((int)Num(r.Data["limit"])).Select(e => (JsonNode)e).ToArray()));
		}

		#endregion

		#region The player's data

		Reply GetUserInfo(Request r)
		{
			Account account = r.Session.Account;
			if (account.ExportKey == null)
			{
				account.ExportKey = NewKey();
			}
			return Json(new JsonObject { ["url"] = "/mobile/user/export/" + account.ExportKey });
		}

		Reply ExportUser(Request r)
		{
			Account account = accounts.Values.FirstOrDefault(a => a.ExportKey == r.Match.Groups[1].Value);
			if (account == null)
			{
				return Text(404, "not found");
			}
			return Json(new JsonObject
			{
				["uid"] = account.Uid,
				["devices"] = new JsonArray(account.Devices.Select(d => (JsonNode)d).ToArray()),
				["focusGroup"] = account.FocusGroup,
				["modifications"] = new JsonArray(account.Modifications.Select(m => m.DeepClone()).ToArray())
			});
		}

		Reply DeleteUserInfo(Request r)
		{
			Account account = r.Session.Account;
			int modifications = account.Modifications.Count;
			account.Modifications.Clear();
			account.FocusGroup = null;
			account.ExportKey = null;
			int requests = socialRequests.RemoveAll(s => s.From == account || s.To == account.Uid);
			return Json(new JsonObject { ["deletedModifications"] = modifications, ["deletedSocialRequests"] = requests });
		}

		Reply DeleteUserProgress(Request r)
		{
			int modifications = r.Session.Account.Modifications.Count;
			r.Session.Account.Modifications.Clear();
			return Json(new JsonObject { ["deletedModifications"] = modifications });
		}

		#endregion

		#region Update files and migrations

		Reply GetUpdateFile(Request r)
		{
			string name = Uri.UnescapeDataString(r.Match.Groups[1].Value);
			StoredFile file;
			if (!files.TryGetValue(name, out file))
			{
				return Error("not_found", "no file " + name);
			}
			return Json(new JsonObject { ["fileVersion"] = file.Version, ["fileUrl"] = r.BaseUrl + "/" + Uri.EscapeDataString(name) });
		}

		/// <summary>
		/// The editor's migrations of the database, newer than the client's last one and meant for its
		/// in-game version or an older one, oldest first.
		/// </summary>
		Reply GetMigrations(Request r)
		{
			string database = r.Data == null ? null : Str(r.Data["database"]);
			if (database == null)
			{
				return Error("bad_request", "database is missing");
			}
			long after = Num(r.Data["lastMigration"]);
			long version = Num(r.Data["requiredIngameVersion"]);
			return Json(new JsonArray(migrations
				.Where(m => Str(m["database"]) == database && Num(m["createdAt"]) > after && Num(m["requiredIngameVersion"]) <= version)
				.OrderBy(m => Num(m["createdAt"]))
				.Select(m => m.DeepClone()).ToArray()));
		}

		#endregion

		#region Editor admin, licence and level editor

		/// <summary>
		/// The licence check refuses every build.
		/// </summary>
		Reply CheckBuild(Request r)
		{
			return Json(403, JsonValue.Create("REFUSED"));
		}

		/// <summary>
		/// The servers of the editor login in the form, or null when the login or password is wrong.
		/// </summary>
		string[] EditorUserServers(Request r)
		{
			string login;
			string password;
			KeyValuePair<string, string[]> user;
			bool known = r.Form.TryGetValue("login", out login) && r.Form.TryGetValue("password", out password)
				&& editorUsers.TryGetValue(login, out user) && user.Key == password;
			return known ? editorUsers[login].Value : null;
		}

		Func<Request, Reply> Editor(Func<Request, Reply> handle)
		{
			return r => EditorUserServers(r) != null ? handle(r) : Text(403, "wrong login or password");
		}

		Reply EditorLogin(Request r)
		{
			string[] servers = EditorUserServers(r);
			if (servers == null)
			{
				return Text(403, "wrong login or password");
			}
			return Json(new JsonArray(servers.Select(s => (JsonNode)s).ToArray()));
		}

		/// <summary>
		/// Every model of the editor, the levels and their adaptations without their in-game data.
		/// </summary>
		Reply EditorModels(Request r)
		{
			JsonObject all = new JsonObject();
			foreach (string name in EditorOtherLists)
			{
				all[name] = new JsonArray();
			}
			for (int kind = 0; kind < EditorKinds.Length; kind++)
			{
				all[EditorLists[kind]] = new JsonArray(editorTree[kind].Values.Select(m => (JsonNode)WithoutInGame(m)).ToArray());
			}
			all["focusGroups"] = new JsonArray(focusGroups.Select(f => (JsonNode)new JsonObject { ["id"] = f.Key, ["name"] = f.Value.Name }).ToArray());
			return Json(all);
		}

		/// <summary>
		/// season[/s[/episode[/e[/level[/l[/level-adaptation[/a]]]]]]]: a list (get, post) or one model
		/// (get, put, delete).
		/// </summary>
		Reply EditorTree(Request r)
		{
			string[] parts = r.Path.Substring("/editor-api/".Length).TrimEnd('/').Split('/');
			List<int> ids = new List<int>();
			for (int i = 0; i < parts.Length; i++)
			{
				int id = 0;
				if (i % 2 == 0 ? i / 2 >= EditorKinds.Length || parts[i] != EditorKinds[i / 2] : !int.TryParse(parts[i], out id))
				{
					return Text(404, "not found: " + r.Path);
				}
				if (i % 2 == 1)
				{
					ids.Add(id);
				}
			}
			bool one = parts.Length % 2 == 0;
			int kind = one ? ids.Count - 1 : ids.Count;
			// Each id names a model of its kind under the one before it; a put may move the model
			// to the parent its path names.
			for (int k = 0; k < ids.Count; k++)
			{
				JsonObject model;
				bool moving = one && k == kind && r.Verb == "put";
				if (!editorTree[k].TryGetValue(ids[k], out model) || (k > 0 && !moving && Num(model[EditorLinks[k]]) != ids[k - 1]))
				{
					return Text(404, EditorKinds[k] + " " + ids[k] + " not found");
				}
			}
			int parent = kind > 0 ? ids[kind - 1] : 0;
			bool withInGame = Flag(r, "withIngameData");

			if (!one)
			{
				if (r.Verb == "get")
				{
					return Json(new JsonArray(editorTree[kind].Values
						.Where(m => kind == 0 || Num(m[EditorLinks[kind]]) == parent)
						.Select(m => withInGame ? m.DeepClone() : WithoutInGame(m)).ToArray()));
				}
				if (r.Verb != "post")
				{
					return Text(405, "no " + r.Verb + " on " + r.Path);
				}
				JsonObject data = r.Data as JsonObject;
				if (data == null)
				{
					return Text(400, "data is not a JSON object");
				}
				JsonObject created = Received(data);
				created["id"] = ++editorLastIds[kind];
				if (kind > 0)
				{
					created[EditorLinks[kind]] = parent;
				}
				editorTree[kind][editorLastIds[kind]] = created;
				return Json(created.DeepClone());
			}

			JsonObject stored = editorTree[kind][ids[kind]];
			switch (r.Verb)
			{
				case "get":
					return Json(withInGame ? stored.DeepClone() : WithoutInGame(stored));
				case "put":
					JsonObject data = r.Data as JsonObject;
					if (data == null)
					{
						return Text(400, "data is not a JSON object");
					}
					foreach (KeyValuePair<string, JsonNode> field in Received(data).ToList())
					{
						if (field.Key != "id" && field.Key != EditorLinks[kind])
						{
							stored[field.Key] = field.Value == null ? null : field.Value.DeepClone();
						}
					}
					if (kind > 0)
					{
						stored[EditorLinks[kind]] = parent;
					}
					return Json(stored.DeepClone());
				case "delete":
					RemoveEditorModel(kind, ids[kind]);
					return Json(stored.DeepClone());
			}
			return Text(405, "no " + r.Verb + " on " + r.Path);
		}

		void RemoveEditorModel(int kind, int id)
		{
			editorTree[kind].Remove(id);
			if (kind + 1 < EditorKinds.Length)
			{
				foreach (int child in editorTree[kind + 1].Where(m => Num(m.Value[EditorLinks[kind + 1]]) == id).Select(m => m.Key).ToList())
				{
					RemoveEditorModel(kind + 1, child);
				}
			}
		}

		/// <summary>
		/// A model as the editor sent it, its in-game data (sent as JSON text) kept as JSON.
		/// </summary>
		static JsonObject Received(JsonObject data)
		{
			JsonObject model = (JsonObject)data.DeepClone();
			JsonNode inGame = model["ingame_data"] is JsonValue ? ParseJson(Str(model["ingame_data"])) : null;
			if (inGame != null)
			{
				model["ingame_data"] = inGame;
			}
			return model;
		}

		static JsonNode WithoutInGame(JsonObject model)
		{
			JsonObject copy = (JsonObject)model.DeepClone();
			copy.Remove("ingame_data");
			return copy;
		}

		static bool Flag(Request r, string name)
		{
			string value;
			return (r.Query.TryGetValue(name, out value) || r.Form.TryGetValue(name, out value)) && value == "1";
		}

		/// <summary>
		/// Cloning levels to another editor server: the named levels with their boards go to the server the request
		/// names, under the season and episode of the same names there (made when it has none), their links to the
		/// previous level or episode pointing at the models of the same names there. Another server is reached over
		/// HTTP through the hosts map (UNITY_HOSTS); one the map points here or does not name is this one, where the
		/// levels already are. The answer names the levels that changed.
		/// </summary>
		Reply CloneLevels(Request r)
		{
			JsonArray names = r.Data == null ? null : r.Data["levels"] as JsonArray;
			if (names == null || Str(r.Data["server"]) == null)
			{
				return Text(400, "server and levels are missing");
			}
			List<string> missing = names.Select(Str).Where(n => !editorTree[2].Values.Any(l => Str(l["name"]) == n)).ToList();
			if (missing.Count > 0)
			{
				return Text(404, "no levels " + string.Join(", ", missing));
			}
			JsonArray changed = new JsonArray();
			string target = OtherEditorServer(Str(r.Data["server"]));
			if (target != null)
			{
				Dictionary<string, string> auth = new Dictionary<string, string> { ["login"] = r.Form["login"], ["password"] = r.Form["password"] };
				using (System.Net.Http.HttpClient http = new System.Net.Http.HttpClient())
				{
					JsonObject there = (JsonObject)ParseJson(Call(http, "get", target + "/editor-api/models", null, auth));
					foreach (string name in names.Select(Str))
					{
						JsonObject level = editorTree[2].Values.First(l => Str(l["name"]) == name);
						JsonObject episode = editorTree[1][(int)Num(level["episode_id"])];
						JsonObject[] models = { editorTree[0][(int)Num(episode["season_id"])], episode, level };
						string path = target + "/editor-api";
						long parent = 0;
						bool levelChanged = false;
						for (int kind = 0; kind < models.Length; kind++)
						{
							path += "/" + EditorKinds[kind];
							JsonObject copy = (JsonObject)models[kind].DeepClone();
							copy.Remove("id");
							if (kind > 0)
							{
								copy.Remove(EditorLinks[kind]);
							}
							// The links to models of other kinds: a season's first episode, the previous episode or level.
							string link = new[] { "episode_id", "prev_episode_id", "prev_level_id" }[kind];
							int linked = kind == 0 ? 1 : kind;
							JsonObject source;
							string linkedName = copy[link] != null && editorTree[linked].TryGetValue((int)Num(copy[link]), out source) ? Str(source["name"]) : null;
							JsonObject linkedThere = ((JsonArray)there[EditorLists[linked]]).OfType<JsonObject>().FirstOrDefault(m => Str(m["name"]) == linkedName);
							copy.Remove(link);
							if (linkedThere != null)
							{
								copy[link] = Num(linkedThere["id"]);
							}
							JsonArray list = (JsonArray)there[EditorLists[kind]];
							JsonObject same = list.OfType<JsonObject>().FirstOrDefault(m => Str(m["name"]) == Str(copy["name"])
								&& (kind == 0 || Num(m[EditorLinks[kind]]) == parent));
							if (same == null)
							{
								same = (JsonObject)ParseJson(Call(http, "post", path, copy, auth));
								list.Add(same.DeepClone());
								levelChanged = true;
							}
							else if (kind == 2)
							{
								JsonObject stored = (JsonObject)ParseJson(Call(http, "get", path + "/" + Num(same["id"]) + "?withIngameData=1", null, auth));
								if (copy.Any(field => !JsonNode.DeepEquals(field.Value, stored[field.Key])))
								{
									Call(http, "put", path + "/" + Num(same["id"]), copy, auth);
									levelChanged = true;
								}
							}
							parent = Num(same["id"]);
							path += "/" + parent;
						}
						if (levelChanged)
						{
							changed.Add(name);
						}
					}
				}
			}
			return Json(new JsonObject { ["server"] = Str(r.Data["server"]), ["changedLevels"] = changed });
		}

		/// <summary>
		/// The address of the editor server at url when the hosts map points its host (with its port, or without) at
		/// another server on this machine; null when it is this one.
		/// </summary>
		string OtherEditorServer(string url)
		{
			Uri uri;
			if (!Uri.TryCreate(url, UriKind.Absolute, out uri))
			{
				return null;
			}
			string[][] entries = (Environment.GetEnvironmentVariable("UNITY_HOSTS") ?? "").Split(';').Select(e => e.Split('=')).Where(e => e.Length == 2).ToArray();
			string mapped = entries.Where(e => e[0].Trim() == uri.Host + ":" + uri.Port).Concat(entries.Where(e => e[0].Trim() == uri.Host))
				.Select(e => e[1].Trim()).FirstOrDefault();
			Uri local;
			if (mapped == null || !Uri.TryCreate("http://" + (mapped.Contains(":") ? mapped : mapped + ":" + uri.Port), UriKind.Absolute, out local))
			{
				return null;
			}
			if (!local.IsLoopback)
			{
				throw new InvalidOperationException(url + " is not on this machine");
			}
			return local.Port == Port ? null : "http://" + local.Authority;
		}

		/// <summary>
		/// A request to another editor server, sent as the editor sends it; its answer, or an error when it refuses.
		/// </summary>
		static string Call(System.Net.Http.HttpClient http, string verb, string url, JsonNode data, Dictionary<string, string> auth)
		{
			Dictionary<string, string> form = new Dictionary<string, string>(auth) { ["_method"] = verb };
			if (data != null)
			{
				form["data"] = data.ToJsonString(JsonOptions);
			}
			using (System.Net.Http.HttpResponseMessage answer = http.Send(new System.Net.Http.HttpRequestMessage(System.Net.Http.HttpMethod.Post, url)
				{ Content = new System.Net.Http.FormUrlEncodedContent(form) }))
			using (StreamReader reader = new StreamReader(answer.Content.ReadAsStream()))
			{
				string body = reader.ReadToEnd();
				if (!answer.IsSuccessStatusCode)
				{
					throw new InvalidOperationException(url + " answers " + (int)answer.StatusCode + ": " + body);
				}
				return body;
			}
		}

		/// <summary>
		/// Keeps a migration for the game's /mobile-migration; one sent without a time gets the
		/// server's, later than every earlier one.
		/// </summary>
		Reply SaveMigration(Request r)
		{
			JsonObject data = r.Data as JsonObject;
			if (data == null || Str(data["database"]) == null || !(data["commands"] is JsonArray))
			{
				return Text(400, "database and commands are missing");
			}
			JsonObject migration = (JsonObject)data.DeepClone();
			long createdAt = Num(migration["createdAt"]);
			if (createdAt <= 0)
			{
				createdAt = Math.Max(DateTimeOffset.UtcNow.ToUnixTimeSeconds(), lastMigrationTime + 1);
			}
			lastMigrationTime = Math.Max(lastMigrationTime, createdAt);
			migration["createdAt"] = createdAt;
			migrations.Add(migration);
			return Json(migration.DeepClone());
		}

		Reply LastMigrationTime(Request r)
		{
			string database = r.Data == null ? null : Str(r.Data["database"]);
			if (database == null)
			{
				return Text(400, "database is missing");
			}
			long version = Num(r.Data["requiredIngameVersion"]);
			long last = migrations
				.Where(m => Str(m["database"]) == database && Num(m["requiredIngameVersion"]) <= version)
				.Select(m => Num(m["createdAt"])).DefaultIfEmpty(0).Max();
			return Json(new JsonObject { ["database"] = database, ["requiredIngameVersion"] = version, ["timestamp"] = last });
		}

		#endregion

		#region Helpers

		static Reply Json(JsonNode node)
		{
			return Json(200, node);
		}

		static Reply Json(int status, JsonNode node)
		{
			return new Reply { Status = status, Body = node == null ? "null" : node.ToJsonString(JsonOptions), ContentType = "application/json; charset=utf-8" };
		}

		static JsonObject ErrorJson(string type, string description)
		{
			return new JsonObject { ["error"] = new JsonObject { ["type"] = type, ["description"] = description } };
		}

		/// <summary>
		/// An application error, as the game's servers answer it: HTTP 200 with an "error" object.
		/// </summary>
		static Reply Error(string type, string description)
		{
			return Json(ErrorJson(type, description));
		}

		static Reply Text(int status, string text)
		{
			return new Reply { Status = status, Body = text, ContentType = "text/plain; charset=utf-8" };
		}

		static JsonNode ParseJson(string text)
		{
			try
			{
				return text == null ? null : JsonNode.Parse(text);
			}
			catch (JsonException)
			{
				return null;
			}
		}

		/// <summary>
		/// The text of a string, number or bool value; null for anything else.
		/// </summary>
		static string Str(JsonNode node)
		{
			JsonValue value = node as JsonValue;
			if (value == null)
			{
				return null;
			}
			string text;
			return value.TryGetValue(out text) ? text : value.ToJsonString();
		}

		static long Num(JsonNode node)
		{
			long number;
			return long.TryParse(Str(node), out number) ? number : 0;
		}

		static Dictionary<string, string> ParseFields(string text)
		{
			Dictionary<string, string> fields = new Dictionary<string, string>();
			foreach (string pair in text.Split('&'))
			{
				if (pair.Length == 0)
				{
					continue;
				}
				int eq = pair.IndexOf('=');
				fields[WebUtility.UrlDecode(eq < 0 ? pair : pair.Substring(0, eq))] = eq < 0 ? string.Empty : WebUtility.UrlDecode(pair.Substring(eq + 1));
			}
			return fields;
		}

		static string NewKey()
		{
			return Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();
		}

		#endregion
	}
}
