/*
 * Starts a load without user input: it hides the listed objects, sets the scene popup to the
 * configured scene and runs EditorLoader with the first server in ServerApiSettings.allServers
 * whose name equals server; if no name matches, no load starts.
 */
using Match3Editor.ServerApi;
using UnityEngine;

public class EditorAutoloader : MonoBehaviour {
	[SerializeField] private GameObject[] toDisable;
	[SerializeField] private string server;
	[SerializeField] private string scene;

	[SerializeField] private UIPopupList scenePopupList;
	[SerializeField] private Assets.scripts.Match3Editor.Loader.EditorLoader editorLoader;

	
	
	private void Start () {
		for (int i = 0; i < toDisable.Length; i++)
		{
			toDisable[i].SetActive(false);
		}

		scenePopupList.value = scene;
		
		for (int i = 0; i < ServerApiSettings.allServers.Count; i++)
		{
			if (ServerApiSettings.allServers[i].name == server)
			{
				EditorGEManager manager = FindObjectOfType<EditorGEManager>();
				manager.SetServerApiSettings(ServerApiSettings.allServers[i]);
				// The game is taken from the matched server entry itself.
				manager.currentGame = ServerApiSettings.allServers[i].game;
				editorLoader.RunLoading();

				return;
			}
		}
	}
}
