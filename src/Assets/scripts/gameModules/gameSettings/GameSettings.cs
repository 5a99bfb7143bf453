/*
 * Keeps the player's settings as a Unity component: music, sound and vibration switches, a
 * fake-login flag, the last social login, and three configuration strings. The boolean switches
 * store a value and raise their change event only when it differs from the current one, so
 * repeated identical assignments stay silent. init() hooks sound and music changes to analytics
 * events sent through GameEventManager, and OnDestroy removes those hooks again. loadSettings
 * copies the three strings from an IGameSettingsModel, while init(string) sets only the game name.
 */
using System;
using Assets.Modules.utils.singletone;
using Assets.scripts;
using UnityEngine;
using UnityUtils.GameEventModule;


namespace Assets.scripts.gameModules.gameSettings
{
    public class GameSettings : MonoBehaviour
    {
        protected bool _fbFakeLogin;
        protected string _lastFbUserId;
        protected string _lastSocialNetworkTag;

        /// <summary>
        /// Music, sound and vibration start switched on until a setter changes them.
        /// </summary>
        protected bool _music = true;
        protected bool _sound = true;
        protected bool _vibration = true;

        /// <summary>
        /// Defaults used until loadSettings or init(string) replaces them.
        /// </summary>
        protected string _gameName = "Jewel Bay";
        protected string _popupSubDir = "popups/";
        protected string _firstLvlName = "1";

        public event Action musicChangeEventHandler;
        public event Action soundChangeEventHandler;
        public event Action vibrationChangeEventHandler;

        public virtual bool music
        {
            get { return _music; }
            set
            {
                // The early return makes the event fire only on a real change: setting true twice
                // in a row raises musicChangeEventHandler once at most.
                if (_music == value) return;
                _music = value;
                if (musicChangeEventHandler != null)
                {
                    musicChangeEventHandler();
                }
            }
        }

        public virtual bool sound
        {
            get { return _sound; }
            set
            {
                if (_sound == value) return;
                _sound = value;
                if (soundChangeEventHandler != null)
                {
                    soundChangeEventHandler();
                }
            }
        }

        public virtual bool vibration
        {
            get { return _vibration; }
            set
            {
                if (_vibration == value) return;
                _vibration = value;
                if (vibrationChangeEventHandler != null)
                {
                    vibrationChangeEventHandler();
                }
            }
        }

        public string gameName
        {
            get
            {
                return _gameName;
            }
            set
            {
                // The static String.Equals accepts nulls on either side, and the check only skips
                // a redundant store; no event is raised for these strings.
                if (!String.Equals(_gameName, value))
                {
                    _gameName = value;
                }
            }
        }

        public string popupSubDir
        {
            get
            {
                return _popupSubDir;
            }
            set
            {
                if (!String.Equals(_popupSubDir, value))
                {
                    _popupSubDir = value;
                }
            }
        }

        public string firstLvlName
        {
            get
            {
                return _firstLvlName;
            }
            set
            {
                if (!String.Equals(_firstLvlName, value))
                {
                    _firstLvlName = value;
                }
            }
        }

        /// <summary>
        /// Plain auto-property with no change event, unlike the other switches.
        /// </summary>
        public virtual bool NotificationOn { get; set; }

        public event Action fbFakeLoginChangedEvent;
        public virtual bool fbFakeLogin
        {
            get { return _fbFakeLogin; }
            set
            {
                if (_fbFakeLogin == value) return;
                _fbFakeLogin = value;
                if (fbFakeLoginChangedEvent != null)
                {
                    fbFakeLoginChangedEvent();
                }
            }
        }

        public virtual string lastFbUserId
        {
            get { return _lastFbUserId; }
            set
            {
                // Null or empty values are ignored, so this setter can never clear a stored id;
                // assigning "" keeps the previous id.
                if (string.IsNullOrEmpty(value) || String.Equals(_lastFbUserId, value)) return;
                _lastFbUserId = value;
            }
        }

        public virtual string lastSocialNetworkTag
        {
            get { return _lastSocialNetworkTag; }
            // Unlike lastFbUserId, any value including null or empty is stored without comparison.
            set { _lastSocialNetworkTag = value; }
        }

        public virtual void init()
        {
            DebugConsole.Log("Settings INIT");
            // Each call adds the handlers again, so calling init() twice would send every sound
            // and music analytics event twice.
            soundChangeEventHandler += SendSoundSwitchEvent;
            musicChangeEventHandler += SendMusicSwitchEvent;
        }

        public virtual void init(string gameName)
        {
            // Writes the field directly and, unlike init(), subscribes no analytics handlers.
            _gameName = gameName;
        }

        public virtual void loadSettings(IGameSettingsModel model)
        {
            // Assigned through the properties, which store whatever the model holds, including
            // null.
            gameName = model.gameName;
            popupSubDir = model.popupSubDir;
            firstLvlName = model.firstLvlName;
        }

        protected void SendSoundSwitchEvent()
        {
            // The handler runs after _sound is updated, so the "TurnOn"/"TurnOff" value below
            // reflects the new state.
            GameEventManager gameEventManager = (GameEventManager)ComponentProvider.GetProviderComponent(typeof(GameEventManager));

            DesignEventArgs eventArgs = new DesignEventArgs("Settings", "Sound", sound ? "TurnOn" : "TurnOff");
            // The event is tagged with the current cart from the analytics constants under the
            // "Scene" argument.
            eventArgs.SetArg("Scene", UniversalAnalytics.GameAnalyticsConstants.BusinessEvents.GetCurrentCart());

            // The game event is registered by name on every send and then notified with the
            // design-event arguments.
            gameEventManager.Notify(gameEventManager.RegisterGameEvent("Settings.Sound"), eventArgs);
        }

        protected void SendMusicSwitchEvent()
        {
            GameEventManager gameEventManager = (GameEventManager)ComponentProvider.GetProviderComponent(typeof(GameEventManager));

            // Same pattern as the sound event, reading music after it has changed.
            DesignEventArgs eventArgs = new DesignEventArgs("Settings", "Music", music ? "TurnOn" : "TurnOff");
            eventArgs.SetArg("Scene", UniversalAnalytics.GameAnalyticsConstants.BusinessEvents.GetCurrentCart());

            gameEventManager.Notify(gameEventManager.RegisterGameEvent("Settings.Music"), eventArgs);
        }

        protected virtual void OnDestroy()
        {
            // Removing a handler that was never added is harmless for C# events, so this is valid
            // even if init() was never called.
            soundChangeEventHandler -= SendSoundSwitchEvent;
            musicChangeEventHandler -= SendMusicSwitchEvent;
        }
    }
}
