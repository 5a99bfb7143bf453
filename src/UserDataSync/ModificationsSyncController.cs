/*
 * Syncs locally stored user-data modifications with a server in both directions. Sending loops:
 * SendToServer asks storage for stored modifications, each batch is posted, a successful post
 * deletes it from storage, and the deletion callback asks storage again until nothing is left. A
 * send failure ends the loop and reports false. isSending blocks overlapping sends, and a
 * coroutine started in the constructor sends again whenever the sync interval has passed since the
 * last send. Receiving sends the latest applied id for each device, turns the answer into
 * modifications plus new per-device maximum ids, and hands them over once server sync is allowed;
 * only one get runs at a time.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;

using Assets.Modules.utils.singletone;
using Assets.modules.ServerApi;
using Assets.modules.utils;
using Assets.modules.utils.Json;
using Assets.modules.Toast;

using Assets.Modules.utils;

using UnityEngine;

namespace UserDataSync
{
    public class ModificationsSyncController
    {
        ModificationsStorage storage;
        ModificationsSyncServerApi serverApi;

        /// <summary>
        /// Tags outgoing modifications, and it is the one device whose applied id ResetOthersMaxIDs
        /// keeps.
        /// </summary>
        string deviceID;

        /// <summary>
        /// Set by SendToServer and cleared only when storage returns nothing or a send fails;
        /// deletions in between leave it set.
        /// </summary>
        bool isSending;

        /// <summary>
        /// Starts at 0, so the first timed send happens once realtimeSinceStartup reaches the
        /// interval.
        /// </summary>
        float lastSendTimestamp;

        Action<List<UDModification>, Dictionary<string, int>> successGetFromServerCalback;
        Action failedGetFromServerCallback;
        /// <summary>
        /// Storage ids of the batch now being posted; they are deleted from storage when the post
        /// succeeds.
        /// </summary>
        List<int> sendingModificationsIDs = new List<int>();

        /// <summary>
        /// -1 means no warning toast is showing.
        /// </summary>
        int syncWarningToastID = -1;

        AbstractGEUserDataManager UDManager
        {
            get
            {
                AbstractGEManager manager = (AbstractGEManager)ComponentProvider.GetProviderComponent(typeof(AbstractGEManager));

                return manager.getUserDataManager();
            }
        }

        OperationAllowanceContainer OperationAllowanceContainer
        {
            get
            {
                return ComponentProvider.GetProviderComponent(typeof(OperationAllowanceContainer)) as OperationAllowanceContainer;
            }
        }

        public ModificationsSyncController()
        {
            deviceID = DeviceIDHelper.Get();

            // Storage reports through these callbacks rather than return values, so reads and
            // deletes continue in OnStoredModificationsGot and OnModificationsDeleted.
            storage = new ModificationsStorage(deviceID, OnStoredModificationsGot, OnModificationsDeleted);

            serverApi = (ComponentProvider.GetProviderComponent(typeof(BaseServerApiManager)) as BaseServerApiManager).GetServerApi(typeof(ModificationsSyncServerApi)) as ModificationsSyncServerApi;

            CoroutineRunner.ImmortalInstance.StartCoroutine(TimedSyncCoroutine());
        }

        public void StoreModification(UDModification modification)
        {
            storage.StoreModification(modification);
        }

        public void StoreModifications(List<UDModification> modifications)
        {
            storage.StoreModifications(modifications);
        }

        /// <summary>
        /// Keeps this device's applied id and sets every other device's id to 0, so the next get
        /// reports 0 for those devices. Example: {this: 12, other: 40} becomes {this: 12, other:
        /// 0}.
        /// </summary>
        public void ResetOthersMaxIDs()
        {
            var currentIDs = storage.GetLastestAppliedIDs();

            var newIDs = new Dictionary<string, int>();

            foreach (var item in currentIDs)
            {
                var newID = item.Value;

                if (item.Key != deviceID)
                    newID = 0;

                newIDs[item.Key] = newID;
            }

            storage.SetLatestAppliedIDs(newIDs);
        }

        public void SendToServer()
        {
            // A send already in progress ignores the call, and the started event fires only for
            // sends that actually begin.
            if (isSending) return;

            if (ModificationsSyncStarted != null)
                ModificationsSyncStarted();

            isSending = true;

            // Manual sends also move the timestamp, which pushes the next timed send back.
            lastSendTimestamp = Time.realtimeSinceStartup;

            storage.GetStoredModifications();
        }

        public void GetFromServer(Action<List<UDModification>, Dictionary<string, int>> successCalback, Action failCallback)
        {
            // The success callback doubles as the in-flight flag; while a get is pending, further
            // calls and their callbacks are dropped.
            if (successGetFromServerCalback != null) return;

            successGetFromServerCalback = successCalback;
            failedGetFromServerCallback = failCallback;

            GetModificationsFromServer(storage.GetLastestAppliedIDs());
        }

        public void UpdateMaxAppliedIDs(Dictionary<string, int> newMaxIDs)
        {
            storage.SetLatestAppliedIDs(newMaxIDs);
        }

        public event Action ModificationsSyncStarted;
        public event Action<bool> ModificationsSyncCompleted;



        public void ShowSyncWarning(string overrideMessage)
        {
            if (syncWarningToastID != -1)
                Toast.StopLog(syncWarningToastID);

            // Any earlier warning is stopped first, and the infinite duration keeps this one up
            // until StopSyncWarning.
            syncWarningToastID = Toast.Log(string.IsNullOrEmpty(overrideMessage) ? "Loading your progress, please stand by" : overrideMessage, Toast.LogLevel.Warning, float.PositiveInfinity);
        }

        public void StopSyncWarning()
        {
            if (syncWarningToastID == -1) return;

            Toast.StopLog(syncWarningToastID);

            syncWarningToastID = -1;
        }

        /// <summary>
        /// Waits one frame, then loops for the life of the runner. If the interval were 60 and the
        /// last send was at 100s, a check at 130s would wait 30s.
        /// </summary>
        IEnumerator TimedSyncCoroutine()
        {
            yield return null;
            while (true)
            {
                if (Time.realtimeSinceStartup - lastSendTimestamp >= ModificationsSyncConstants.TIMED_SYNC_INTERVAL)
                {
                    // When a send is already running, this call does nothing and the timestamp
                    // stays old, but the coroutine still waits a full interval.
                    SendToServer();

                    yield return new WaitForSecondsRealtime(ModificationsSyncConstants.TIMED_SYNC_INTERVAL);
                } else
                {
                    yield return new WaitForSecondsRealtime(ModificationsSyncConstants.TIMED_SYNC_INTERVAL - (Time.realtimeSinceStartup - lastSendTimestamp));
                }
            }
        }

        #region send methods

        void OnStoredModificationsGot(ModificationInfo[] modsFromStorage)
        {
            //NOTE: if there are no modifications to send to the server, stop sync here
            if (modsFromStorage.Length == 0)
            {
                isSending = false;
                
                if (ModificationsSyncCompleted != null)
                    ModificationsSyncCompleted(true);

                return;
            }

            SendModifications(modsFromStorage);
        }

        void SendModifications(ModificationInfo[] modsForSync)
        {
            // Refilled from scratch so that only the ids in this batch are deleted on success.
            sendingModificationsIDs.Clear();

            var json = new JSONArray();

            for (int i = 0; i < modsForSync.Length; i++)
            {
                json.Add(modsForSync[i].ToJson(deviceID));

                sendingModificationsIDs.Add(modsForSync[i].id);
            }

            serverApi.SendModificationsToServer(json.ToString(), OnSendRequestSuccess, OnSendRequestFailure);
        }

        void OnSendRequestSuccess(JSONNode answer)
        {
            // Deleting leads to OnModificationsDeleted, which reads storage again and keeps the
            // loop going with isSending still set.
            storage.DeleteModificationsFromStorage(sendingModificationsIDs);
        }

        void OnSendRequestFailure(ServerApiError error)
        {
            // The batch stays in storage and is sent again by the next SendToServer.
            sendingModificationsIDs.Clear();

            isSending = false;

            if (ModificationsSyncCompleted != null)
                ModificationsSyncCompleted(false);
        }

        /// <summary>
        /// Re-reading storage either sends the next batch or, if storage is empty, completes the
        /// sync with true.
        /// </summary>
        void OnModificationsDeleted(List<int> deletedIDs)
        {
            sendingModificationsIDs.Clear();
            
            storage.GetStoredModifications();
        }

        #endregion

        #region get methods

        /// <summary>
        /// Posts a JSON array of {device_id, last_modification} pairs, with each id written as a
        /// string.
        /// </summary>
        void GetModificationsFromServer(Dictionary<string, int> latestAppliedIDs)
        {
            JSONArray json = new JSONArray();
            foreach (var item in latestAppliedIDs)
            {
                var itemJson = new JSONClass();

                itemJson.Add("device_id", item.Key);
                itemJson.Add("last_modification", item.Value.ToString());

                json.Add(itemJson);
            }

            // An exception thrown while starting the request goes down the same path as a failed
            // request.
            try
            {
                DebugConsole.Log("Geting modifications from server");
                serverApi.GetModificationsFromServer(json.ToString(), OnGetRequestSuccess, OnGetRequestFailure);
            } catch (Exception ex)
            {
                OnGetRequestFailure(new ServerApiError(ex.GetType().ToString(), ex.ToString()));
            }
        }

        void OnGetRequestSuccess(JSONNode answer)
        {
            DebugConsole.Log("Trying to apply received modifications: \n\n" + answer.ToString());

            ApplyReceivedModifications(ModificationInfo.FromJSON(answer));
        }

        void OnGetRequestFailure(ServerApiError error)
        {
            DebugConsole.Log("Failed to get modifications from server " + error, LogType.Error);

            // A failed request reaches the success callback with null lists, the same way an empty
            // answer does.
            DoReceivedModificationsCallback(null, null);
        }

        void ApplyReceivedModifications(ModificationInfo[] receivedModifications)
        {
            if (receivedModifications == null)
            {
                DoReceivedModificationsCallback(null, null);

                return;
            }

            if (receivedModifications.Length == 0)
            {
                DoReceivedModificationsCallback(null, null);

                return;
            }

            var modificationsList = new List<UDModification>(receivedModifications.Length);

            var newMaxIDs = new Dictionary<string, int>();

            // Modifications that fail to convert are logged and skipped, and they don't raise
            // their device's maximum id.
            for (int i = 0; i < receivedModifications.Length; i++)
            {
                var mod = receivedModifications[i].ToUDModification();

                if (mod == null)
                {
                    DebugConsole.Log("Bad modification: " + receivedModifications[i], LogType.Error);

                    continue;
                }

                // Keeps the highest id per device: ids 3, 7 and 5 from one device leave 7.
                if (!newMaxIDs.ContainsKey(receivedModifications[i].device_id) || receivedModifications[i].id > newMaxIDs[receivedModifications[i].device_id])
                {
                    newMaxIDs[receivedModifications[i].device_id] = receivedModifications[i].id;
                }

                modificationsList.Add(mod);
            }

            DoReceivedModificationsCallback(modificationsList, newMaxIDs);
        }

        void DoReceivedModificationsCallback(List<UDModification> modifications, Dictionary<string, int> newMaxIDs)
        {
            CoroutineRunner.ImmortalInstance.RunCoroutine(WaitAndDoCallback(modifications, newMaxIDs));
        }

        /// <summary>
        /// Waits frame by frame until server sync is allowed; if no allowance container exists, it
        /// doesn't wait.
        /// </summary>
        IEnumerator WaitAndDoCallback(List<UDModification> modifications, Dictionary<string, int> newMaxIDs)
        {
            var allowanceContainer = OperationAllowanceContainer;

            while (allowanceContainer != null && !allowanceContainer.IsServerSyncAllowed)
            {
                yield return null;
            }

            // The field is cleared before the call, so the callback itself can start a new
            // GetFromServer.
            var localCallback = successGetFromServerCalback;

            successGetFromServerCalback = null;

            localCallback(modifications, newMaxIDs);
        }

        /// <summary>
        /// Clears the field before invoking, the same pattern as the success callback.
        /// </summary>
        void DoFailCallback()
        {
            var localCallback = failedGetFromServerCallback;

            failedGetFromServerCallback = null;

            if (localCallback != null)
                localCallback();
        }

        #endregion
    }
}
