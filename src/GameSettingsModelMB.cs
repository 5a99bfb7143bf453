/*
 * Exposes game settings that Unity serializes from public inspector fields, returning them through
 * the read-only properties of IGameSettingsModel.
 */
using System.Collections.Generic;
using UnityEngine;

public class GameSettingsModelMB : MonoBehaviour, IGameSettingsModel
{
    public string _gameName;
    public string _popupSubDir;
    public string _firstLvlName;

    public string _preloaderSceneName;
    public string _lvlSelectorSceneName;
    public string _inGameSceneSceneName;

    public string gameName {
        get {
            return _gameName;
        }
    }

    public string popupSubDir {
        get {
            return _popupSubDir;
        }
    }

    public string firstLvlName {
        get {
            return _firstLvlName;
        }
    }

    /// <summary>
    /// Builds a new dictionary on each access, mapping the keys "preloader", "lvlSelector" and
    /// "inGame" to the configured scene names; callers may change it without touching the fields.
    /// </summary>
    public Dictionary<string, string> scenes {
        get {
            var result = new Dictionary<string, string>();
            result.Add("preloader", _preloaderSceneName);
            result.Add("lvlSelector", _lvlSelectorSceneName);
            result.Add("inGame", _inGameSceneSceneName);
            return result;
        }
    }
}
