/*
 * Picks one of several localized texts for a notification. A number from 1 to count is drawn on
 * first use and kept, and both the title and message keys are built from the prefix plus that
 * number.
 */
using UnityEngine;

namespace Assets.modules.NotificationManager
{
    public class RandomTextPushNotification : PushNotification
    {
        [SerializeField]
        private int count;
        private int _randomNum = -1;
        private int randomNum
        {
            get
            {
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
                // With locPrefix "push_" and number 3, the title key is "push__title_3" and the
                // message key is "push_3".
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
}
