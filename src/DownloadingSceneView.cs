using UnityEngine;
using Assets.Modules.PopupManager;
using Assets.Modules.utils.singletone;
using Assets.subProjects.JewelBay.ui.popups.Resources.Popups.MessagePopup.Scripts;

/// <summary>
/// View class for downloading scene.
/// </summary>
public class DownloadingSceneView : MonoBehaviour
{
    /// <summary>
    /// Maximal timeout for downloading process.
    /// </summary>
    private const float HANG_TIME = 20f;

    /// <summary>
    /// Text path for no internet popup.
    /// </summary>
    [SerializeField] private string noInternetPopup = "MessagePopup/pc_MessagePopup";

    /// <summary>
    /// Downloading progress label.
    /// </summary>
    [SerializeField] private UILabel progressLabel;

    /// <summary>
    /// Downloading progress bar.
    /// </summary>
    [SerializeField] private UIProgressBar progressBar;

    /// <summary>
    /// Downloading label.
    /// </summary>
    [SerializeField] private UILabel downloadingLabel;

    /// <summary>
    /// No internet label.
    /// </summary>
    [SerializeField] private UILabel noInternetLabel;

    /// <summary>
    /// Asset bundle downloader.
    /// </summary>
    private AssetBundles.AssetBundleDownloader downloader;

    /// <summary>
    /// Controller for downloading.
    /// </summary>
    private DownloadingSceneController controller;

    /// <summary>
    /// Totall operations.
    /// </summary>
    private int totalOperations;

    /// <summary>
    /// Last downloading progress value.
    /// </summary>
    private float lastTotal;

    /// <summary>
    /// Last downloading time.
    /// </summary>
    private float lastTime;

    /// <summary>
    /// Internet error popup open flag.
    /// </summary>
    private bool popupOpened;

    /// <summary>
    /// Standart flow.
    /// </summary>
    void Start()
    {
        // Subscribe first, then apply the current status at once, so the labels match the
        // connection before any change event arrives.
        Singleton<InternetReachabilityVerifier>.Instance.statusChangedDelegate += OnInternetStatusChanged;
        OnInternetStatusChanged(Singleton<InternetReachabilityVerifier>.Instance.status);

        downloader = Singleton<AssetBundles.AssetBundleDownloader>.Instance;
        controller = Singleton<DownloadingSceneController>.Instance;
        // Operations left up to the current bundle, taken once at start; later frames subtract the
        // remaining count from it to get how many are done.
        totalOperations = downloader.NumOperationsUpTo(controller.CurrentBundle);
        if (totalOperations <= 0)
        {
            // Keeps the "x of y" total at least 1, so the label never shows a zero total even when
            // nothing is queued.
            totalOperations = 1;
        }
        lastTotal = 0;
        lastTime = Time.realtimeSinceStartup;
        popupOpened = false;
    }

    /// <summary>
    /// When internet status changes.
    /// </summary>
    /// <param name="newStatus"></param>
    private void OnInternetStatusChanged(InternetReachabilityVerifier.Status newStatus)
    {
        if (newStatus == InternetReachabilityVerifier.Status.Error)
        {
            OnNoInternet();
        }
        else
        {
            OnInternet();
        }
    }

    /// <summary>
    /// If no internet error occurred.
    /// </summary>
    private void OnNoInternet()
    {
        if (noInternetLabel == null || downloadingLabel == null)
        {
            return;
        }
        NGUITools.SetActive(noInternetLabel.gameObject, true);
        NGUITools.SetActive(downloadingLabel.gameObject, false);
        if (!popupOpened)
        {
            Singleton<PopupManager>.Instance.OpenPopup(noInternetPopup, (p) =>
            {
                var popup = p as JbMessagePopup;
                popup.Setup(Localization.Get("network_error"), null);
            });
            popupOpened = true;
        }
    }

    /// <summary>
    /// If internet was restored.
    /// </summary>
    private void OnInternet()
    {
        if (noInternetLabel == null || downloadingLabel == null)
        {
            return;
        }
        NGUITools.SetActive(noInternetLabel.gameObject, false);
        NGUITools.SetActive(downloadingLabel.gameObject, true);
    }

    /// <summary>
    /// Every tick corountine.
    /// </summary>
    void Update()
    {
        // Stall check: if the downloaded byte count has not moved for more than HANG_TIME seconds of real
        // time, treat it as lost connection even when reachability reports fine.
        if (Mathf.Abs(lastTotal - downloader.CurrentOperationProgress()) < 0.0001
            && Time.realtimeSinceStartup - lastTime > HANG_TIME)
        {
            OnNoInternet();
        }
        if (Mathf.Abs(lastTotal - downloader.CurrentOperationProgress()) > 0.0001)
        {
            OnInternet();
            // Any change in the downloaded bytes counts as activity and restarts the stall timer.
            lastTime = Time.realtimeSinceStartup;
        }
        lastTotal = downloader.CurrentOperationProgress();
        // A zero total means no operation is under way yet; returning here also avoids dividing by
        // zero below.
        if (downloader.CurrentOperationTotal() == 0)
        {
            return;
        }
        int Done = totalOperations - downloader.NumOperationsUpTo(controller.CurrentBundle);
        // Counts the operation in progress, so the first download shows as 1 of N rather than 0 of
        // N.
        Done++;
        // Clamp to 1..totalOperations, because the remaining count can grow past the value taken
        // at start or drop to zero.
        if (Done > totalOperations)
        {
            Done = totalOperations;
        }
        if (Done < 1)
        {
            Done = 1;
        }
        // Bytes to megabytes (1048576 = 1024 * 1024); the ratio is unchanged, e.g. 5 MB of 20 MB
        // gives 0.25 on the bar and "25%".
        float progressMb = downloader.CurrentOperationProgress() / 1048576f;
        float totalMb = downloader.CurrentOperationTotal() / 1048576f;
        progressBar.value = progressMb / totalMb;
        float percent = progressMb / totalMb * 100f;
        progressLabel.text = Localization.Get("downloading") + "... (" + Done.ToString() + "/" + totalOperations.ToString() + ") "
            + percent.ToString("F0") + "%";
    }
}
