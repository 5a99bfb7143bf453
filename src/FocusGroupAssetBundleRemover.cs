/*
 * Waits for the profile controller and its loaded model, then subscribes to focus group changes
 * and also processes the current group once. When the user's focus group equals the configured id,
 * the listed bundles are removed from the build settings' included bundles and the downloader
 * restarts. The removal changes the shared settings and is not reversed if the group later
 * changes.
 */
using System.Collections;
using System.Collections.Generic;
using Assets.Modules.utils;
using Assets.Modules.utils.singletone;
using Assets.scripts.Controllers.UserProfileControllers;
using FocusGroups;
using UnityEngine;
using UnityEngine.Assertions;

public class FocusGroupAssetBundleRemover : MonoBehaviour
{
    [SerializeField] private string focusGroupId;
    [SerializeField] private string[] bundlesToRemove;

    private UserProfileController profileController;
    
    private void Start()
    {
        StartCoroutine(WaitForComponents());
    }
    
    private IEnumerator WaitForComponents()
    {
        yield return null;
        this.profileController = Singleton<UserProfileController>.Instance;
        // Polls each frame until the singleton exists, then waits for the profile model before
        // reading FocusGroupId.
        while (this.profileController == null) {
            yield return null;
            this.profileController = Singleton<UserProfileController>.Instance;
        }

        while (!this.profileController.UserProfile.ModelLoaded) yield return null;

        var fgController = (FocusGroupController)ComponentProvider.GetProviderComponent(typeof(FocusGroupController));
        fgController.FocusGroupChanged += this.ProcessFG;
        // The immediate call handles users who are already in the group before any change event
        // fires.
        this.ProcessFG();
    }

    private void ProcessFG()
    {
        // Users in any other focus group leave the settings untouched.
        if (this.profileController.UserProfile.FocusGroupId != focusGroupId) {
            return;
        }

        CustomBuildSettings settings = CustomBuildSettings.Instance;
        List<string> includedBundles = new List<string>();
        // Builds a filtered copy that keeps the original order, matching names exactly. The
        // downloader restarts on every matching call, even when nothing was removed.
        for (int i = 0; i < settings.includedBundles.Length; i++) {
            bool shouldBeIncluded = true;
            for (int j = 0; j < this.bundlesToRemove.Length; j++) {
                if (this.bundlesToRemove[j] == settings.includedBundles[i]) {
                    shouldBeIncluded = false;
                    break;
                }
            }

            if (shouldBeIncluded) {
                includedBundles.Add(settings.includedBundles[i]);
            }
        }

        settings.includedBundles = includedBundles.ToArray();
        AssetBundles.AssetBundleDownloader downloader = AssetBundles.AssetBundleDownloader.Instance;
        downloader.Restart();
    }
}
