using System;
using System.Collections.Generic;
using Assets.modules.ServerApi;
using Assets.modules.utils.Json;

namespace SocialClientModule
{
	/// <summary>
	/// Server API of social requests (lives, coins, moves asked and sent between friends). Request
	/// lists travel as JSON arrays; every call answers through one of its two callbacks.
	/// </summary>
	public interface ISocialRequestModelProviderServerApi
	{
		void GetAllSocialRequests(Action<JSONNode> success, Action<ServerApiError> fail);

		void CreateSocialRequests(string requestsJson, Action<JSONNode> success, Action<ServerApiError> fail);

		void RemoveSocialRequests(List<int> ids, Action<JSONNode> success, Action<ServerApiError> fail);
	}
}
