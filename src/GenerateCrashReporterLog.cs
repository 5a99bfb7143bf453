/*
 * Writes a made-up exception to the debug console on demand.
 */
using UnityEngine;

public class GenerateCrashReporterLog : MonoBehaviour {

    public void Generate() {
        DebugConsole.Log(new System.Exception("Some artificial exception"), false, null, LogType.Exception);
    }
}
