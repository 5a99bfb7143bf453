/*
 * A Unity test screen for the crash reporter. Awake builds a CrashReporter, and OnGUI draws eight
 * buttons in a 200-pixel column, 40 pixels apart. Each button raises a log, warning, error or
 * exception. The first four do it directly on the main thread and the last four through
 * HardTaskManager on a background task.
 */
using UnityEngine;
using System;
using CrashReporterNS;

public class CrashReportTest : MonoBehaviour {
    public CrashReportTest()
    {
    }
    void Awake()
    {
        // Built in Awake, so it exists before any button in OnGUI can log or throw.
        CrashReporter report = new CrashReporter("YOUR_APP_TOKEN", "test", "0.1", null, null);
    }

    void OnGUI()
    {
        if (GUI.Button(new Rect(10, 10, 200, 40), "log in main thread"))
        {
            DebugConsole.Log("log in main thread");
    
        }
        if (GUI.Button(new Rect(10, 50, 200, 40), "warning in main thread"))
        {
            Debug.LogWarning("warning in main thread");

        }
        if (GUI.Button(new Rect(10, 90, 200, 40), "error in main thread"))
        {
            Debug.LogError("error in main thread");
        }
        if (GUI.Button(new Rect(10, 130, 200, 40), "exception in main thread"))
        {
            // The exception leaves OnGUI, so the buttons below are not drawn in this pass.
            throw new Exception("exception in main thread");
        }


        if (GUI.Button(new Rect(10, 170, 200, 40), "log in other thread"))
        {
            // The work function returns null because no result is needed, and the callback ignores
            // what it receives.
            HardTaskManager.runHardTask((object obj) =>
            {
                DebugConsole.Log("log in other thread");
                return null;
            }, (object obj) =>
            {
            }, null);
        }
        if (GUI.Button(new Rect(10, 210, 200, 40), "warning in other thread"))
        {
            HardTaskManager.runHardTask((object obj) =>
            {
                Debug.LogWarning("warning in other thread");
                return null;
            }, (object obj) =>
            {

            }, null);
        }
        if (GUI.Button(new Rect(10, 250, 200, 40), "error in other thread"))
        {
            HardTaskManager.runHardTask((object obj) =>
            {
                Debug.LogError("error in other thread");
                return null;
            }, (object obj) =>
            {
            }, null);
        }
        if (GUI.Button(new Rect(10, 290, 200, 40), "exception in other thread"))
        {
            HardTaskManager.runHardTask((object obj) =>
            {
                // The exception is stored in the task. Because a non-null callback is passed,
                // inGThread's GetResult rethrows it on the thread that calls inGThread.
                throw new Exception("exception in other thread");
            }, (object obj) =>
            {
            }, null);
           
        }
    }
}
