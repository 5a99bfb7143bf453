/*
 * Feeds events into the local EventStorage that EventSender uploads, after dropping names listed
 * in forbiddenEvents and adding common device parameters. Initialize must run before Track. It
 * picks the release URL in release builds and the debug URL otherwise, creates the storage and
 * sender, and attaches an FpsTracker. It also requests the advertising id, which is tracked as an
 * "AdId" event. The caller's dictionary is changed in place, so the added keys stay in it after
 * the call.
 */
using System;
using System.Collections.Generic;
using Assets.Modules.utils.singletone;
using Assets.modules.utils;
using Assets.modules.utils.Json;
using Assets.scripts.Controllers.UserProfileControllers;
using Assets.scripts.Models.UserProfile;
using SimpleDiskUtils;
using UnityEngine;

namespace UniversalAnalytics
{
    using UniversalAnalytics.ServerApiV2;

    public class ServerApiV2AnalyticsTracker : BaseAnalyticsTracker
    {
        private const string APP_STARTED_EVENT = "App Started";
        // Parameters
        private const string SESSION_NUMBER = "sessionNumber";
        private const string DEVICE_MODEL = "deviceModel";
        private const string PLATFORM = "platform";
        private const string AVERAGE_FPS = "avgFps";
        private const string FREE_SPACE = "freeSpace";
        private const string USED_SPACE = "usedSpace";
        private const string TOTAL_SPACE = "totalSpace";
        private const string MEMORY = "memory";
        private const string GPU_MEMORY = "gpuMemory";
        private const string CPU_FREQ = "cpuFreq";
        private const string CPU_COUNT = "cpuCount";
        
        [SerializeField]
        private string debugUrl;
        [SerializeField]
        private string releaseUrl;
        [SerializeField]
        private string[] forbiddenEvents;

        private AbstractUserProfileProvider userProfile;

        private EventStorage storage;
        private EventSender sender;
        private FpsTracker fpsTracker;
        private float currentFps = 0f;

        public override Analytics TypeAnalytics
        {
            get
            {
                return Analytics.ServerApiV2;
            }
        }

        public override void Initialize()
        {
            string baseUrl = debugUrl;
            if (CustomBuildSettings.Instance.debugModelSettings == CustomBuildSettings.DebugModelSettings.release)
            {
                baseUrl = releaseUrl;
            }
            storage = new EventStorage();
            sender = new EventSender(baseUrl, storage);
            userProfile = Singleton<UserProfileController>.Instance.UserProfile;
            // Added at runtime so AddMoreParameters can read AverageFps, which stays 0 until the
            // first 30-second recount, so early events carry no avgFps.
            fpsTracker = (FpsTracker)gameObject.AddComponent(typeof(FpsTracker));
            Application.RequestAdvertisingIdentifierAsync(OnAdvertisingIdentifierReceived);
        }

        private void OnAdvertisingIdentifierReceived(string advertisingId, bool trackingEnabled, string errorMsg)
        {
            // Goes through Track, so forbiddenEvents can suppress it and the common parameters are
            // added.
            Track("AdId", new Dictionary<string, string> { { "adid", advertisingId } });
        }

        public override void Track(string eventName, Dictionary<string, string> paramObjects, int optionalValue = 0)
        {
            if (forbiddenEvents != null)
            {
                for (int i = 0; i < forbiddenEvents.Length; ++i)
                {
                    if (eventName == forbiddenEvents[i])
                    {
                        return;
                    }
                }
            }
            AddMoreParameters(paramObjects);
            if (eventName == APP_STARTED_EVENT)
            {
                // Disk, memory and CPU details are attached only to the "App Started" event.
                AddDeviceParameters(paramObjects);
            }
            // Event copies the dictionary, so changes the caller makes after this call are not
            // stored.
            storage.StoreEvent(new Event(eventName, TimeUtils.GetUnixTimeStamp(), paramObjects));
        }

        private void AddDeviceParameters(Dictionary<string, string> paramObjects)
        {
            try
            {
                // If a disk query throws, the keys not yet set are left out, while memory and CPU
                // values are still added. For example, a failure in CheckBusySpace keeps freeSpace
                // but drops usedSpace and totalSpace.
                paramObjects[FREE_SPACE] = DiskUtils.CheckAvailableSpace(true).ToString();
                paramObjects[USED_SPACE] = DiskUtils.CheckBusySpace(true).ToString();
                paramObjects[TOTAL_SPACE] = DiskUtils.CheckTotalSpace(true).ToString();
            }
            catch (Exception)
            {
            }
            paramObjects[MEMORY] = SystemInfo.systemMemorySize.ToString();
            paramObjects[GPU_MEMORY] = SystemInfo.graphicsMemorySize.ToString();
            paramObjects[CPU_FREQ] = SystemInfo.processorFrequency.ToString();
            paramObjects[CPU_COUNT] = SystemInfo.processorCount.ToString();
        }

        private void AddMoreParameters(Dictionary<string, string> paramObjects)
        {
            if (userProfile.ModelLoaded)
            {
                // Number of recorded sessions, sent only once the profile model has loaded.
                paramObjects[SESSION_NUMBER] = userProfile.SessionModels.Count.ToString();
            }
            paramObjects[DEVICE_MODEL] = SystemInfo.deviceModel;
            paramObjects[PLATFORM] = "unknown";
            // The second assignment wins, so every event carries "android".
            paramObjects[PLATFORM] = "android";
            if (fpsTracker.AverageFps > 0)
            {
                paramObjects[AVERAGE_FPS] = fpsTracker.AverageFps.ToString();
            }
        }

        public override void TrackPurchase(Dictionary<string, string> parameters)
        {
            AddMoreParameters(parameters);
            // Purchases skip forbiddenEvents and the device parameters, and are always stored
            // under the name "purchase".
            storage.StoreEvent(new Event("purchase", TimeUtils.GetUnixTimeStamp(), parameters));
        }
    }
}
