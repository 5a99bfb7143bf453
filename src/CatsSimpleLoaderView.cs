/*
 * Drives the preloader's exit and its progress bar. goToNextScene works through early exits in
 * order: a required update notification, quest bundle verification, then forced HD or MD UI bundle
 * downloads. Only after these does it either resume a level remembered in PlayerPrefs or load the
 * last quest scene. Along the way it aborts a pending update check, stops special offer downloads
 * and starts the intro video. LoadingTimer advances the bar to 0.99 and waits for successLoading
 * before showing the buttons.
 */
using System.Collections;
using System.Collections.Generic;
using Assets.Modules.utils;
using System.Text;
using Assets.Modules.utils.singletone;
using Assets.scripts.gameModules;
using Assets.Scripts.gameModules;
using Assets.scripts.moduleImplementations.GEManagerImpl;
using Assets.scripts.moduleImplementations.GEManagerImpl.geModelManager.models;
using Assets.scripts.moduleImplementations.GEManagerImpl.geUserDataManager;
using Facebook.Unity;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.SceneManagement;
using System.Diagnostics;
using Assets.scripts.inGame.scenarios;
using AssetBundles;
using Stopwatch = System.Diagnostics.Stopwatch;
using Assets.scripts.Controllers;
using GameSettingsModule;
using PixelCrushers.DialogueSystem;
using Sales;
using VideoModule;

public class CatsSimpleLoaderView : SimpleLoaderView
{
    [SerializeField]
    private string firstSceneName;

    private const float timeBound = 30;

    protected override void goToNextScene()
    {
        UpdateChecker uc = SceneComponentProvider.GetComponent(typeof(UpdateChecker)) as UpdateChecker;
        if (uc != null)
        {
            // The notification is shown and navigation stops here.
            if (uc.IsUpdateRequired)
            {
                uc.DisplayNotification();
                return;
            }
            else if (uc.State == UpdateChecker.CheckerState.gettingInfo)
            {
                // An update check still fetching info is aborted so navigation can proceed.
                uc.AbortChecking();
            }
        }

        SpecialOfferManager sm = ComponentProvider.GetProviderComponent(typeof(SpecialOfferManager)) as SpecialOfferManager;
        if (sm != null)
        {
            sm.StopOffersDownloading();
        }

        // When Verify returns true, the method ends without loading any scene.
        if (QuestBundleVerifier.Verify())
        {
            return;
        }

        var startVideoCtrl = (StartVideoController) ComponentProvider.GetProviderComponent(typeof(StartVideoController));
        if (startVideoCtrl != null)
        {
            // ShowVideo starts a coroutine, so navigation below continues without waiting for the
            // video.
            startVideoCtrl.ShowVideo();
        }

        if (CustomBuildSettings.Instance.forceHDBundlesDownload &&
            Singleton<AssetBundleChooser>.Instance.ChosenVariant == "hd")
        {
            // A true result means the downloading scene takes over and goes to the Lobby
            // afterwards, so this method stops.
            if (Singleton<DownloadingSceneController>.Instance.RunBundleDownloading("ui.hd", GameScenes.Lobby, true))
            {
                return;
            }
        }

        if (CustomBuildSettings.Instance.forceMDBundlesDownload &&
            Singleton<AssetBundleChooser>.Instance.ChosenVariant == "md")
        {
            if (Singleton<DownloadingSceneController>.Instance.RunBundleDownloading("ui.md", GameScenes.Lobby, true))
            {
                return;
            }
        }


        // The level is loaded directly only when the saved name equals the last available
        // non-bonus level. Otherwise the flow falls through to the lobby path.
        if (PlayerPrefs.HasKey("LastSequencerCommandStartIngmaeLevel"))
        {
            AbstractGEManager abstractGEManager = (AbstractGEManager) ComponentProvider.GetProviderComponent(typeof(AbstractGEManager));
            var uds = abstractGEManager.getUserDataManager() as QUAVATRAUserDataManger;
            LvlModel lvl = uds.GetLastAvailableNotBonusLvl();
            string lastLevelName = PlayerPrefs.GetString("LastSequencerCommandStartIngmaeLevel");
            if (lvl != null && lvl.name == lastLevelName)
            {
                SendLevelStartEvent(lvl);
                GameSceneLoader.GetInstance().LoadLevel(lvl, true, string.Empty);
                return;
            }
        }

        SendStartLobbyEvent();
        DialogueManager.QuestSceneManager.LoadLastQuestScene();
    }

    protected override IEnumerator LoadingTimer()
    {
        // Starts from the bar's current value and steps by loadingStep, clamped to 0.99. Once
        // successLoading is set, the delay drops to 0.01 so the remaining steps finish quickly.
        for (float p = ProgressBar.value; p < 0.99; p += loadingStep)
        {
            UpdateLoadingProgressBar(Mathf.Clamp(p, 0, 0.99f));
            if (successLoading)
            {
                loadingPeriod = 0.01f;
            }
            yield return new WaitForSecondsRealtime(loadingPeriod);
        }

        // The bar holds near 0.99 until loading actually succeeds.
        while (!successLoading)
        {
            yield return null;
        }

        buttons.SetActive(true);
        SendPreloaderButtonsShowEvent();
        UpdateLoadingProgressBar(1);
        // One frame passes between filling the bar and hiding the loading object.
        yield return null;
        loading.SetActive(false);
    }
}
