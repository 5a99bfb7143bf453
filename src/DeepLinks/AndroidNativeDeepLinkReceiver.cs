/*
 * Asks the current Android activity for a pending deep link through JNI and passes the result to
 * OnUrlReceived, which gets null off Android.
 */
using UnityEngine;

namespace DeepLinks
{
  public class AndroidNativeDeepLinkReceiver : AbstractDeepLinkReceiver
  {
    public AndroidNativeDeepLinkReceiver()
    {
    }

    public override void CheckForNewDeepLink()
    {
      string url = null;
      if (Application.platform == RuntimePlatform.Android) // off a device there is no activity to ask
      using(var actClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
      {
        using (var actObject = actClass.GetStatic<AndroidJavaObject>("currentActivity"))
        {
          // getPendingDeepLink is a Java method on the activity, found by name at run time.
          url = actObject.Call<string>("getPendingDeepLink");
        }
      }
      OnUrlReceived(url);
    }
  }
}
