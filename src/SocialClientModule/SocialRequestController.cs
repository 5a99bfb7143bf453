/*
 * Keeps the player's incoming and outgoing social requests, sends new ones through the social
 * network and records them on the server, and deletes answered ones, replying where the type calls
 * for it. Init must run first. LoadRequests then loads the catalogue and both lists, fetches the
 * senders' user info and raises RequestsLoaded. Sends and deletes each allow one call at a time,
 * guarded by in-progress flags, and keep the callback and pending data in fields until the server
 * answers.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Assets.Modules.utils.singletone;
using Assets.modules.ServerApi;
using Assets.Modules.utils;
using Assets.modules.utils.Json;

namespace SocialClientModule
{
	/// <summary>
	/// LoadSocialUserInfo catches this around GetUserInfo and retries after 0.1 seconds.
	/// </summary>
	public class ConcurrentCallException : Exception
	{
	}

	public class SocialRequestController : MonoBehaviour
	{
		private ISocialNetworkService _social;
		private RequestStorage _storage;
		private UDModification_Json_ModelProviderStrategy _strategy;

		#region API Getter

		/// <summary>
		/// Looked up through the IServerApiManager component on every access rather than cached.
		/// </summary>
		ISocialRequestModelProviderServerApi ServerApi
		{
			get
			{
				IServerApiManager serverApiManager = (IServerApiManager)ComponentProvider.GetProviderComponent(typeof(IServerApiManager));
				return (ISocialRequestModelProviderServerApi)serverApiManager.GetServerApi(
					typeof(ISocialRequestModelProviderServerApi));
			}
		}
		#endregion


		#region Public List Getters

		public List<UserRequest> IncomingRequests { get; private set;}
		/// <summary>
		/// Builds a new list on every read. It keeps only unread requests of the four life and rum
		/// types, so no other type ever appears here.
		/// </summary>
		public List<UserRequest> IncomingDisplayableRequests
		{
			get
			{
				List<UserRequest> result = new List<UserRequest>();
				foreach (UserRequest r in this.IncomingRequests)
				{
					// display only unread requests
					if (!r.isRead)
					{
						if (r.requestType == "ask_life" ||
						    r.requestType == "send_life" ||
						    r.requestType == "ask_rum" ||
						    r.requestType == "send_rum")
						{
							result.Add(r);
						}
					}
				}

				return result;
			}
		}

		/// <summary>
		/// Includes read and unread requests; an unknown type gives an empty list.
		/// </summary>
		public List<UserRequest> GetIncomingByType(string type)
		{
			List<UserRequest> result = new List<UserRequest>();
			foreach (UserRequest r in this.IncomingRequests)
			{
				if (r.requestType == type)
				{
					result.Add(r);
				}
			}

			return result;
		}

		public List<UserRequest> OutgoingRequests { get; private set; }
		#endregion
		/// <summary>
		/// Raised with false when loading fails at any step, and with true only after senders are
		/// attached to incoming requests. LoadRequests and LoadFailed raise it without a null
		/// check, inside a try that logs any exception.
		/// </summary>
		public event Action<bool> RequestsLoaded;
		
		public bool IsRequestsLoaded { get; private set; }

		/// <summary>
		/// Must run before any other member. It gets the services, resets both lists and both
		/// in-progress flags, and clears IsRequestsLoaded.
		/// </summary>
		public void Init()
		{
			_social = (ISocialNetworkService)ComponentProvider.GetProviderComponent(typeof(ISocialNetworkService));
			_storage = (RequestStorage)ComponentProvider.RegisterInSingleScope(typeof(RequestStorage));

			this.IncomingRequests = new List<UserRequest>();
			this.OutgoingRequests = new List<UserRequest>();
			this.IsRequestsLoaded = false;
			this._strategy = new UDModification_Json_ModelProviderStrategy();

			_sendRequestInProgress = false;
			_deleteRequestsInProgress = false;
		}
	

		#region Sending requests

		public delegate void SendRequestFinishedDelegate(bool success);

		/// <summary>
		/// Fails at once with callback(false) while requests are not loaded or another send is
		/// pending. An empty recipient list returns without calling the callback at all. The types
		/// ask_invite, send_coins and get_moves go through the friend-invite flow and all others
		/// through a private notification. The text is a random variation for the type unless a
		/// localization key is given.
		/// </summary>
		public void SendRequest(string type, List<ISocialUser> recipients, SendRequestFinishedDelegate callback = null, string localization = null)
		{
			if (!this.IsRequestsLoaded ||
			    this._sendRequestInProgress)
			{
				if (callback != null)
				{
					callback(false);
				}

				return;
			}

			if (recipients.Count == 0)
				return;

			// Throws if the type was not loaded. That happens before anything is sent, and before
			// the in-progress flag is set.
			Request request = this._storage.GetByType(type);

			// push our send logic to social network
			_sendRequestInProgress = true;
			this._sendRequestCB = callback;
			this._currentSendRequest = request;

			if (type == "ask_invite" ||
				type == "send_coins" ||
				type == "get_moves")
			{
				// use the generic
				_social.FriendsInviteComplete += OnNotificationSent;
				_social.InviteFriends(recipients, localization == null ?
				                    	RequestTextProvider.GetText(type) :
				                    	Localization.Get(localization));
			}
			else
			{
				_social.NotificationSent += OnNotificationSent;
				// generic private request to friend
				_social.SendNotification(recipients, localization == null ?
				                         RequestTextProvider.GetText(type) :
				                         Localization.Get(localization));
			}
		}

		/// <summary>
		/// These three fields describe the single send in flight. The next SendRequest overwrites
		/// them once the flag has cleared.
		/// </summary>
		private Request _currentSendRequest;
		private bool _sendRequestInProgress;
		private SendRequestFinishedDelegate _sendRequestCB;

		/// <summary>
		/// Builds one UserRequest per reported user. If there are any, they are posted as one JSON
		/// array and the send finishes in CreateSucceeded or CreateFailed.
		/// </summary>
		private void OnNotificationSent(List<UserActionResult> obj)
		{
			DebugConsole.Log("In SocialRequestController::OnNotificationSent");

			// first, make sure there will be no second success callback
			_social.NotificationSent -= OnNotificationSent;
			_social.FriendsInviteComplete -= OnNotificationSent;

			List<UserRequest> requests = new List<UserRequest>();
			foreach (UserActionResult r in obj)
			{
				requests.Add(new UserRequest(this._currentSendRequest, r.user));
			}

			// if none request were made successfuly...
			if (requests.Count == 0)
			{
				DebugConsole.Log("Notification failed for all specified users");
				// finish it off
				_sendRequestInProgress = false;
				if (this._sendRequestCB != null)
				{
					_sendRequestCB(false);
				}

				return;
			}

			// otherwise...
			JSONArray l = new JSONArray();
			foreach (UserRequest m in requests)
			{
				l.Add (m.ToJSON());
			}

			this.ServerApi.CreateSocialRequests(l.ToString(), CreateSucceeded, CreateFailed);
		}

		void CreateFailed(ServerApiError error)
		{
			DebugConsole.Log("Failed to create requests in ServerAPI");
			_sendRequestInProgress = false;
			if (this._sendRequestCB != null)
			{
				_sendRequestCB(false);
			}
		}

		/// <summary>
		/// Entries that fail to parse are logged and skipped, so OutgoingRequests may gain fewer
		/// items than were sent, and the callback still gets true. Each entry's type is recovered
		/// from the catalogue by its requestId.
		/// </summary>
		void CreateSucceeded(JSONNode answer)
		{
			DebugConsole.Log("Created requests in ServerAPI");
			foreach (JSONNode n in answer.Childs)
			{
				try
				{
					UserRequest request = UserRequest.FromJSON((JSONClass)n);
					request.requestType = this._storage.GetTypeById(request.requestId);
					this.OutgoingRequests.Add(request);
				}
				catch (Exception e)
				{
					DebugConsole.Log("Error " + e + " parsing UserRequest from " + n);
					continue;
				}
			}

			ApplyUDModifications(answer);
			DebugConsole.Log("Applied modifications");
			_sendRequestInProgress = false;
			if (_sendRequestCB != null)
			{
				_sendRequestCB(true);
			}
		}

		#endregion


		#region Deleting requests

		/// <summary>
		/// Ids and requests of the delete in flight, kept so DeleteSucceeded can drop them from
		/// IncomingRequests and reply to their senders.
		/// </summary>
		private List<UserRequest> deleting_requests;
		private List<int> deleting_ids;
		private bool _deleteRequestsInProgress;

		public delegate void DeleteRequestsFinishedDelegate(bool success);
		private DeleteRequestsFinishedDelegate _deleteRequestsCB;

		/// <summary>
		/// Rejects with callback(false) while another delete runs. Every request must have an id,
		/// because casting a null id to int throws before the flag is set.
		/// </summary>
		public void DeleteRequests(List<UserRequest> requests,
		                           DeleteRequestsFinishedDelegate callback = null)
		{
			if (this._deleteRequestsInProgress)
			{
				if (callback != null)
				{
					callback(false);
				}

				return;
			}

			List<int> ids = new List<int>();
			foreach (UserRequest r in requests)
			{
				ids.Add((int)r.id);
			}

			_deleteRequestsInProgress = true;
			this._deleteRequestsCB = callback;
			this.deleting_ids = ids;
			this.deleting_requests = requests;
			this.ServerApi.RemoveSocialRequests(ids, DeleteSucceeded, DeleteFailed);
		}

		/// <summary>
		/// Applies the server's changes and removes the deleted requests locally, then replies once
		/// per deleted request: ask_life gets send_life, ask_invite send_invite, ask_rum send_rum
		/// and send_moves thank_moves. Replies go to fromUser, so those requests need their sender
		/// loaded. With no replies the delete finishes at once with true.
		/// </summary>
		void DeleteSucceeded(JSONNode answer)
		{
			ApplyUDModifications(answer);
			this.FilterIncoming(this.deleting_ids);

			List<UserRequest> replies = new List<UserRequest>();
			foreach (UserRequest r in this.deleting_requests)
			{
				// for each ask reply with a send
				if (r.requestType == "ask_life")
				{
					replies.Add(new UserRequest(this._storage.GetByType("send_life"),
					                            r.fromUser));
				}

				if (r.requestType == "ask_invite")
				{
					replies.Add(new UserRequest(this._storage.GetByType("send_invite"),
					                            r.fromUser));
				}

				if (r.requestType == "ask_rum")
				{
					replies.Add(new UserRequest(this._storage.GetByType("send_rum"),
					                            r.fromUser));
				}

				// for each send_moves reply with thank_moves
				if (r.requestType == "send_moves")
				{
					replies.Add(new UserRequest(this._storage.GetByType("thank_moves"),
					                            r.fromUser));
				}
			}

			if (replies.Count == 0)
			{
				this._deleteRequestsInProgress = false;
				if (this._deleteRequestsCB != null)
				{
					this._deleteRequestsCB(true);
				}

				return;
			}

			// if there are some... create requests
			JSONArray l = new JSONArray();
			foreach (UserRequest m in replies)
			{
				l.Add (m.ToJSON());
			}

			this.ServerApi.CreateSocialRequests(l.ToString(), CreateOnDeleteSucceeded, CreateOnDeleteFailed);

		}

		/// <summary>
		/// Both reply callbacks invoke _deleteRequestsCB, with true when the replies were created
		/// and false when they were not.
		/// </summary>
		void CreateOnDeleteSucceeded(JSONNode answer)
		{
			this.ApplyUDModifications(answer);
			_deleteRequestsInProgress = false;
			if (this._deleteRequestsCB != null)
			{
				this._deleteRequestsCB(true);
			}
		}

		/// <summary>
		/// The requests are already deleted on the server and locally; only the replies failed, yet
		/// the callback reports false.
		/// </summary>
		void CreateOnDeleteFailed(ServerApiError error)
		{
			_deleteRequestsInProgress = false;
			if (this._deleteRequestsCB != null)
			{
				this._deleteRequestsCB(false);
			}
		}

		void DeleteFailed(ServerApiError error)
		{
			_deleteRequestsInProgress = false;
			if (this._deleteRequestsCB != null)
			{
				this._deleteRequestsCB(false);
			}
		}
		#endregion

		/// <summary>
		/// Each answer entry contributes its modifications, or its deleteModifications when
		/// modifications is absent or empty, and is skipped when both are. Entries whose request
		/// type is send_rum are skipped too, so their changes are never applied. The rest are
		/// parsed into UDModification models and applied together.
		/// </summary>
		private void ApplyUDModifications(JSONNode answer)
		{
			List<UDModification> mods = new List<UDModification>();
			foreach (JSONNode n in answer.Childs)
			{
				object m = n["modifications"];
				if (m == null || m.ToString() == string.Empty)
				{
					m = n["deleteModifications"];
				}
				if (m == null || m.ToString() == string.Empty)
				{
					continue;
				}

				if (this._storage.GetTypeById(int.Parse((string)n["request_id"])) == "send_rum")
				{
					continue;
				}

				List<object> more_mods = this._strategy.LoadModels(typeof(UDModification),
				                                              m,
				                                              null);
				foreach (object mm in more_mods)
				{
					mods.Add((UDModification)mm);
				}
			}

			this.ApplyUDModifications(mods);
		}

		/// <summary>
		/// Clears the pending list before applying. If the manager is still not loaded, this starts
		/// a fresh list and schedules a new retry instead of appending to the list being processed.
		/// </summary>
		void ApplyStoredModifications()
		{
			List<UDModification> stored = this.modificationsToApply;
			this.modificationsToApply = null;
			this.ApplyUDModifications(stored);
		}

		List<UDModification> modificationsToApply;
		/// <summary>
		/// If user data is not loaded yet, the changes are stored and retried after 1 second. A
		/// newer call in the meantime adds to the stored list.
		/// </summary>
		private void ApplyUDModifications(List<UDModification> modifications)
		{
			AbstractGEManager man = (AbstractGEManager)ComponentProvider.GetProviderComponent(typeof(AbstractGEManager));
			AbstractGEUserDataManager dman = man.getUserDataManager();
			if (dman == null || !dman.IsLoaded)
			{
				if (this.modificationsToApply == null)
				{
					this.modificationsToApply = new List<UDModification>();
					CoroutineRunner.ImmortalInstance.DelayedCall(ApplyStoredModifications, 1);
				}
				this.modificationsToApply.AddRange(modifications);
				return;
			}

			dman.applayUDModifications(modifications, true);
		}

		/// <summary>
		/// Polls every 0.1 seconds until the session is open. It then clears both lists and asks
		/// the server for everything; the answer arrives in LoadSuccess or LoadFailed.
		/// </summary>
		public void LoadRequests()
		{
			IAuthorizationServerApi auth = (IAuthorizationServerApi)((IServerApiManager)ComponentProvider.GetProviderComponent(typeof(IServerApiManager))).GetServerApi(typeof(IAuthorizationServerApi));
			if (auth.CurrentSessionState != SessionState.Opened) 
			{
				CoroutineRunner.ImmortalInstance.DelayedCall(LoadRequests, 0.1f);
				return;
			}
			// get requests from the model
			try
			{
				this.IncomingRequests = new List<UserRequest>();
				this.OutgoingRequests = new List<UserRequest>();
				this.ServerApi.GetAllSocialRequests(LoadSuccess, LoadFailed);
			}
			catch (Exception e)
			{
				try
				{
					DebugConsole.Log(e);
					this.RequestsLoaded(false);
				}
				catch (Exception ex)
				{
					DebugConsole.Log(ex);
				}
			}
		}

		void LoadFailed(ServerApiError error)
		{
			DebugConsole.Log("Error loading all requests from ServerApi: " + error);

			try
			{
				this.RequestsLoaded(false);
			}
			catch (Exception e)
			{
				DebugConsole.Log(e);
			}
		}

		/// <summary>
		/// The catalogue loads first because each request's type is resolved from it by id.
		/// Incoming requests without a sender uid are dropped, and entries that fail to parse are
		/// skipped. IsRequestsLoaded turns true before user info arrives and stays true even if
		/// that later fails. A failure outside the per-entry catches, such as a missing list,
		/// raises RequestsLoaded(false).
		/// </summary>
		void LoadSuccess(JSONNode answer)
		{
			try
			{
				_storage.LoadRequests(answer["requests"]);
				
				// load requests
				this.needed_ids = new List<string>();
				this.IncomingRequests = new List<UserRequest>();
				foreach (JSONNode n in answer["incomingRequests"].Childs)
				{
					try
					{
						UserRequest request = UserRequest.FromJSON((JSONClass)n);
						if (request.fromId == null) continue;
						needed_ids.Add(request.fromId);
						request.requestType = this._storage.GetTypeById(request.requestId);
						this.IncomingRequests.Add(request);
					}
					catch (Exception e)
					{
						DebugConsole.Log("Error " + e + " parsing UserRequest from " + n);
						continue;
					}
				}

				// load outgoing requests
				this.OutgoingRequests = new List<UserRequest>();
				foreach (JSONNode n in answer["outgoingRequests"].Childs)
				{
					try
					{
						UserRequest request = UserRequest.FromJSON((JSONClass)n);
						request.requestType = this._storage.GetTypeById(request.requestId);
						this.OutgoingRequests.Add(request);
					}
					catch (Exception e)
					{
						DebugConsole.Log("Error " + e + " parsing UserRequest from " + n);
						continue;
					}
				}
				
				// ask for info about requests
				IsRequestsLoaded = true;
				DebugConsole.Log("Requests loaded, loading user info for them");
				LoadSocialUserInfo();
			}
			catch (Exception e)
			{
				DebugConsole.Log("Error parsing response for requests: " + e.Message);
				try
				{
					this.RequestsLoaded(false);
				}
				catch (Exception ex)
				{
					DebugConsole.Log(ex);
				}
			}
		}



		List<string> needed_ids;
		/// <summary>
		/// Retries every 0.1 seconds while ConcurrentCallException is thrown; any other exception
		/// propagates to the caller.
		/// </summary>
		private void LoadSocialUserInfo()
		{
			try
			{
				_social.GetUserInfo(needed_ids, OnUserInfoLoaded);
			}
			catch (ConcurrentCallException e)
			{
				CoroutineRunner.ImmortalInstance.DelayedCall(LoadSocialUserInfo, 0.1f);
				DebugConsole.Log(e);
			}
		}

		/// <summary>
		/// One failed user result empties both lists and reports false, discarding everything
		/// loaded. Otherwise each incoming request gets its sender by uid; a sender missing from
		/// the results throws KeyNotFoundException, which is caught and reported as false.
		/// RequestsLoaded(true) fires as soon as ProcessIncomingRequests has started its server
		/// calls, before they finish.
		/// </summary>
		void OnUserInfoLoaded(List<UserActionResult> obj)
		{
			Dictionary<string, ISocialUser> loaded = new Dictionary<string, ISocialUser>();
			foreach (UserActionResult r in obj)
			{
				if (!r.result)
				{
					this.IncomingRequests = new List<UserRequest>();
					this.OutgoingRequests = new List<UserRequest>();
					try
					{
						if (this.RequestsLoaded != null)
						{
							this.RequestsLoaded(false);
						}
					}
					catch (Exception e)
					{
						DebugConsole.Log(e);
					}

					return;
				}

				loaded[r.user.Id] = r.user;
			}

			try
			{
				foreach (UserRequest r in this.IncomingRequests)
				{
					r.fromUser = loaded[r.fromId];
				}

				this.ProcessIncomingRequests();
				if (this.RequestsLoaded != null)
				{
					this.RequestsLoaded(true);
				}
			}
			catch (Exception e)
			{
				DebugConsole.Log(e);
				try
				{
					if (this.RequestsLoaded != null)
					{
						this.RequestsLoaded(false);
					}
				}
				catch (Exception ex)
				{
					DebugConsole.Log(ex);
				}
			}
		}

		/// <summary>
		/// Answers every incoming ask_invite with a send_invite to its sender, and runs the
		/// deletion step only after those replies are created. If creation fails, this whole method
		/// runs again after 10 seconds.
		/// </summary>
		void ProcessIncomingRequests()
		{
			List<UserRequest> replies = new List<UserRequest>();
			foreach (UserRequest n in IncomingRequests)
			{
				if (n.requestType == "ask_invite")
				{
					replies.Add(new UserRequest(this._storage.GetByType("send_invite"),
					                            n.fromUser));
				}
			}
			
			if (replies.Count > 0)
			{
				JSONArray l = new JSONArray();
				foreach (UserRequest m in replies)
				{
					l.Add (m.ToJSON());
				}
				
				this.ServerApi.CreateSocialRequests(l.ToString(), AutoCreateSucceeded, AutoCreateFailed);
			}
			else
			{
				ProcessIncomingRequestsForDeletion();
			}
		}

		void AutoCreateSucceeded(JSONNode answer)
		{
			ApplyUDModifications(answer);
			ProcessIncomingRequestsForDeletion();
		}

		/// <summary>
		/// Deletes incoming requests that have an id and an invite, moves, coins or thank_moves
		/// type. A failed delete reruns ProcessIncomingRequests after 10 seconds, which also
		/// recreates any invite replies.
		/// </summary>
		void ProcessIncomingRequestsForDeletion()
		{
			List<int> deleting = new List<int>();
			foreach (UserRequest r in this.IncomingRequests)
			{
				if (r.id == null)
				{
					continue;
				}

				if (r.requestType == "ask_invite" || 
				    r.requestType == "send_invite" ||
				    r.requestType == "get_moves" ||
				    r.requestType == "get_coins" ||
				    r.requestType == "send_coins" ||
				    r.requestType == "thank_moves")
				{
					deleting.Add((int)r.id);
				}
			}

			if (deleting.Count > 0)
			{
				this.auto_deleting_ids = deleting;
				this.ServerApi.RemoveSocialRequests(deleting, AutoDeleteSucceeded, AutoDeleteFailed);
			}
		}

		void AutoDeleteFailed(ServerApiError error)
		{
			CoroutineRunner.ImmortalInstance.DelayedCall(ProcessIncomingRequests, 10);
		}

		void AutoDeleteSucceeded(JSONNode answer)
		{
			ApplyUDModifications(answer);
			FilterIncoming(this.auto_deleting_ids);
		}

		void AutoCreateFailed(ServerApiError error)
		{
			CoroutineRunner.ImmortalInstance.DelayedCall(ProcessIncomingRequests, 10);
		}

		List<int> auto_deleting_ids;
		/// <summary>
		/// Replaces IncomingRequests with a new list without the given ids; requests with no id are
		/// always kept.
		/// </summary>
		void FilterIncoming(List<int> ids)
		{
			List<UserRequest> newIncoming = new List<UserRequest>();
			foreach (UserRequest r in this.IncomingRequests)
			{
				if (r.id.HasValue && ids.Contains(r.id.Value))
					continue;

				newIncoming.Add(r);
			}

			this.IncomingRequests = newIncoming;
		}


		/// <summary>
		/// Removes every user who is the recipient of any outgoing request. requestType is not
		/// used, so outgoing requests of all types count. For outgoing recipients {a} and users a
		/// and b, only b is returned.
		/// </summary>
		public List<ISocialUser> FilterUsersByOutgoingRequests(string requestType, List<ISocialUser> users)
		{
			HashSet<string> hashed = new HashSet<string>();
			if (this.OutgoingRequests != null)
			{
				foreach (UserRequest r in this.OutgoingRequests)
				{
					hashed.Add(r.to);
				}
			}

			List<ISocialUser> newUsers = new List<ISocialUser>();
			foreach (ISocialUser n in users)
			{
				if (hashed.Contains(n.Id))
					continue;

				newUsers.Add(n);
			}

			return newUsers;
		}
	}

}
