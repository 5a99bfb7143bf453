/*
 * Shows a row of quest notification items that slide in from one screen edge, then schedules their
 * hiding. ShowNotification first hides any items already shown. It then clones the template item
 * once per quest name and gives each clone a start and end position, and records the clones in
 * activeNotifications. RequestHide waits one frame, copies the active list into a timed
 * HideRequest, and makes sure one polling coroutine is running. That coroutine hides expired
 * requests' items and stops when no requests remain. Start registers the panel with
 * ComponentProvider under its own type.
 */
using Assets.Modules.utils.singletone;
using PixelCrushers.DialogueSystem;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.Lobby
{
    public class QuestNotificationPanel : MonoBehaviour
    {
        public QuestNotificationItem originalNotification;
        public UIPanel panel;
        private Coroutine hidingCoroutine;
        public int sideOffset = 40;
        public int topOffset = 30;
        public int betweenOffset = 20;
        private List<HideRequest> requests = new List<HideRequest>();
        private List<QuestNotificationItem> activeNotifications =
            new List<QuestNotificationItem>();

        public void ShowNoficationForAllActive()
        {
            // Collects the names of active quests and shows them with a three-second auto-hide.
            string[] questNames = QuestLog.GetAllQuests(QuestState.Active, false);
            ShowNotification(questNames, true, 3);
        }

        public void ShowNotification(string[] questNames, bool fromRight, float timeOut)
        {
            HideNotifications();
            Camera cam = NGUITools.FindCameraForLayer(originalNotification.gameObject.layer);

            Vector2 topRight = cam.ViewportToWorldPoint(Vector2.one);
            topRight = panel.transform.InverseTransformPoint(topRight);

            // Start x is the viewport edge plus half an item width, so the first item begins just
            // off-screen. Multiplying by -1 mirrors the row to the left edge when fromRight is
            // false.
            Vector3 originalNotificationPosition = new Vector3((topRight.x + originalNotification.widget.width * 0.5f) * (fromRight ? 1 : -1),
                                    topRight.y - topOffset - originalNotification.widget.height * 0.5f);
            // Example: width 200, three quests, topRight.x 500, sideOffset 40, betweenOffset 20
            // gives end x values of -80, 140 and 360. The start x values are 600, 820 and 1040.
            Vector3 endPosition = new Vector3((topRight.x - sideOffset - originalNotification.widget.width * (0.5f + questNames.Length - 1) - betweenOffset * (questNames.Length - 1)) * (fromRight ? 1 : -1),
                        topRight.y - topOffset - originalNotification.widget.height * 0.5f);
            for (int i = 0; i < questNames.Length; i++)
            {
                string description;
                Texture2D icon;
                var quest = DialogueManager.MasterDatabase.GetQuest(questNames[i]);
                // A name missing from the database still gets an item, showing the error text with
                // no icon.
                if (quest == null) {
                    description = "Failed to get quest " + questNames[i];
                    DebugConsole.Log(description);
                    icon = null;
                } else {
                    description = quest.LookupLocalizedValue("Description");
                    icon = quest.ItemImage;
                }

                // The clone is parented under the panel at the origin; Show receives the real
                // start and end positions.
                var go = Instantiate(originalNotification, Vector3.zero, Quaternion.identity, panel.transform);  
                activeNotifications.Add(go);  
                go.Show(description, icon, originalNotificationPosition, endPosition);
                // Each later item moves one width plus betweenOffset further out, for both start
                // and end, so the row keeps its order. In the example above, the last item ends at
                // 360, which is topRight.x minus sideOffset minus half a width.
                originalNotificationPosition.x += (originalNotification.widget.width + betweenOffset) * (fromRight ? 1 : -1);
                endPosition.x += (originalNotification.widget.width + betweenOffset) * (fromRight ? 1 : -1);
            }

            // A timeOut of zero or less schedules nothing, so the items stay until something hides
            // them.
            if (timeOut > 0)
                RequestHide(timeOut);
        }

        public void HideNotifications()
        {
            // Walking backwards keeps RemoveAt from shifting items that have not been visited yet.
            for (int i = activeNotifications.Count - 1; i >= 0; i--)
            {
                activeNotifications[i].Hide();
                activeNotifications.RemoveAt(i);
            }
        }

        public void RequestHide(float delay)
        {
            // The snapshot and Time.time are taken one frame later. Any item added to
            // activeNotifications before then is included, and the delay counts from that frame.
            StartCoroutine(OneFrameDelayedCallCoroutine(() =>
            {
                var notificationsToHide = new List<QuestNotificationItem>();
                notificationsToHide.AddRange(activeNotifications);
                requests.Add(new HideRequest(Time.time, delay, notificationsToHide));
                // Only one polling coroutine runs at a time; all requests share it.
                if (hidingCoroutine == null)
                    hidingCoroutine = StartCoroutine(HidingCoroutine());
            }));
        }

        private void Start()
        {
            ComponentProvider.RegisterComponent(typeof(QuestNotificationPanel), this);
        }

        /// <summary>
        /// Hides the items of every pending request at once, whether or not its delay has passed.
        /// </summary>
        private void ProcessAllRequests()
        {
            foreach (var r in requests)
            {
                foreach (var n in r.notificationsToHide)
                {
                    if (n != null && activeNotifications.Contains(n))
                    {
                        n.Hide();
                        activeNotifications.Remove(n);
                    }
                }
            }
            requests.Clear();
            if (hidingCoroutine != null)
                StopCoroutine(hidingCoroutine);
        }

        /// <summary>
        /// WaitForSecondsRealtime counts unscaled time, so this wait still ends when Time.timeScale
        /// is zero.
        /// </summary>
        private IEnumerator WaitAndHide(float timeOut)
        {
            yield return new WaitForSecondsRealtime(timeOut);
            HideNotifications();
        }

        private IEnumerator OneFrameDelayedCallCoroutine(System.Action action)
        {
            yield return null;
            action?.Invoke();
        }

        private IEnumerator HidingCoroutine()
        {
            while (true)
            {
                // Time.time is scaled, so a timeScale of zero stalls expiry. A request made at
                // 10.0 with delay 3 fires on the first frame where the time is greater than 13.0.
                float time = Time.time;
                for (int i = requests.Count - 1; i >= 0; i--)
                {
                    if (requests[i].startTime + requests[i].delay < time)
                    {
                        foreach (var n in requests[i].notificationsToHide)
                        {
                            // Skips items that were already hidden through another path, or that
                            // have been destroyed.
                            if (n != null && activeNotifications.Contains(n))
                            {
                                n.Hide();
                                activeNotifications.Remove(n);
                            }
                        }
                        requests.RemoveAt(i);
                    }
                }
                // Clearing the handle lets the next RequestHide start a fresh coroutine.
                if (requests.Count <= 0)
                {
                    hidingCoroutine = null;
                    yield break;
                }
                else
                    yield return null;
            }
        }

        /// <summary>
        /// One scheduled hide: when it was recorded, how long to wait, and which items were active
        /// at that moment.
        /// </summary>
        private class HideRequest
        {
            public float startTime;
            public float delay = -1;
            public List<QuestNotificationItem> notificationsToHide = new List<QuestNotificationItem>();

            public HideRequest(float startTime, float delay, List<QuestNotificationItem> notificationsToHide)
            {
                this.startTime = startTime;
                this.delay = delay;
                this.notificationsToHide = notificationsToHide;
            }
        }
    }
}
