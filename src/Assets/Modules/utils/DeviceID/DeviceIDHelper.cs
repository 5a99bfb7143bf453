using System;
using UnityEngine;

/// <summary>
/// The id this install reports to the game servers. It is made once, kept in PlayerPrefs, and
/// made anew after Reset, so the install then counts as a new device.
/// </summary>
public static class DeviceIDHelper
{
    private const string PrefsKey = "DeviceID";

    public static string Get()
    {
        string id = PlayerPrefs.GetString(PrefsKey, string.Empty);
        if (string.IsNullOrEmpty(id))
        {
            id = Guid.NewGuid().ToString("N");
            PlayerPrefs.SetString(PrefsKey, id);
            PlayerPrefs.Save();
        }
        return id;
    }

    public static void Reset()
    {
        PlayerPrefs.DeleteKey(PrefsKey);
        PlayerPrefs.Save();
    }
}
