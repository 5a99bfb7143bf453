using System;
using System.Collections.Generic;
using Assets.modules.utils;
using Assets.modules.utils.Json;

#if UNITY_ANDROID || UNITY_EDITOR
using Assets.modules.NotificationManager;
#endif

using UnityEngine;

public static class StaticNotificationController
{
    private static Dictionary<int, IPushNotification> _idToNotification = null;
    public static Dictionary<int, IPushNotification> idToNotification
    {
        get
        {
            if (_idToNotification == null)
            {
                _idToNotification = new Dictionary<int, IPushNotification>();

                //add runtime notifications
                List<NotificationsCollection.SerializedPushNotification> list = NotificationsCollection.Instance.pushNotifications;
                for (int i = list.Count - 1; i >= 0; i--)
                    _idToNotification.Add(list[i].Id, list[i]);

                //add random notifications
                List<NotificationsCollection.RandomSerializedPushNotification> randList = NotificationsCollection.Instance.randomPushNotifications;
                for (int i = randList.Count - 1; i >= 0; i--)
                    _idToNotification.Add(randList[i].Id, randList[i]);
            }

            return _idToNotification;
        }
    }
    #region Relevant notifications
    private class RelevantNotificationNode
    {
        private static string TIME_STAMP_KEY = "sended_time";
        private static string TIME_STAMP_ARRIVE_KEY = "arriving_time";
        private static string NOTIFICATION_ID_KEY = "id";

        public long timeStamp;
        public IPushNotification notification;
        //an instant when notification arrive
        public long arriveTimeStamp;

        public RelevantNotificationNode(JSONNode json)
        {
            timeStamp = json[TIME_STAMP_KEY].AsLong;
            var id = json[NOTIFICATION_ID_KEY].AsInt;
            if (!idToNotification.TryGetValue(id, out notification))
                DebugConsole.Log("No notification with id : " + id, LogType.Warning, false);

            //if no TIME_STAMP_ARRIVE_KEY then for old installs
            if (json.ContainsKey(TIME_STAMP_ARRIVE_KEY))
                arriveTimeStamp = json[TIME_STAMP_ARRIVE_KEY].AsLong;
            else if (notification != null)
                arriveTimeStamp = timeStamp + notification.TimeOut;
        }

        public RelevantNotificationNode(long timeStamp, long arriveTimeStamp, IPushNotification notification)
        {
            this.timeStamp = timeStamp;
            this.notification = notification;
            this.arriveTimeStamp = arriveTimeStamp;
        }

        public JSONNode ToJson()
        {
            JSONClass n = new JSONClass();
            n.Add(TIME_STAMP_KEY, timeStamp.ToString());
            n.Add(NOTIFICATION_ID_KEY, notification.Id.ToString());
            n.Add(TIME_STAMP_ARRIVE_KEY, arriveTimeStamp.ToString());
            return n;
        }
    }
    private static List<RelevantNotificationNode> relevantNotifications = new List<RelevantNotificationNode>();
    #endregion



    public const string PREFS_KEY = "RelevantNotificationsJson";
    public static void LoadRelevantNotifications()
    {
        if (PlayerPrefs.HasKey(PREFS_KEY))
        {
            var json = PlayerPrefs.GetString(PREFS_KEY);
            JSONNode node = JSONNode.Parse(json);
            if (node != null)
            {
                for (int i = node.Count - 1; i >= 0; i--)
                {
                    RelevantNotificationNode n = new RelevantNotificationNode(node[i]);
                    if (n.notification != null)
                        relevantNotifications.Add(n);
                }
            }
        }
    }

    public static void SendNotification(int id)
    {
        IPushNotification notification = null;
        if (idToNotification.TryGetValue(id, out notification))
            SendNotification(notification);
        else
            DebugConsole.Log("No notification with id : " + id, LogType.Warning, false);
    }

    private const int DND_USER_HOUR_FROM = 10;
    private const int DND_USER_HOUR_TO = 22;
    private static void SendNotification(IPushNotification notification, bool autosave = true)
    {
        if (!notificationOn)
            return;

        DebugConsole.Log("StaticNotificationController::SendNotification #" + notification.Id);
        DateTime checkedDate = DateTime.Now.AddSeconds(notification.Delay);
        DebugConsole.Log("StaticNotificationController::SendNotification checkedDate = " + checkedDate);

        //user hour correction
        if (checkedDate.Hour < DND_USER_HOUR_FROM)
        {
            checkedDate = checkedDate.AddHours(DND_USER_HOUR_FROM - checkedDate.Hour).AddMinutes(-checkedDate.Minute);
        }
        else if (checkedDate.Hour >= DND_USER_HOUR_TO)
        {
            checkedDate = checkedDate.AddHours(DND_USER_HOUR_TO + 12 - checkedDate.Hour).AddMinutes(-checkedDate.Minute);
        }
        DebugConsole.Log("StaticNotificationController::SendNotification checkedDate = " + checkedDate);

        //checking on nearby notification time
        int tries = 0;
        bool stopSearch;
        do
        {
            stopSearch = true;
            relevantNotifications.ForEach(n =>
            {
                DebugConsole.Log("StaticNotificationController::SendNotification checking relevant notification with arrive at " + n.arriveTimeStamp + " notification #" + n.notification.Id);
                if (n.notification != notification && Math.Abs(n.arriveTimeStamp - checkedDate.DateTime2UnixTimeStamp()) < 900)
                {
                    stopSearch = false;
                    checkedDate = checkedDate.AddSeconds(900);
                }
            });
        } while (tries++ < 4 && !stopSearch);

        if (!stopSearch)
        {
            DebugConsole.Log("StaticNotificationController::SendNotification too much tries to send, cancelling");
            return;
        }

        DebugConsole.Log("StaticNotificationController::SendNotification checkedDate = " + checkedDate);
        long delay = (long)(checkedDate - DateTime.Now).TotalSeconds;

        //sending
        if (notification.Periodic)
            LocalNotification.SendRepeatingNotification(notification.Id, delay * 1000, notification.TimeOut * 1000, notification.Title, notification.Message, notification.Color, notification.Vibrate, notification.Vibrate, notification.Lights, notification.Icon);
        else
            LocalNotification.SendNotification(notification.Id, delay * 1000, notification.Title, notification.Message, notification.Color, notification.Vibrate, notification.Vibrate, notification.Lights, notification.Icon);

        RegisterNewRelevantNotification(notification, checkedDate.DateTime2UnixTimeStamp());
        DebugConsole.Log("StaticNotificationController::SendNotification new relevant notification registered");

        if (autosave)
            SaveRelevantNotifications();
    }

    public static void CancelNotification(int id)
    {
        LocalNotification.CancelNotification(id);
    }
    public static void CancelAllNotifications()
    {
        for (int i = 0; i < relevantNotifications.Count; i++)
            LocalNotification.CancelNotification(relevantNotifications[i].notification.Id);
    }

    private static void RegisterNewRelevantNotification(IPushNotification notification, long arriveTime)
    {
        for (int i = 0; i < relevantNotifications.Count; i++)
        {
            if (relevantNotifications[i].notification.Id == notification.Id)
            {
                relevantNotifications[i].notification = notification;
                relevantNotifications[i].timeStamp = TimeUtils.GetUnixTimeStamp();
                relevantNotifications[i].arriveTimeStamp = arriveTime;
                return;
            }
        }
        relevantNotifications.Add(new RelevantNotificationNode(TimeUtils.GetUnixTimeStamp(), arriveTime, notification));
    }

    public static bool CheckIfExpired(int id)
    {
        var notification = relevantNotifications.Find(n => n.notification.Id == id);
        var stamp = TimeUtils.GetUnixTimeStamp();
        if (notification != null && notification.arriveTimeStamp <= stamp)
            return true;
        return false;
    }
    public static void RemoveNotification(int id)
    {
        var index = relevantNotifications.FindIndex(n => n.notification.Id == id);
        if (index >= 0)
            relevantNotifications.RemoveAt(index);
        SaveRelevantNotifications();
    }

    public static void SaveRelevantNotifications()
    {
        JSONArray N = new JSONArray();
        for (int i = 0; i < relevantNotifications.Count; i++)
            N.Add(relevantNotifications[i].ToJson());

        PlayerPrefs.SetString(PREFS_KEY, N.ToString());
        PlayerPrefs.Save();
    }

    public const string NOTIFICATION_ON_KEY = "NotificationsOn";
    private static bool? _notificationOn = null;
    public static bool notificationOn
    {
        get
        {
            if (_notificationOn == null)
            {
                if (PlayerPrefs.HasKey(NOTIFICATION_ON_KEY))
                    _notificationOn = PlayerPrefs.GetInt(NOTIFICATION_ON_KEY) > 0 ? true : false;
                else
                {
                    _notificationOn = true;
                    PlayerPrefs.SetInt(NOTIFICATION_ON_KEY, 1);
                }
            }

            return _notificationOn.Value;
        }
        set
        {
            if (_notificationOn == null)
                _notificationOn = true;

            if (_notificationOn.Value != value || _notificationOn == null)
            {
                _notificationOn = value;

                if (value)
                {
                    PlayerPrefs.SetInt(NOTIFICATION_ON_KEY, 1);
                    SendRelevantNotifications();
                }
                else
                {
                    PlayerPrefs.SetInt(NOTIFICATION_ON_KEY, -1);
                    CancelAllNotifications();
                }
            }
        }
    }

    private static void SendRelevantNotifications()
    {
        for (int i = 0; i < relevantNotifications.Count; i++)
        {
            var node = relevantNotifications[i];
            var notification = node.notification;
            var delay = node.arriveTimeStamp - TimeUtils.GetUnixTimeStamp();
            if (delay < 0)
            {
                if (!notification.Periodic)
                    continue;
                if (notification.TimeOut > 0)
                    delay = ((delay % notification.TimeOut) + notification.TimeOut) % notification.TimeOut;
            }
            if (notification.Periodic)
                LocalNotification.SendRepeatingNotification(notification.Id, delay * 1000, notification.TimeOut * 1000, notification.Title, notification.Message, notification.Color, notification.Vibrate, notification.Vibrate, notification.Lights, notification.Icon);
            else
                LocalNotification.SendNotification(notification.Id, delay * 1000, notification.Title, notification.Message, notification.Color, notification.Vibrate, notification.Vibrate, notification.Lights, notification.Icon);
        }
    }
}
