/*
 * On Start, requests season 1, episode 1, level 1 with in-game data and logs the response.
 */
using UnityEngine;

namespace Assets.Scripts.Utils.ServerRequestProvider
{
	public class TestClient :MonoBehaviour 
	{
		public ServerRequestProvider _serverProvider;

		void Start()
		{
            _serverProvider.LoadLevel(OnServerResponce, true, new object[] { 1, 1, 1 });
		}

		void OnServerResponce(string data)
		{
            DebugConsole.Log("SERVER RESPONSE :"+ data);
		}
	}
}
