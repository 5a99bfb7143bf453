using System;
using System.Collections;
using Assets.modules.ServerApi;
using Assets.modules.utils.Json;
using Assets.Modules.utils;
using Assets.Modules.utils.singletone;
using Assets.scripts.Controllers.UserProfileControllers;

namespace Assets.scripts.moduleImplementations.ServerApi
{
    /// <summary>
    /// Keeps whichever progress went further: the account's on the server (the "rank" of the login
    /// answer, its highest won level) or this device's (the profile's highest won level). A tie
    /// keeps the device's progress.
    /// </summary>
    public class MergeDirectionProviderByRank : IMergeDirectionProvider
    {
        public void GetDirection(JSONNode loginAnswer, Action<MergeDirection> callback)
        {
            CoroutineRunner.ImmortalInstance.StartCoroutine(ChooseDirection(loginAnswer, callback));
        }

        /// <summary>
        /// The device's rank is known only once the user profile is loaded, so the choice waits for
        /// it.
        /// </summary>
        IEnumerator ChooseDirection(JSONNode loginAnswer, Action<MergeDirection> callback)
        {
            UserProfileController userProfile = null;
            while (userProfile == null || userProfile.UserProfile == null || !userProfile.UserProfile.ModelLoaded)
            {
                yield return null;
                userProfile = ComponentProvider.GetProviderComponent(typeof(IUserProfileController)) as UserProfileController;
            }

            int serverRank = JSON.IsNull(loginAnswer, "rank") ? 0 : loginAnswer["rank"].AsInt;
            int deviceRank = userProfile.UserProfile.MaximalWonLevel;
            DebugConsole.Log(string.Format("merge by rank :: server {0} device {1}", serverRank, deviceRank));

            callback(serverRank > deviceRank ? MergeDirection.UseServer : MergeDirection.UseDevice);
        }
    }
}
