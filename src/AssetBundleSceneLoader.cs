/*
 * Loads scenes from asset bundles for the scene-loader base class: each scene name is mapped to a
 * bundle name, and the load coroutine either loads that bundle's level or loads the downloading
 * scene instead. The downloading scene is used when the bundle is not downloaded yet and the
 * downloading controller accepts the request. Both coroutines step the manager's load enumerators
 * by hand, passing every yielded value up so the caller waits on each one.
 */
using System.Collections;

public class AssetBundleSceneLoader : SceneLoader.SceneLoader
{
    /// <summary>
    /// Compares the name against the configured names of five known scenes in order; any other name
    /// falls back to the shared "scenes" bundle.
    /// </summary>
    private string GetBundleNameForScene(string scene)
    {
        if (scene == GameSettingsModule.SceneGameSettings.Instance[GameSettingsModule.GameScenes.Lobby])
            return "lobby";
        if (scene == GameSettingsModule.SceneGameSettings.Instance[GameSettingsModule.GameScenes.InGame])
            return "ingame";
        if (scene == GameSettingsModule.SceneGameSettings.Instance[GameSettingsModule.GameScenes.Preloader])
            return "preloader";
        if (scene == GameSettingsModule.SceneGameSettings.Instance[GameSettingsModule.GameScenes.Downloading])
            return "downloading";
        if (scene == GameSettingsModule.SceneGameSettings.Instance[GameSettingsModule.GameScenes.Cafe])
            return "cafescene";
        return "scenes";
    }

    protected override IEnumerator GetSceneLoadOperation()
    {
        var bundle = GetBundleNameForScene(SceneName);
        var scene = GameSettingsModule.SceneGameSettings.Instance[SceneName];
        //если не существует аасбандла риалтаймом качаем или запрашиваем скачивание, переходя на сцену скачивания

        if (!Assets.Modules.utils.singletone.Singleton<AssetBundles.CommonAssetBundleManager>.Instance.ExistsDownloadedBundle(bundle)
            && Assets.Modules.utils.singletone.Singleton<DownloadingSceneController>.Instance.RunBundleDownloading(bundle, scene, false))
        {
            // The downloading scene's bundle is resolved through the same mapping, so it comes
            // from "downloading"; the requested scene is not loaded in this branch.
            var operation = AssetBundles.CommonAssetBundleManager.LoadLevelAsync(GetBundleNameForScene(GameSettingsModule.SceneGameSettings.Instance[GameSettingsModule.GameScenes.Downloading]), GameSettingsModule.SceneGameSettings.Instance[GameSettingsModule.GameScenes.Downloading], false);
            while (operation.MoveNext()) yield return operation.Current;
            yield break;
        }
        var op = AssetBundles.CommonAssetBundleManager.LoadLevelAsync(bundle, SceneName, false);
        DebugConsole.Log("SceneLoadOperation started");
        while (op.MoveNext())
            yield return op.Current;
        DebugConsole.Log("SceneLoadOperation finished " + scene);
    }

    protected override IEnumerator GetTMPSceneLoadOperation()
    {
        // "tmp" resolves to the "scenes" bundle unless one of the five configured scene names is
        // "tmp".
        var op = AssetBundles.CommonAssetBundleManager.LoadLevelAsync(GetBundleNameForScene("tmp"), "tmp", false);
        DebugConsole.Log("TMPSceneLoadOperation started");
        while (op.MoveNext())
            yield return op.Current;
        DebugConsole.Log("TMPSceneLoadOperation finished");
    }
}
