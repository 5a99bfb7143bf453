/*
 * Uploads stored analytics events in batches of up to 50, oldest first, at most once per 60
 * seconds and one batch at a time. A send is tried when storage reports a count change, on a
 * timer, and after each batch finishes, and CheckSending gates all three. A batch is read and
 * serialized through HardTaskManager and posted as a form. It is deleted from storage only when
 * the server answers "ok" or JSON without an error; otherwise the events stay for a later batch.
 */
using System.Collections;
using System.Text;
using Assets.Modules.utils;
using Assets.modules.utils;
using Assets.modules.utils.Json;
using UnityEngine;

namespace UniversalAnalytics.ServerApiV2
{
    public class EventSender : NetworkRequest.NetworkRequestResiver
    {
        private const int TIMEOUT_BETWEEN_SENDS = 60; // Seconds
        private const int EVENTS_IN_PACKET = 50;

        private string baseUrl;
        private long lastTimeSent;
        private EventStorage storage;
        private string deviceID;
        private string version;
        private bool isSending;
        /// <summary>
        /// Ids of the batch in flight, read back by DeleteSentEvents; isSending keeps a second
        /// batch from overwriting them before deletion.
        /// </summary>
        private int[] sendingEventIds;

        public EventSender(string url, EventStorage storage)
        {
            baseUrl = url;
            lastTimeSent = 0;
            version = Application.version;
            deviceID = DeviceIDHelper.Get();
            this.storage = storage;
            this.storage.EventCountChanged += OnSomeEventsStored;
            isSending = false;
            // lastTimeSent starts at 0, so if storage already holds events, the first check passes
            // the time test at once.
            CheckSending();
            CoroutineRunner.ImmortalInstance.StartCoroutine(TimedCheckSend());
        }

        private IEnumerator TimedCheckSend()
        {
            while (true)
            {
                int ct = TimeUtils.GetUnixTimeStamp();
                // Example: last send at 1000 and now 1020 gives 40, so the loop sleeps 40 s. Once
                // the window has passed it checks and sleeps a full 60.
                long left = TIMEOUT_BETWEEN_SENDS - (ct - lastTimeSent);
                if (left <= 0)
                {
                    left = TIMEOUT_BETWEEN_SENDS;
                    CheckSending();
                }
                yield return new WaitForSecondsRealtime(left);
            }
        }

        private void OnSomeEventsStored()
        {
            CheckSending();
        }

        private void CheckSending()
        {
            if (storage.storedEventsCount == 0)
            {
                return;
            }
            int ct = TimeUtils.GetUnixTimeStamp();
            // A send needs more than 60 seconds since the last one; at exactly 60 it waits for the
            // next check.
            if (ct - lastTimeSent <= TIMEOUT_BETWEEN_SENDS)
            {
                return;
            }
            if (isSending)
            {
                return;
            }
            isSending = true;
            // Stamped when the send starts, not when it ends, so a retry after a failed send also
            // waits out the window.
            lastTimeSent = ct;
            Send();
        }

        private void Send()
        {
            HardTaskManager.runHardTask(GetEvents, OnEventsGot);
        }

        private object GetEvents(object arg1)
        {
            StoredEvent[] events = storage.GetEvents(EVENTS_IN_PACKET);
            sendingEventIds = new int[events.Length];
            for (int i = 0; i < events.Length; ++i)
            {
                sendingEventIds[i] = events[i].id;
            }
            StringBuilder b = new StringBuilder();
            // The payload is built by hand: device id, app version, then each event with its
            // stored timestamp as a string and its args, already stored as JSON text, inserted
            // unchanged.
            b.Append("{ \"device_id\":\"");
            b.Append(deviceID);
            b.Append("\",\"version\":\"");
            b.Append(version);
            b.Append("\",\"events\":[");
            for (int i = 0; i < events.Length; ++i)
            {
                if (i != 0)
                {
                    b.Append(",");
                }
                b.Append("{\"name\":\"");
                b.Append(events[i].name);
                b.Append("\",\"timestamp\":\"");
                b.Append(events[i].datetime);
                b.Append("\",\"args\":");
                b.Append(events[i].argsJson);
                b.Append("}");
            }
            b.Append("]}");
            return b.ToString();
        }

        private void OnEventsGot(object obj)
        {
            string data = (string)obj;
            NetworkRequest r = NetworkRequestManager.getInstance().getNetworkRequestInstance();
            var dict = new System.Collections.Generic.Dictionary<string, string> { };
            dict.Add("_method", "POST");
            if (!string.IsNullOrEmpty(data))
            {
                dict.Add("data", data);
            }
            r.send(baseUrl, dict, this);
        }

        public void onSuccessRequest(NetworkRequest request, string answer)
        {
            // A plain "ok" and a JSON reply without an error field both count as accepted, and
            // both delete the batch.
            if (answer == "ok")
            {
                HardTaskManager.runHardTask(DeleteSentEvents, OnSentEventsDeleted);
                return;
            }
            JSONNode res = JSON.Parse(answer);
            // An unparsable reply keeps the events; OnSent only clears the flag.
            if (res == null)
            {
                OnSent();
                return;
            }
            if (!JSON.IsNull(res, "error"))
            {
                DebugConsole.Log("Error sending events to server API: " + (string)res["error"]);
                OnSent();
                return;
            }
            HardTaskManager.runHardTask(DeleteSentEvents, OnSentEventsDeleted);
        }

        private object DeleteSentEvents(object arg1)
        {
            storage.DeleteEvents(sendingEventIds);
            return null;
        }

        private void OnSentEventsDeleted(object obj)
        {
            OnSent();
        }

        public void onFailureRequest(NetworkRequest request, NetworkRequest.NetworkRequestError error)
        {
            OnSent();
        }

        private void OnSent()
        {
            // Clearing the flag before rechecking lets the next batch start, but the check still
            // keeps to the 60-second window counted from this batch's start.
            isSending = false;
            CheckSending();
        }
    }
}
