/*
 * When clicked, ends the running Android app at once by asking android.os.Process to kill its own
 * process ID.
 */
using UnityEngine;

public class Crash : MonoBehaviour {

    private const int SIGKILL = 9;

    public void Clicked() {
        var pid_class  = new AndroidJavaClass("android.os.Process");
        var pid = pid_class.CallStatic<int>("myPid");
        pid_class.CallStatic("killProcess", pid);
    }
}
