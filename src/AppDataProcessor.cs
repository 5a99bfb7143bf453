/*
 * Snapshots app progress into a named folder under saves in the persistent data path and restores
 * it later. Save copies the files FileUtils.GetFiles returns for the two database names. It also
 * writes a versions file with their current versions and writes the listed PlayerPrefs as an array
 * of key and string-value pairs. Load reads the same folder back: it restores versions through
 * FileUtils.SetFileVersion, re-types each pref by the key set that holds it, and copies every
 * other file into the persistent data root. GetSavesList returns the folder names that Load and
 * Save take as checkpoint names.
 */
using Assets.Modules.utils.FileUtils;
using Assets.modules.utils.Json;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

public class AppDataProcessor
{
    /// <summary>
    /// Keys restored with PlayerPrefs.SetFloat; the set is empty here, so the float branches of
    /// Load and Save never run.
    /// </summary>
    private readonly HashSet<string> floatPrefs = new HashSet<string>
    {

    };

    /// <summary>
    /// Keys stored as integers: Save writes them as decimal strings and Load parses them back with
    /// int.TryParse.
    /// </summary>
    private readonly HashSet<string> intPrefs = new HashSet<string>
    {
        "NotificationsOn",
        "SocialFirstLogin",
        "InstallDate",
        "chosenLanguage",
        "lobbyBlicks",
        "checkLobbyElements",
        "lobbyWaterfalls",
        "lobbyWaterDisable",
        "START_VIDEO_SHOWN",
        "nextModificationKey",
        "SendLifeToFriendsShowDate",
        "lastQuestScene",
        "BigGunHint",
        "questLogHintShowed",
        "FirstSessionChestOpened",
        "Level10HintShow",
        "Level20HintShow",
        "Level23HintShow",
        "BombTutorial",
        "is_hint_shown_use_multicolor_tutorial",
        "tutorOnDamageMagicCandyBlock",
        "FirstSesstionChestShowed",
        "FirstOfferPopupShown",
        "fbFakeLogin",
        "notification"
    };

    /// <summary>
    /// Keys copied as raw strings, with no parsing in either direction.
    /// </summary>
    private readonly HashSet<string> stringPrefs = new HashSet<string>
    {
        "DeviceID",
        "RelevantNotificationsJson",
        "latestAppliedMods",
        "LastSequencerCommandStartIngmaeLevel",
    };

    /// <summary>
    /// Restores the checkpoint folder named cpName, handling each file once in the order
    /// Directory.GetFiles returns them.
    /// </summary>
    public void Load(string cpName)
    {
        string[] fileNames;
        // A missing checkpoint folder is logged and ends the load before anything is written.
        try
        {
            fileNames = Directory.GetFiles(PersistentDataPathProvider.persistentDataPath + "/saves/" + cpName + "/", "*");
        }
        catch (DirectoryNotFoundException)
        {
            Debug.LogError("There's no save with such name");
            return;
        }

        foreach (var filePath in fileNames)
        {
            // The versions file itself is not copied. Only its two database entries are applied,
            // so the prefs-file entry that Save writes is read by nothing here.
            if (Path.GetFileName(filePath) == DBFileNames.VersionsJson)
            {
                var root = JSON.Parse(File.ReadAllText(filePath));
                if (root.ContainsKey(DBFileNames.FbOfflineUds))
                {
                    // The stored value must be an integer string; int.Parse throws on anything
                    // else, which stops the remaining files from being processed.
                    FileUtils.SetFileVersion(DBFileNames.FbOfflineUds, int.Parse(root[DBFileNames.FbOfflineUds]), true);
                }
                if (root.ContainsKey(DBFileNames.UserProfile))
                {
                    FileUtils.SetFileVersion(DBFileNames.UserProfile, int.Parse(root[DBFileNames.UserProfile]), true);
                }
            }
            else if (Path.GetFileName(filePath) == DBFileNames.PreffsJson)
            {
                // Expected shape is an array of two-element arrays, e.g. [["chosenLanguage","2"]]
                // sets the int pref chosenLanguage to 2.
                var preffs = JSON.Parse(File.ReadAllText(filePath)).AsArray;
                for (int i = 0; i < preffs.Count; i++)
                {
                    string key = preffs[i].AsArray[0];
                    string value = preffs[i].AsArray[1];

                    // The float set is checked first, then int, then string; a key in none of them
                    // is logged and dropped.
                    if (floatPrefs.Contains(key))
                    {
                        float valueFloat;
                        if (float.TryParse(value, out valueFloat))
                        {
                            PlayerPrefs.SetFloat(key, valueFloat);
                        }
                        else
                        {
                            Debug.LogError("Float pref value is not float, key: " + key + " value: " + value);
                        }
                    }
                    else if (intPrefs.Contains(key))
                    {
                        int valueInt;
                        // A value that fails int.TryParse, e.g. "abc", is logged and leaves the
                        // existing pref unchanged.
                        if (int.TryParse(value, out valueInt))
                        {
                            PlayerPrefs.SetInt(key, valueInt);
                        }
                        else
                        {
                            Debug.LogError("Int pref value is not int, key: " + key + " value: " + value);
                        }
                    }
                    else if (stringPrefs.Contains(key))
                    {
                        PlayerPrefs.SetString(key, value);
                    }
                    else
                    {
                        Debug.LogError("Unknown pref, key: " + key + " value: " + value);
                    }
                }
            }
            else
            {
                // Every other file lands flat in the persistent data root and overwrites any file
                // of the same name there.
                File.Copy(filePath, PersistentDataPathProvider.persistentDataPath + "/" + Path.GetFileName(filePath), true);
            }
        }
    }

    /// <summary>
    /// Writes the current data into saves/cpName, creating both folders when needed.
    /// </summary>
    public void Save(string cpName)
    {
        var targetFolder = PersistentDataPathProvider.persistentDataPath + "/saves/";
        if (!Directory.Exists(targetFolder))
        {
            Directory.CreateDirectory(targetFolder);
        }

        // Only files matched for these two database names are collected; the matching rule belongs
        // to FileUtils.GetFiles.
        var sourceFileNames = FileUtils.GetFiles(PersistentDataPathProvider.persistentDataPath, DBFileNames.FbOfflineUds, DBFileNames.UserProfile);
        // CreateDirectory also returns an existing folder, and FullName gives the absolute path
        // used for every write below.
        var cpFolder = Directory.CreateDirectory(targetFolder + cpName).FullName;
        foreach (var sourceFileName in sourceFileNames)
        {
            Debug.Log(sourceFileName);
            File.Copy(sourceFileName, cpFolder + "/" + Path.GetFileName(sourceFileName));
        }

        // Versions are stored as strings so that Load can int.Parse them back.
        var versionJson = new JSONClass();
        versionJson.Add(DBFileNames.FbOfflineUds, FileUtils.GetFileVersion(DBFileNames.FbOfflineUds).ToString());
        versionJson.Add(DBFileNames.UserProfile, FileUtils.GetFileVersion(DBFileNames.UserProfile).ToString());
        versionJson.Add(DBFileNames.PreffsJson, "0");
        File.WriteAllText(cpFolder + "/" + DBFileNames.VersionsJson, versionJson.ToString());

        // Keys absent from PlayerPrefs are skipped, so a later Load restores only prefs that
        // existed at save time and leaves the others as they are.
        var prefsJson = new JSONArray();
        foreach (var key in floatPrefs)
        {
            if (!PlayerPrefs.HasKey(key))
            {
                continue;
            }

            var pair = new JSONArray();
            pair.Add(key);
            pair.Add(PlayerPrefs.GetFloat(key).ToString());
            prefsJson.Add(pair);
        }

        foreach (var key in intPrefs)
        {
            if (!PlayerPrefs.HasKey(key))
            {
                continue;
            }

            var pair = new JSONArray();
            pair.Add(key);
            pair.Add(PlayerPrefs.GetInt(key).ToString());
            prefsJson.Add(pair);
        }

        foreach (var key in stringPrefs)
        {
            if (!PlayerPrefs.HasKey(key))
            {
                continue;
            }

            var pair = new JSONArray();
            pair.Add(key);
            pair.Add(PlayerPrefs.GetString(key));
            prefsJson.Add(pair);
        }

        File.WriteAllText(cpFolder + "/" + DBFileNames.PreffsJson, prefsJson.ToString());
    }

    /// <summary>
    /// Returns the checkpoint folder names, or an empty list when the saves folder does not exist
    /// yet.
    /// </summary>
    public List<string> GetSavesList()
    {
        var result = new List<string>();
        if (!Directory.Exists(PersistentDataPathProvider.persistentDataPath + "/saves/"))
        {
            return result;
        }

        var directoryNames = Directory.GetDirectories(PersistentDataPathProvider.persistentDataPath + "/saves/", "*");
        foreach (var dirName in directoryNames)
        {
            // Path.GetFileName on a directory path yields its last segment, which is the
            // checkpoint name.
            result.Add(Path.GetFileName(dirName));
        }

        return result;
    }
}
