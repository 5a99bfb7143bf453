/*
 * Asks the downloading scene controller to fetch the bundles required by quests whose state is
 * Abandoned, ReadyToBeAbandoned or Success, targeting the lobby scene. Quests with an empty
 * required bundle name are skipped. The names are logged, and the controller's result is returned.
 */
using System.Collections.Generic;
using Assets.Modules.utils.singletone;
using AssetBundles;

public class QuestBundleVerifier {

    public static bool Verify() {
        var geManager = (AbstractGEManager)ComponentProvider.GetProviderComponent(typeof(AbstractGEManager));
        var questModels = geManager.getModelManager().getModels(typeof(QuestModel));
        var bundleNamesToDownload = new List<string>();
        var allBundleNames = string.Empty;
        for (var i = 0; i < questModels.Count; i ++) {
            var questModel = questModels[i] as QuestModel;
            var userData = questModel.UserData as QuestModelUserData;
            if (userData.QuestState == PixelCrushers.DialogueSystem.QuestState.Abandoned
            || userData.QuestState == PixelCrushers.DialogueSystem.QuestState.ReadyToBeAbandoned
            || userData.QuestState == PixelCrushers.DialogueSystem.QuestState.Success) {
                var requiredBundleName = questModel.requiredBundleName;
                if (!string.IsNullOrEmpty(requiredBundleName)) {
                    // Names are not de-duplicated. Quests A (Success, "b1") and C (Abandoned,
                    // "b2") yield [b1, b2] and the log text ",b1,b2" with its leading comma.
                    bundleNamesToDownload.Add(requiredBundleName);
                    allBundleNames = allBundleNames + "," + requiredBundleName;
                }
            }
        }
        DebugConsole.Log("QuestBundleVerifier: run downloading of " + allBundleNames);
        return Singleton<DownloadingSceneController>.Instance.RunBundlesDownloading(bundleNamesToDownload, 
        GameSettingsModule.GameScenes.Lobby);
    }
}
