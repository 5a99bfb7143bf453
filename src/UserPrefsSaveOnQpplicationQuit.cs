using UnityEngine;

/// <summary>
/// this must be on gameObject in your First scene to save player prefs
/// on application exit
/// </summary>
public class UserPrefsSaveOnQpplicationQuit : MonoBehaviour
{
    protected void OnApplicationQuit()
    {
        // Flushes pending PlayerPrefs writes to disk when the app exits normally.
        PlayerPrefs.Save();
    }
}
