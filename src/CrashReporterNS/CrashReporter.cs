using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Assets.Modules.PopupManager;
using Assets.Modules.utils;
using Assets.Modules.utils.singletone;
using UnityEngine;

namespace CrashReporterNS
{
    /// <summary>
    /// The game's crash reporter. A log message of a level in StoreLevelMask (exceptions, by
    /// default) becomes a report: it is stored in last_crash_report.txt under the persistent data
    /// path and handed to SendReport, which sends it to the crash-report server with the access
    /// token, removes the file once the server took it and opens the popup that offers to mail
    /// the support (the mail attaches the file while it is there). A report left by an earlier
    /// run is sent the same way when the reporter is created. Only the reporter created last
    /// listens to the log.
    /// </summary>
    public class CrashReporter
    {
        public const string LAST_REPORT_FILE_NAME = "last_crash_report.txt";
        private const string URL = "http://crash-reporter.example/report";

        private static CrashReporter current;

        private readonly string accessToken;
        private readonly string environment;
        private readonly string codeVersion;
        private readonly string popupResource;
        private readonly Transform overlayUI;
        private readonly int mainThreadId;

        protected readonly string lastReportFullFileName;

        /// <summary>
        /// Bit n set reports log messages of LogType n.
        /// </summary>
        protected virtual int StoreLevelMask { get { return 1 << (int)LogType.Exception; } }

        public CrashReporter(string accessToken, string environment, string codeVersion, string popupResource, Transform overlayUI)
        {
            this.accessToken = accessToken;
            this.environment = environment;
            this.codeVersion = codeVersion;
            this.popupResource = popupResource;
            this.overlayUI = overlayUI;
            mainThreadId = Thread.CurrentThread.ManagedThreadId;
            lastReportFullFileName = PersistentDataPathProvider.persistentDataPath + "/" + LAST_REPORT_FILE_NAME;

            if (current != null)
            {
                Application.logMessageReceived -= current.OnLogMessageReceived;
                DebugConsole.LogMessageReceivedThreaded -= current.OnLogMessageReceived;
            }
            current = this;
            Application.logMessageReceived += OnLogMessageReceived;
            // With the engine's log off, DebugConsole hands its messages over by this event.
            DebugConsole.LogMessageReceivedThreaded += OnLogMessageReceived;

            if (File.Exists(lastReportFullFileName))
            {
                var lastReport = new CrashReporterMessage(environment, codeVersion, File.ReadAllText(lastReportFullFileName));
                CoroutineRunner.ImmortalInstance.RunCoroutine(SendReport(lastReport, true));
            }
        }

        /// <summary>
        /// Messages of other threads are left out, as the engine's own log event does.
        /// </summary>
        private void OnLogMessageReceived(string condition, string stackTrace, LogType type)
        {
            if ((StoreLevelMask & (1 << (int)type)) == 0 || Thread.CurrentThread.ManagedThreadId != mainThreadId)
            {
                return;
            }

            var message = CrashReporterMessage.FromLog(environment, codeVersion, condition, stackTrace, type);
            File.WriteAllText(lastReportFullFileName, message.ToString());
            CoroutineRunner.ImmortalInstance.RunCoroutine(SendReport(message, true));
        }

        protected virtual IEnumerator SendReport(CrashReporterMessage message, bool isRemoveLastReportFile)
        {
            bool? sent = null;
            var fields = new Dictionary<string, string>
            {
                { "access_token", accessToken },
                { "environment", message.Environment },
                { "code_version", message.CodeVersion },
                { "data", message.ToString() }
            };
            NetworkRequestManager.getInstance().getNetworkRequestInstance().send(URL, fields, new SendingReceiver(result => sent = result));
            while (sent == null)
            {
                yield return null;
            }

            if (sent.Value && isRemoveLastReportFile)
            {
                File.Delete(lastReportFullFileName);
            }

            if (!string.IsNullOrEmpty(popupResource))
            {
                // A failure of the popup is logged as a warning: reported, it would bring the
                // popup back again and again.
                try
                {
                    Singleton<PopupManager>.Instance.OpenPopup(popupResource, popup =>
                    {
                        // Shown over the rest of the interface.
                        if (overlayUI != null)
                        {
                            popup.transform.SetParent(overlayUI, false);
                        }
                    });
                }
                catch (System.Exception e)
                {
                    Debug.LogWarning("CrashReporter: the report popup failed: " + e.Message);
                }
            }
        }

        private class SendingReceiver : NetworkRequest.NetworkRequestResiver
        {
            private readonly System.Action<bool> onResult;

            public SendingReceiver(System.Action<bool> onResult)
            {
                this.onResult = onResult;
            }

            public void onSuccessRequest(NetworkRequest request, string answer)
            {
                onResult(true);
            }

            public void onFailureRequest(NetworkRequest request, NetworkRequest.NetworkRequestError error)
            {
                onResult(false);
            }
        }
    }
}
