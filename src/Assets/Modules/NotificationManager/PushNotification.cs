/*
 * Holds one push notification's settings as a Unity component whose serialized fields are edited
 * in the Inspector and exposed through virtual properties. Message and Title store localization
 * keys and return localized text when read. Color defaults to opaque orange, and sound, vibration
 * and lights default to on.
 */
using UnityEngine;

namespace Assets.modules.NotificationManager
{
    public class PushNotification : MonoBehaviour, IPushNotification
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
            // The getter localizes on every read, so whatever the setter stores is treated as a
            // key, and reading it back returns Localization.Get of that key.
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

        /// <summary>
        /// Seconds: StaticNotificationController adds it to the current time and multiplies the
        /// final delay by 1000 for the platform call.
        /// </summary>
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

        /// <summary>
        /// Seconds between repeats of a periodic notification; it is also added to the send time to
        /// estimate arrival for saved entries that lack an arrival stamp.
        /// </summary>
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

        [SerializeField]
        private NotificationExpiredAction _expiredAction;
        public NotificationExpiredAction expiredAction
        {
            get { return _expiredAction; }
            set { _expiredAction = value; }
        }
    }
}
