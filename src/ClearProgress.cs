/*
 * Wipes local player progress. It clears PlayerPrefs, deletes rows from tables in four SQLite
 * databases and resets PersistentDataManager. By default it then destroys every other GameObject
 * and quits. The component destroys itself on Start unless doNotDestroy is set or the debug UI is
 * on. ClearDatabases runs each DELETE in its own try block, so a failing statement is logged and
 * the remaining tables are still cleared.
 */
using PixelCrushers.DialogueSystem;
using SQLite;
using System;
using UnityEngine;

public class ClearProgress : MonoBehaviour
{
    /// <summary>
    /// not destroy this object after start on! activation!
    /// </summary>
    [SerializeField]
    private bool doNotDestroy;

    public void Start()
    {
        // Keeps the object only when explicitly kept or when the debug UI is shown.
        if(!doNotDestroy && !DebugModel.ShowDebugUI)
            Destroy(gameObject);
    }

    public void CleanClick()
    {
        // The button path always uses the default, so it ends by quitting.
        Clean();
    }

    public void Clean(bool quitApp = true)
    {
        PlayerPrefs.DeleteAll();
        ClearDatabases();
        if (quitApp)
        {
            // Every loaded GameObject except this one is queued for destruction. Unity carries out
            // Destroy at the end of the frame, not immediately.
            UnityEngine.Object[] goToDestroy = GameObject.FindObjectsOfType(typeof (GameObject));
            foreach (var go in goToDestroy)
                if ((GameObject)go != gameObject)
                    Destroy((GameObject)go);
        }
        // Runs in both modes, after any destroy requests and before quitting.
        PersistentDataManager.Reset();
        if (quitApp)
        {
            // Application.Quit has no effect in the editor.
            Application.Quit();
        }
    }

    /// <summary>
    /// Clears only PlayerPrefs. The database tables are left untouched.
    /// </summary>
    public static void ClearLocalProgress()
    {
        PlayerPrefs.DeleteAll();
    }

    private static void ClearDatabases()
    {
        // DELETE without a WHERE clause removes all rows but keeps the tables. The statements run
        // in order across the offline user data, user profile, unsynced and events databases.
        ISqliteDatabase database = SqliteDatabaseManager.Instance.GetDatabase(DBFileNames.FbOfflineUds);
        try
        {
            database.ExecuteNonQuery("DELETE FROM quests");
        }
        catch (Exception ex)
        {
            Debug.LogException(ex);
        }

        try
        {
            database.ExecuteNonQuery("DELETE FROM lvls");
        }
        catch (Exception ex)
        {
            Debug.LogException(ex);
        }

        try
        {
            database.ExecuteNonQuery("DELETE FROM resources");
        }
        catch (Exception ex)
        {
            Debug.LogException(ex);
        }

        try
        {
            database.ExecuteNonQuery("DELETE FROM hints");
        }
        catch (Exception ex)
        {
            Debug.LogException(ex);
        }

        try
        {
            database.ExecuteNonQuery("DELETE FROM isoObjects");
        }
        catch (Exception ex)
        {
            Debug.LogException(ex);
        }

        try
        {
            database.ExecuteNonQuery("DELETE FROM offers");
        }
        catch (Exception ex)
        {
            Debug.LogException(ex);
        }

        try
        {
            database.ExecuteNonQuery("DELETE FROM DeepLinks");
        }
        catch (Exception ex)
        {
            Debug.LogException(ex);
        }

        try
        {
            database.ExecuteNonQuery("DELETE FROM DeepLinksUD");
        }
        catch (Exception ex)
        {
            Debug.LogException(ex);
        }

        try
        {
            database.ExecuteNonQuery("DELETE FROM PersistentPrefsUD");
        }
        catch (Exception ex)
        {
            Debug.LogException(ex);
        }

        // The same database variable is reused for each following database.
        database = SqliteDatabaseManager.Instance.GetDatabase(DBFileNames.UserProfile);

        try
        {
            database.ExecuteNonQuery("DELETE FROM user_profile");
        }
        catch (Exception ex)
        {
            Debug.LogException(ex);
        }

        try
        {
            database.ExecuteNonQuery("DELETE FROM DatabaseInfo");
        }
        catch (Exception ex)
        {
            Debug.LogException(ex);
        }

        database = SqliteDatabaseManager.Instance.GetDatabase("unsynced.sqlite");

        try
        {
            database.ExecuteNonQuery("DELETE FROM modifications");
        }
        catch (Exception ex)
        {
            Debug.LogException(ex);
        }

        database = SqliteDatabaseManager.Instance.GetDatabase("events.sqlite");

        try
        {
            database.ExecuteNonQuery("DELETE FROM event_data");
        }
        catch (Exception ex)
        {
            Debug.LogException(ex);
        }
    }
}
