/*
 * Loads the scene named by levelName when onAnimComplete is called, first notifying
 * SceneComponentProvider that the current scene is unloading.
 */
using UnityEngine;
using UnityEngine.SceneManagement;


using Assets.Modules.utils.singletone;
using SceneComponentProvider = Assets.Modules.utils.singletone.SceneComponentProvider;


public class SplashScreen : MonoBehaviour {
	
	public string levelName;

	public void onAnimComplete()
	{
        SceneComponentProvider.NotifyOnSceneUnloading();       
		SceneManager.LoadScene(levelName);
	}
}
