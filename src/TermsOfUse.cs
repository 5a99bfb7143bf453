/*
 * On start, unless PlayerPrefs already holds TermsPrefKey, downloads the terms JSON from the asset
 * server and opens the configured popup. On success, the response text is passed to
 * GDPRStartPopup.Init. On failure, the popup opens without init. Failure means an empty URL, an
 * exception while sending, or no answer within two seconds. Nothing in this class writes PrefKey.
 */
using Assets.Modules.PopupManager;
using Assets.Modules.utils.singletone;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

public class TermsOfUse : MonoBehaviour {
    [SerializeField]
    private string popup;

    public const string PrefKey = "TermsPrefKey";

    private string UpdateInfoUrl {
        get {
            // Rebuilt on every access from the asset server base, a slash and JsonName.
            string url = CustomBuildSettings.Instance.assetServerUrl;
            url = url + '/' + JsonName;
            return url;
        }
    }

    private const string JsonName = "terms_of_use_popup.json";

    /// <summary>
    /// Timeout in seconds, measured on real time, so Time.timeScale does not affect it.
    /// </summary>
    private readonly float timeToDropRequest = 2f;
     
    private void Start() {
        if(PlayerPrefs.HasKey(PrefKey)) { return; }
        StartCoroutine(InfoDownloadCoroutine());
    }

    private IEnumerator InfoDownloadCoroutine() {
        string url = this.UpdateInfoUrl;
        if(string.IsNullOrEmpty(url)) {
            OnFail();
            yield break;
        }

        using(UnityWebRequest request = UnityWebRequest.Get(url)) {
            try {
                // Both handlers are disposed with the request when the using block exits.
                request.disposeUploadHandlerOnDispose = true;
                request.disposeDownloadHandlerOnDispose = true;

                // Not yielded on; the loop below polls it so that the timeout can abort it.
                request.SendWebRequest();
            }
            catch(System.Exception e) {
                DebugConsole.Log(e, onlyUnityConsole: false);
                OnFail();
                yield break;
            }

            float startTime = Time.realtimeSinceStartup;
            while(!request.isDone) {
                yield return null;

                // Once more than two real seconds have passed, the request is aborted and the
                // fallback popup opens.
                if(Time.realtimeSinceStartup - startTime > timeToDropRequest) {
                    try {
                        request.Abort();
                    }
                    catch(System.Exception e) {
                        DebugConsole.Log(e, onlyUnityConsole: false);
                    }
                    finally {
                        // The finally ensures the fallback popup opens even if Abort throws.
                        OnFail();
                    }
                    yield break;
                }
            }

            // Reached only when the request finishes within the time limit.
            OnComplete(request.downloadHandler.text);
        }
    }

    private void OnFail() {
        Singleton<PopupManager>.Instance.OpenPopup(popup);
    }

    private void OnComplete(string answer) {
        Singleton<PopupManager>.Instance.OpenPopup(popup, (Popup p) => {
            GDPRStartPopup popupWindow = p as GDPRStartPopup;

            popupWindow.Init(answer);
        }
        );
    }
}
