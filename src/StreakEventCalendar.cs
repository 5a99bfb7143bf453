/*
 * Fetches the streak event calendar text from the asset server and keeps it in prefs through
 * UserDataBinder. GetCalendar returns the stored text, or an empty string when nothing is stored.
 * The download runs on CoroutineRunner's ImmortalInstance, so it does not depend on any scene
 * object. Downloaded text is held in a field and saved only on the next scene load. A failed
 * request stores nothing.
 */
using Assets.modules.utils.Json;
using Assets.modules.utils.timer;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using Assets.Modules.utils;

public class StreakEventCalendar {
    private const string CALENDAR_JSON_PATH = "";
    private DateTime startStreakEventDateTime;
    private string text;
    /// <summary>
    /// With the prefix, the stored key is "StreakEventPref_StreakCalendarFile".
    /// </summary>
    private static string JSON_FILE = "StreakCalendarFile";
    private static string PrefPrefix = "StreakEventPref_";

    public string GetCalendar(){

        // A missing key and a cleared value both come back as an empty string.
        if (!HasPrefs(JSON_FILE)){
            return string.Empty;
        }
        return GetPref(JSON_FILE);
    }

    public void LoadStreakEventCalendarFromServer() {
        CoroutineRunner.ImmortalInstance.StartCoroutine(LoadStreakEventCalendarFromServerCoroutine());
    }

    IEnumerator LoadStreakEventCalendarFromServerCoroutine() {
        JSONNode calendarJson = new JSONNode();
        var url = CustomBuildSettings.Instance.assetServerUrl + "/StreakEventCalendar.txt";

        var www = new UnityWebRequest(url);
        www.downloadHandler = new DownloadHandlerBuffer();
        yield return www.SendWebRequest();

        // An HTTP status of 400 or above, or any reported error, ends the coroutine without
        // saving.
        if(www.responseCode >= 400 || !string.IsNullOrEmpty(www.error)) {
            yield break;
        }

        text = www.downloadHandler.text;

        // The save is deferred to the next scene load; the handler unsubscribes itself, so each
        // successful download is saved once.
        SceneManager.sceneLoaded += OnSceneLoaded;
    }

    private void OnSceneLoaded(Scene arg0, LoadSceneMode arg1) {
        SceneManager.sceneLoaded -= OnSceneLoaded;
        SaveCalendarInPrefs(text);
    }

    private void SaveCalendarInPrefs(string text) {
        SavePref(JSON_FILE, text);
    }

    /// <summary>
    /// Writes an empty string rather than removing the key, so HasPrefs stays true and GetCalendar
    /// returns empty.
    /// </summary>
    private void ClearCalendar(){
        SavePref(JSON_FILE, string.Empty);
    }

    private void SavePref(string key, string value) {
        UserDataBinder.Instance.SavePrefsModifications(PrefPrefix + key, value);
    }
    private void SavePref(string key, int value) {
        UserDataBinder.Instance.SavePrefsModifications(PrefPrefix + key, value.ToString());
    }

    private string GetPref(string key) {
        return UserDataBinder.Instance.GetString(PrefPrefix + key, string.Empty);
    }

    private int GetIntPref(string key) {
        // -1 is returned when the key is absent.
        return UserDataBinder.Instance.GetInt(PrefPrefix + key, -1);
    }

    private bool HasPrefs(string key) {
        return UserDataBinder.Instance.HasKey(PrefPrefix + key);
    }
}
