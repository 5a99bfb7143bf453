using System;

namespace Assets.Scripts.Utils.ServerRequestProvider
{
	/// <summary>
	/// Reads and writes the editor's season/episode/level models on the editor API; every callback
	/// gets the answer text, or null when the request failed.
	/// </summary>
	public interface IServerRequestProvider
	{
		void LoadModel(Action<string> requestCallBackAction, Type modelType, object[] parametersObjects = null);

		void LoadAllModels(Action<string> requestCallBackAction);

		void LoadLevel(Action<string> requestCallBackAction, bool includeInGameData = false, object[] parametersObjects = null);

		void SaveModel(Action<string> requestCallBackAction, Type modelType, string data, object[] parametersObjects = null);

		void UpdateModel(Action<string> requestCallBackAction, Type modelType, string data, object[] parametersObjects = null);

		void RemoveModel(Action<string> requestCallBackAction, Type modelType, object[] parametersObjects);
	}
}
