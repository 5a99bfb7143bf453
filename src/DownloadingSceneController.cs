/*
 * Persistent singleton that moves the game to a downloading scene while an asset bundle finishes
 * downloading, then returns to a chosen scene. A request records the bundle and the return scene,
 * then switches scenes through Unity's SceneManager when returning to the preloader, or through
 * the game's scene loader otherwise. The matching scene-loaded callback starts a per-frame poll of
 * the downloader. When no operations remain, currentBundle is cleared and the return scene is
 * loaded by the same route. Only one download is waited on at a time.
 */
using System.Collections;
using System.Collections.Generic;
using Assets.Modules.utils;
using Assets.Modules.utils.singletone;
using GameSettingsModule;
using SceneLoader;
using UnityEngine;
using UnityEngine.SceneManagement;
using AssetBundles;

public class DownloadingSceneController : Singleton<DownloadingSceneController>
{
    /// <summary>
    /// Non-empty while a download is being waited on; while set, new requests return true without
    /// starting anything.
    /// </summary>
    private string currentBundle = string.Empty;
    private GameScenes returnTo;

    public string CurrentBundle { get { return currentBundle; } }

    private SceneLoaderManager SceneLoaderManager
    {
        get { return (SceneLoaderManager)ComponentProvider.GetProviderComponent(typeof(SceneLoaderManager)); }
    }

    /// <summary>
    /// Returns true when a download is already running, or when operations are pending for the
    /// bundle, even with startLoading false, in which case nothing starts. Returns false when the
    /// bundle is already downloaded or nothing is pending.
    /// </summary>
    public bool RunBundleDownloading(string bundleName, GameScenes returnTo = GameScenes.Lobby, bool startLoading = true)
    {
        if (currentBundle != string.Empty)
            return true;

        if (CommonAssetBundleManager.Instance.ExistsDownloadedBundle(bundleName))
            return false;

        // Keeps this object across the scene change so the waiting coroutine can run in the
        // downloading scene.
        DontDestroyOnLoad(gameObject);

        int assetCount = AssetBundleDownloader.Instance.NumOperationsUpTo(bundleName);
        if (assetCount > 0)
        {
            if (startLoading)
            {
                currentBundle = bundleName;
                this.returnTo = returnTo;

                if (returnTo == GameScenes.Preloader)
                {
                    // This route bypasses the game's scene loader, so arrival is detected through
                    // Unity's active scene change.
                    SceneManager.activeSceneChanged += OnSceneLoaded;
                    CoroutineRunner.ImmortalInstance.StartCoroutine(CommonAssetBundleManager.LoadLevelAsync("downloading", SceneGameSettings.Instance[GameScenes.Downloading]));
                }
                else
                {
                    SceneLoaderManager.SceneLoaded += OnSceneLoaded;
                    GameSceneLoader.GetInstance().LoadScene(GameScenes.Downloading, false);
                }
               
            }
            return true;
        }

        return false;
    }

    /// <summary>
    /// Picks the bundle with the most pending operations, so counts {0, 5, 3} choose the second.
    /// Ties keep the earlier bundle; an empty list or all-zero counts return false.
    /// </summary>
    public bool RunBundlesDownloading(List<string> bundleNames, GameScenes returnTo = GameScenes.Lobby)
    {
        int assetCount = -1;
        string bundleName = string.Empty;

        for(int i = 0; i < bundleNames.Count; ++i)
        {
            int cnt = AssetBundleDownloader.Instance.NumOperationsUpTo(bundleNames[i]);
            if (cnt > assetCount)
            {
                assetCount = cnt;
                bundleName = bundleNames[i];
            }
        }

        if (assetCount <= 0 || bundleName == string.Empty)
            return false;

        return RunBundleDownloading(bundleName, returnTo);
    }

    /// <summary>
    /// Ignores scene changes until the downloading scene becomes active, then unsubscribes so the
    /// wait starts only once.
    /// </summary>
    private void OnSceneLoaded(Scene previous, Scene current)
    {
        if (current.name == SceneGameSettings.Instance[GameScenes.Downloading])
        {
            SceneManager.activeSceneChanged -= OnSceneLoaded;
            StartCoroutine(WaitForDownloadToFinish());
        }
    }

    private void OnSceneLoaded()
    {
        SceneLoaderManager.SceneLoaded -= OnSceneLoaded;
        StartCoroutine(WaitForDownloadToFinish());
    }

    /// <summary>
    /// currentBundle is cleared before leaving, so a later request is accepted.
    /// </summary>
    IEnumerator WaitForDownloadToFinish()
    {
        var downloader = AssetBundleDownloader.Instance;

        while (downloader.NumOperationsUpTo(currentBundle) != 0)
            yield return null;

        currentBundle = string.Empty;

        if (returnTo == GameScenes.Preloader)
            StartCoroutine(CommonAssetBundleManager.LoadLevelAsync("preloader", SceneGameSettings.Instance[GameScenes.Preloader]));
        else
            GameSceneLoader.GetInstance().LoadScene(returnTo, false);
    }
}
