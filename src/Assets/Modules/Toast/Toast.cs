/*
 * Shows short on-screen messages, colored by severity, that stack upward from the bottom of the
 * screen and disappear after a set time. Static calls lazily create one persistent Toast and queue
 * entries for it. Update moves queued entries to the shown list and starts their timers, and OnGUI
 * draws and expires them. StopLog ids are queued and applied in the next Update.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.modules.Toast
{
    public class Toast : MonoBehaviour
    {
        public enum LogLevel
        {
            Debug,
            Warning,
            Error
        }

        /// <summary>
        /// newLogsLock guards newLogs and logsToKillLock guards logsToKill; Update takes both,
        /// newLogsLock first. The shown list, logs, has no lock and is used only by Update and
        /// OnGUI.
        /// </summary>
        private object newLogsLock = new object();
        private object logsToKillLock = new object();

        private static Toast self;

        private List<ToastLog> newLogs = new List<ToastLog>();
        private List<ToastLog> logs = new List<ToastLog>();
        private List<int> logsToKill = new List<int>();

        private static Predicate<ToastLog> _rpred = null;

        /// <summary>
        /// Returns the id that StopLog accepts. A null message shows as empty and the duration is
        /// clamped to at least 0.5 seconds. The toast appears, and its timer starts, at the next
        /// Update.
        /// </summary>
        public static int Log(string message, LogLevel level, float duration = 4.0f)
        {
            if (self == null)
                self = Toast.Instantiate();

            return self.AddLog(new ToastLog(message != null ? message : string.Empty, level, Mathf.Max(0.5f, duration)));
        }

        public static int LogWithConsole(string message, LogLevel level, float duration = 4.0f)
        {
            switch (level)
            {
                case LogLevel.Debug:
                    Debug.Log(message);
                    break;
                case LogLevel.Warning:
                    Debug.LogWarning(message);
                    break;
                case LogLevel.Error:
                    Debug.LogError(message);
                    break;
            }
            return Log(message, level, duration);
        }

        public static void StopLog(int toastID)
        {
            self.KillLog(toastID);
        }

        private static Toast Instantiate()
        {
            var toastObject = new GameObject("Toast");
            DontDestroyOnLoad(toastObject);
            return toastObject.AddComponent<Toast>();
        }

        private void Awake()
        {
            // AddComponent runs Awake before Instantiate returns, so self is still null here for
            // the object Log creates. Any other Toast only gets this error and does not become the
            // instance.
            if (self != null && self != this)
            {
                UnityEngine.Debug.LogError("Toast similar");
            }
        }

        private void OnDestroy()
        {
            if (self == this)
                self = null;
        }

        private void Update()
        {
            lock (newLogsLock)
            {
                lock (logsToKillLock)
                {
                    // delete settled to stop
                    for (int i = logsToKill.Count - 1; i >= 0; i--)
                    {
                        // Backward loops let RemoveAt run without skipping entries. An id matched
                        // among queued toasts is dropped, so the next pass searches the shown
                        // toasts only for the remaining ids.
                        for (int j = newLogs.Count - 1; j >= 0; j--)
                        {
                            if (logsToKill[i] == newLogs[j].ToastID)
                            {
                                logsToKill.RemoveAt(i);
                                newLogs.RemoveAt(j);
                                break;
                            }
                        }
                    }
                    for (int i = logsToKill.Count - 1; i >= 0; i--)
                    {
                        for (int j = logs.Count - 1; j >= 0; j--)
                        {
                            if (logsToKill[i] == logs[j].ToastID)
                            {
                                logsToKill.RemoveAt(i);
                                logs.RemoveAt(j);
                                break;
                            }
                        }
                    }
                    // Ids that match nothing, such as one for a toast that already expired, are
                    // discarded rather than kept for later frames.
                    logsToKill.Clear();
                }
                // apply new
                foreach (var newLog in newLogs)
                {
                    // Unscaled time keeps toasts expiring while Time.timeScale is zero.
                    newLog.StartTime = Time.unscaledTime;
                    logs.Add(newLog);
                }
                newLogs.Clear();
            }
        }

        private void OnGUI()
        {
            // Boxes are 55 high with 25 pixel side margins. The first sits 100 pixels above the
            // bottom and each next one 65 higher, so on a 1080 pixel screen y is 980, 915, 850.
            var pos = new Rect(25, UnityEngine.Screen.height - 100.0f, UnityEngine.Screen.width - 50.0f, 55.0f);

            var currToast = pos.y;

            var prevColor = UnityEngine.GUI.contentColor;

            var prevBoxFontSize = UnityEngine.GUI.skin.box.fontSize;
            // Font size and content color are global GUI state, so both are restored after
            // drawing.
            UnityEngine.GUI.skin.box.fontSize = 40;

            foreach (var log in logs)
            {
                switch (log.Level)
                {
                    case LogLevel.Debug:
                        UnityEngine.GUI.contentColor = UnityEngine.Color.white;
                        break;
                    case LogLevel.Error:
                        UnityEngine.GUI.contentColor = UnityEngine.Color.red;
                        break;
                    case LogLevel.Warning:
                        UnityEngine.GUI.contentColor = UnityEngine.Color.yellow;
                        break;
                }

                UnityEngine.GUI.Box(pos, log.Message);

                pos.y = (currToast -= pos.height + 10);
            }

            UnityEngine.GUI.contentColor = prevColor;
            UnityEngine.GUI.skin.box.fontSize = prevBoxFontSize;

            // auto kill
            if (_rpred == null)
                _rpred = (log) => log.ShowTo < Time.unscaledTime;

            // A toast expires once unscaled time passes StartTime plus Duration. The static field
            // keeps the lambda from being rebuilt on every OnGUI call.
            logs.RemoveAll(_rpred);
        }

        private int AddLog(ToastLog newLog)
        {
            lock (newLogsLock)
                newLogs.Add(newLog);

            return newLog.ToastID;
        }

        private void KillLog(int toastID)
        {
            lock (logsToKillLock)
                logsToKill.Add(toastID);
        }

        private class ToastLog
        {
            public ToastLog(string message, LogLevel level, float duration)
            {
                ToastID = NextID;
                Message = message;
                Level = level;
                Duration = duration;
            }

            public float ShowTo
            {
                get
                {
                    return StartTime + Duration;
                }
            }

            public int ToastID { get; private set; }
            public string Message { get; private set; }
            public LogLevel Level { get; private set; }
            public float Duration { get; private set; }

            public float StartTime { get; set; }

            /// <summary> используется для идентификации </summary>
            private static int _nextID = 0;

            /// <summary>
            /// Ids run 0, 1, 2 upward. When the counter reaches int.MaxValue it resets, so the next
            /// id is 0 and int.MaxValue is never issued.
            /// </summary>
            private static int NextID
            {
                get
                {
                    if (_nextID == int.MaxValue)
                        _nextID = 0;
                    _nextID++;
                    return _nextID - 1;
                }
            }
        }
    }
}
