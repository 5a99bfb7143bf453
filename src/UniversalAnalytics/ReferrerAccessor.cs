/*
 * Reads the install referrer on Android by passing the current Unity activity to a Java bridge
 * class's getRefString. On other platforms it returns an empty string without touching Java.
 */
using UnityEngine;

namespace UniversalAnalytics
{
    public class ReferrerAccessor {
        public static string GetInstallReferrer() {
            if (Application.platform == RuntimePlatform.Android) {
                string res = string.Empty;
                // The using blocks release the Java class references once the call returns.
                using(AndroidJavaClass player = new AndroidJavaClass("com.unity3d.player.UnityPlayer")) {
                    AndroidJavaObject activity = player.GetStatic<AndroidJavaObject>("currentActivity");
                    using(AndroidJavaClass bridge = new AndroidJavaClass("com.galdalor.ReferrerAccessor")) {
                        res = bridge.CallStatic<string>("getRefString", activity);
                    }
                }
                DebugConsole.Log("Get install ref from bridge: " + res);
                return res;
            }
            return string.Empty;
        }
    }
}
