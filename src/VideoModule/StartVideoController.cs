/*
 * Plays a one-time full-screen intro video for new players. ShowVideo starts a coroutine that
 * waits one frame, then polls each frame until the user profile model is loaded. It exits if
 * PREFS_KEY is already set or any level has been won. Otherwise, when CustomBuildSettings names a
 * video, it plays it between start and finish game events and then sets PREFS_KEY.
 */
using Assets.Modules.utils.singletone;
using Assets.scripts.Controllers.UserProfileControllers;
using UnityEngine;
using UnityEngine.Assertions;
using System.Collections;
using UnityUtils.GameEventModule;

namespace VideoModule
{
    public class StartVideoController : MonoBehaviour
    {
        public const string PREFS_KEY = "START_VIDEO_SHOWN";

        public void ShowVideo()
        {
            StartCoroutine(WaitAndShow());
        }

        private IEnumerator WaitAndShow()
        {
            yield return null;
            // Requested by the interface type but cast to the concrete UserProfileController.
            UserProfileController userProfile = (UserProfileController) ComponentProvider.GetProviderComponent(typeof(IUserProfileController));
            while (userProfile.UserProfile == null || !userProfile.UserProfile.ModelLoaded)
            {
                yield return null;
            }

            if (PlayerPrefs.GetInt(PREFS_KEY, 0) != 0)
            {
                yield break;
            }
            if (userProfile.UserProfile.MaximalWonLevel > 0)
            {
                yield break;
            }

            CustomBuildSettings cbs = CustomBuildSettings.Instance;
            if (!string.IsNullOrEmpty(cbs.startVideo))
            {
                var gem = (GameEventManager) ComponentProvider.GetProviderComponent(typeof(GameEventManager));
                GameEventsArgs args = new GameEventsArgs(null);
                gem.Notify(gem.RegisterGameEvent(Events.StartVideoShowStart.name), args);
                DebugConsole.Log("Playing start video: " + cbs.startVideo);
                // The finish event follows this call directly in the same frame.
                Handheld.PlayFullScreenMovie(cbs.startVideo, Color.clear, FullScreenMovieControlMode.CancelOnInput);
                DebugConsole.Log("Playing start video finished");
                gem.Notify(gem.RegisterGameEvent(Events.StartVideoShowFinish.name), args);

                // Set only when a video name exists, so with an empty name the check repeats on
                // later launches.
                PlayerPrefs.SetInt(PREFS_KEY, 1);
            }
        }

        public static class Events
        {
            public static class StartVideoShowFinish
            {
                public const string name = "StartVideoShowFinish";
            }

            public static class StartVideoShowStart
            {
                public const string name = "StartVideoShowStart";
            }
        }
    }
}
