/*
 * Keeps all push notification definitions as plain data in one ScriptableObject asset that is
 * loaded from Resources. Instance loads the asset lazily and caches it, and
 * StaticNotificationController reads both lists into its id-to-notification map. The nested
 * classes mirror the component notification types so that definitions can live in the asset. When
 * the asset is edited, OnValidate logs repeated ids in the plain list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class NotificationsCollection : ScriptableObject
{
    /// <summary>
    /// The path lies inside a Resources folder, which is why RESOURCE_FILENAME alone, without a
    /// folder or extension, is enough for Resources.Load.
    /// </summary>
    public const string ASSET_PATH = @"Assets/Resources/NotificationsCollection.asset";
    public const string RESOURCE_FILENAME = @"NotificationsCollection";

    public static NotificationsCollection _instance;
    public static NotificationsCollection Instance
    {
        get
        {
            // If the asset is missing, Resources.Load returns null, so the cache stays empty and
            // every access retries the load and returns null.
            if (_instance == null)
                _instance = LoadAsResource();
            return _instance;
        }
    }

    [SerializeField]
    public List<SerializedPushNotification> pushNotifications = new List<SerializedPushNotification>();

    [SerializeField]
    public List<RandomSerializedPushNotification> randomPushNotifications = new List<RandomSerializedPushNotification>();

    /// <summary>
    /// Serializable data form of a notification; Message and Title store localization keys and
    /// localize them on read, as in the component version.
    /// </summary>
    [Serializable]
    public class SerializedPushNotification : IPushNotification
    {
        [SerializeField]
        private int _id;
        public virtual int Id
        {
            get { return _id; }
            set { _id = value; }
        }

        [SerializeField, Multiline]
        private string _message;
        public virtual string Message
        {
            get { return Localization.Get(_message); }
            set { _message = value; }
        }

        [SerializeField]
        private string _title;
        public virtual string Title
        {
            get { return Localization.Get(_title); }
            set { _title = value; }
        }

        [SerializeField]
        private long _delay;
        public virtual long Delay
        {
            get { return _delay; }
            set { _delay = value; }
        }

        [SerializeField]
        private bool _periodic;
        public virtual bool Periodic
        {
            get { return _periodic; }
            set { _periodic = value; }
        }

        [SerializeField]
        private long _timeOut;
        public virtual long TimeOut
        {
            get { return _timeOut; }
            set { _timeOut = value; }
        }

        [SerializeField]
        private string _name;
        public virtual string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        [SerializeField]
        private Color32 _color = new Color32(255, 128, 000, 255);
        public virtual Color32 Color
        {
            get { return _color; }
            set { _color = value; }
        }

        [SerializeField]
        private bool _sound = true;
        public virtual bool Sound
        {
            get { return _sound; }
            set { _sound = value; }
        }

        [SerializeField]
        private bool _vibrate = true;
        public virtual bool Vibrate
        {
            get { return _vibrate; }
            set { _vibrate = value; }
        }

        [SerializeField]
        private bool _lights = true;
        public virtual bool Lights
        {
            get { return _lights; }
            set { _lights = value; }
        }

        [SerializeField]
        public string _icon;
        public virtual string Icon
        {
            get { return _icon; }
            set { _icon = value; }
        }
        /// <summary>
        /// Unity does not serialize auto-properties, so this value is not stored in the asset and
        /// starts at its default on every load.
        /// </summary>
        public NotificationExpiredAction expiredAction { get; set; }
    }

    [System.Serializable]
    public class RandomSerializedPushNotification : SerializedPushNotification
    {
        [SerializeField]
        private int count;
        private int _randomNum = -1;
        private int randomNum
        {
            get
            {
                // _randomNum has no SerializeField, so each loaded instance starts at -1 and draws
                // once on first read; title and message then share that number.
                if(_randomNum < 0)
                    _randomNum = UnityEngine.Random.Range(1, count + 1);
                return _randomNum;
            }
        }
        [SerializeField]
        private string locPrefix;

        [SerializeField]
        private string titlePrefix = "_title_";
        public override string Title
        {
            get
            {
                return Localization.Get(locPrefix + titlePrefix + randomNum);
            }
            set
            {
                base.Title = value;
            }
        }

        public override string Message
        {
            get
            {
                return Localization.Get(locPrefix + randomNum);
            }
            set
            {
                base.Message = value;
            }
        }
    }

    public static NotificationsCollection LoadAsResource()
    {
        return Resources.Load<NotificationsCollection>(RESOURCE_FILENAME);
    }

    /// <summary>
    /// Unity calls this when the asset changes in the editor. Only pushNotifications ids are
    /// checked. The scan runs from the end, so for ids 5, 7, 5 the last 5 is recorded first, and
    /// the error is logged when index 0 is reached.
    /// </summary>
    public void OnValidate()
    {
        HashSet<int> set = new HashSet<int>();
        for (int i = pushNotifications.Count - 1; i >= 0; i--)
        {
            if (set.Contains(pushNotifications[i].Id))
                Debug.LogError("Duplicated notification id : " + pushNotifications[i].Id);
            else
                set.Add(pushNotifications[i].Id);
        }
    }
}
