/*
 * Startup script that initializes debug settings and keeps the screen awake. It then starts an
 * asynchronous load of the "pc_preloader" scene from the "preloader" bundle. On the next scene
 * load it unsubscribes itself and destroys its first two children three frames later.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using AssetBundles;
using UnityEngine.Events;
using System.Collections;

public class PreloaderLoader : MonoBehaviour {
    void Start() {
        CustomBuildSettings settings = CustomBuildSettings.Instance;
        DebugModel.Init(settings.debugModelSettings);
        Screen.sleepTimeout = SleepTimeout.NeverSleep;

        SceneManager.sceneLoaded += PreloaderLoad;
        StartCoroutine(CommonAssetBundleManager.LoadLevelAsync("preloader", "pc_preloader", false));
    }

    private void PreloaderLoad(Scene scene, LoadSceneMode loadSceneMode) {
        SceneManager.sceneLoaded -= PreloaderLoad;
        StartCoroutine(LoaderImageDestroy());
    }

    private IEnumerator LoaderImageDestroy() {
        // The three empty yields keep the loader image for three frames after the scene loads; two
        // children must exist under this transform.
        yield return null;
        yield return null;
        yield return null;
        Destroy(transform.GetChild(0).gameObject);
        Destroy(transform.GetChild(1).gameObject);
    }
}
