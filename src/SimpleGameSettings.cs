/*
 * Persists game settings to PlayerPrefs: each overridden setter stores the value in the base
 * class, then writes it under a fixed key, with booleans stored as 1 or 0. init restores the saved
 * values after base.init, with music and sound defaulting to on and fbFakeLogin to off.
 */
using Assets.scripts.gameModules.gameSettings;
using UnityEngine;

public class SimpleGameSettings : GameSettings
{
    public override bool music {
        get {
            return base.music;
        }
        set {
            base.music = value;
            PlayerPrefs.SetInt("music", music ? 1 : 0);
        }
    }

    public override bool sound {
        get {
            return base.sound;
        }
        set {
            base.sound = value;
            PlayerPrefs.SetInt("sound", sound ? 1 : 0);
        }
    }

    public override bool fbFakeLogin {
        get {
            return base.fbFakeLogin;
        }
        set {
            base.fbFakeLogin = value;
            PlayerPrefs.SetInt("fbFakeLogin", fbFakeLogin ? 1 : 0);
        }
    }

    public override string lastFbUserId {
        get {
            return base.lastFbUserId;
        }
        set {
            base.lastFbUserId = value;
            // A null or empty id is not written, so a previously saved id stays in PlayerPrefs.
            if (!string.IsNullOrEmpty(lastFbUserId)) {
                PlayerPrefs.SetString("lastFbUserId", lastFbUserId);
            }
        }
    }

    public override string lastSocialNetworkTag {
        get {
            return base.lastSocialNetworkTag;
        }
        set {
            base.lastSocialNetworkTag = value;
            PlayerPrefs.SetString("lastSocialNetworkTag", lastSocialNetworkTag);
        }
    }

    public override void init() {
        base.init();
        try {
            // music and sound are assigned through their backing fields, which skips the setters
            // and so does not write back; the other three go through their setters, which write
            // the loaded values straight back.
            _music = PlayerPrefs.GetInt("music", 1) == 1;
            _sound = PlayerPrefs.GetInt("sound", 1) == 1;
            fbFakeLogin = PlayerPrefs.GetInt("fbFakeLogin", 0) == 1;
            lastFbUserId = PlayerPrefs.GetString("lastFbUserId", string.Empty);
            lastSocialNetworkTag = PlayerPrefs.GetString("lastSocialNetworkTag", string.Empty);
        } catch (System.Exception exc) {
            DebugConsole.Log(exc);
        }
    }

    public override bool NotificationOn {
        get {
            return base.NotificationOn;
        }
        set {
            base.NotificationOn = value;
            PlayerPrefs.SetInt("notification", NotificationOn ? 1 : 0);
        }
    }

    public SimpleGameSettings() : base() {

    }
}
