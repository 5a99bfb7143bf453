/*
 * Moves the signed-in user into a focus group chosen by the server, a forced build setting or
 * SwitchFocusGroup. A successful login reads the current and next group ids, and a coroutine waits
 * for the profile and APIs and then decides whether the move is allowed. If the products group
 * changes, the products are downloaded, parsed in a hard task and merged into the model manager
 * under a lock. The models are then saved, and the profile is saved and reported to the server.
 * Each outcome handled here ends by setting IsLoaded and invoking the constructor's callback.
 */
using System;
using System.Collections;
using Assets.modules.ServerApi;
using Assets.Modules.utils;
using Assets.modules.utils.Json;
using Assets.scripts.Controllers.UserProfileControllers;
using Assets.Modules.utils.singletone;

namespace FocusGroups {

    public class FocusGroupController
    {
        private BaseServerApiManager apiManager;
        private UserProfileController userProfile;
        /// <summary>
        /// May be null after construction; MoveUserToFocusGroup polls until it resolves.
        /// </summary>
        private CommonFocusGroupsServerApi fgApi;

        /// <summary>
        /// Assigned in OnFocusGroupReceived, then used by the hard task and the save callbacks.
        /// </summary>
        private AbstractGEModelManager modelManager;

        /// <summary>
        /// Raised only from UpdateUserFocusGroup, that is, only when the profile actually moves to
        /// the next group.
        /// </summary>
        public event Action FocusGroupChanged;

        /// <summary>
        /// False while a load or switch is in progress; SwitchFocusGroup ignores requests until it
        /// is true again.
        /// </summary>
        public bool IsLoaded;
        /// <summary>
        /// Invoked at the end of every handled load or switch, whether it succeeded or not.
        /// </summary>
        private Action OnFocusGroupLoadingFinished;

        /// <summary>
        /// Only subscribes to login events; no loading starts until a login result arrives.
        /// </summary>
        public FocusGroupController(Action callback)
        {
            apiManager = (BaseServerApiManager)ComponentProvider.GetProviderComponent(typeof(IServerApiManager));
            userProfile = (UserProfileController)ComponentProvider.GetProviderComponent(typeof(IUserProfileController));
            var auth = (IAuthorizationServerApi)apiManager.GetServerApi(typeof(IAuthorizationServerApi));
            auth.LoginSuccessCompletedEvent += OnAuthLoginSuccess;
            auth.LoginFailedCompletedEvent += OnAuthLoginFailed;
            fgApi = (CommonFocusGroupsServerApi)apiManager.GetServerApi(typeof(CommonFocusGroupsServerApi));
            OnFocusGroupLoadingFinished = callback;
            IsLoaded = false;
        }

        /// <summary>
        /// A failed login still completes loading, so anything waiting on the callback is released.
        /// </summary>
        private void OnAuthLoginFailed(IAuthorizationServerApi serverApi, ServerApiError error)
        {
            IsLoaded = true;
            OnFocusGroupLoadingFinished();
        }

        private string serverCurrentFocusGroup;
        /// <summary>
        /// Target group id kept as a string; int.Parse is applied to it when building the info.
        /// </summary>
        private string serverNextFocusGroup;
        private FocusGroupInfo serverNextFGInfo;

        /// <summary>
        /// Copies the five fields into a new instance, so reassigning fields on the result does not
        /// change serverNextFGInfo.
        /// </summary>
        public FocusGroupInfo ServerNextFGInfo 
        {
            get
            {
                if (serverNextFGInfo == null)
                {
                    return null;
                }
                return new FocusGroupInfo
                {
                    levelsAvailable = serverNextFGInfo.levelsAvailable,
                    levelsFocusGroup = serverNextFGInfo.levelsFocusGroup,
                    productsFocusGroup = serverNextFGInfo.productsFocusGroup,
                    questsFocusGroup = serverNextFGInfo.questsFocusGroup,
                    questStarsFocusGroup = serverNextFGInfo.questStarsFocusGroup,
                };
            }
        }

        /// <summary>
        /// Looked up on every access and may be null, in which case ProcessFocusGroupData does not
        /// wait for allowance.
        /// </summary>
        private OperationAllowanceContainer OperationAllowanceContainer
        {
            get
            {
                return ComponentProvider.GetProviderComponent(typeof(OperationAllowanceContainer)) as OperationAllowanceContainer;
            }
        }

        /// <summary>
        /// Zero unless the login answer has a rank; SaveFocusGroupParameters uses it to raise
        /// MaximalWonLevel.
        /// </summary>
        private int serverRank;
        private void OnAuthLoginSuccess(IAuthorizationServerApi serverApi, JSONNode answer)
        {
            if (answer["currentFocusGroup"] != null)
            {
                try
                {
                    serverCurrentFocusGroup = answer["currentFocusGroup"].ToString();
                    // A missing next group or the literal text "null" keeps the user in the
                    // current group. For example, current "3" with next null gives a target of
                    // "3", and FromJson is given "current" instead of "next".
                    if(answer["nextFocusGroup"] == null || answer["nextFocusGroup"].ToString() == "null")
                    {
                        serverNextFocusGroup = serverCurrentFocusGroup;
                        serverNextFGInfo = FocusGroupInfo.FromJson(answer, int.Parse(serverNextFocusGroup), "current");
                    }
                    else
                    {
                        serverNextFocusGroup = answer["nextFocusGroup"].ToString();
                        serverNextFGInfo = FocusGroupInfo.FromJson(answer, int.Parse(serverNextFocusGroup), "next");
                    }
                    if (answer["rank"] != null)
                    {
                        serverRank = answer["rank"].AsInt;
                    }

                    // Any forced id other than -1 overrides the server's choice; the info is
                    // cleared and refetched, and the move restarts from OnFGInfoLoaded.
                    if (CustomBuildSettings.Instance.forcedFocusGroupId != -1)
                    {
                        serverNextFocusGroup = CustomBuildSettings.Instance.forcedFocusGroupId.ToString();
                        serverNextFGInfo = null;
                        LoadFGInfo();
                        return;
                    }
                    CoroutineRunner.ImmortalInstance.StartCoroutine(MoveUserToFocusGroup());
                }
                catch (Exception)
                {
                    IsLoaded = true;
                    OnFocusGroupLoadingFinished();
                }
            }
            else
            {
                IsLoaded = true;
                OnFocusGroupLoadingFinished();
            }
        }

        public void SwitchFocusGroup(string nextFocusGroup)
        {
            // A switch requested during loading is dropped, not queued.
            if (!IsLoaded)
            {
                return;
            }
            IsLoaded = false;
            serverNextFocusGroup = nextFocusGroup;
            LoadFGInfo();
        }

        private void LoadFGInfo()
        {
            fgApi.GetFocusGroupInfo(serverNextFocusGroup, OnFGInfoLoaded, OnFGInfoLoadingFailed);
        }

        private void OnFGInfoLoadingFailed(ServerApiError obj)
        {
            IsLoaded = true;
            OnFocusGroupLoadingFinished();
        }

        private void OnFGInfoLoaded(JSONNode answer)
        {
            try
            {
                // Passes an empty section name, unlike the "current" or "next" used for the login
                // answer.
                serverNextFGInfo = FocusGroupInfo.FromJson(answer, int.Parse(serverNextFocusGroup), string.Empty);
                CoroutineRunner.ImmortalInstance.StartCoroutine(MoveUserToFocusGroup());
            }
            catch (Exception ex)
            {
                DebugConsole.Log(ex, false, null, UnityEngine.LogType.Exception);
                IsLoaded = true;
                OnFocusGroupLoadingFinished();
            }
        }

        private IEnumerator MoveUserToFocusGroup()
        {
            // Set again because this coroutine is also reached from the login path, where IsLoaded
            // was never cleared.
            IsLoaded = false;
            // The three loops each wait one frame per check, for the profile controller, the focus
            // group API and then a loaded profile model.
            while (userProfile == null)
            {
                yield return null;
                userProfile = (UserProfileController)ComponentProvider.GetProviderComponent(typeof(IUserProfileController));
            }
            while (fgApi == null)
            {
                yield return null;
                apiManager = (BaseServerApiManager)ComponentProvider.GetProviderComponent(typeof(IServerApiManager));
                if (apiManager != null)
                {
                    fgApi = (CommonFocusGroupsServerApi)apiManager.GetServerApi(typeof(CommonFocusGroupsServerApi));
                }
            }
            while(userProfile.UserProfile == null || userProfile.UserProfile.ModelLoaded == false)
            {
                yield return null;
            }

            bool fgMaxPassed = false;
            int maxId = CustomBuildSettings.Instance.maxFocusGroupId;
            // Passes only when the quests group is at or below the build's maximum; for example,
            // max 5 with a quests group of 7 blocks the move.
            if (serverNextFGInfo.questsFocusGroup <= maxId)
            {
                fgMaxPassed = true;
            }

            // Allowed when the quests group is unchanged or the profile explicitly permits a
            // quests group change.
            bool canSwitchQuests = serverNextFGInfo.questsFocusGroup == userProfile.UserProfile.FocusGroup.questsFocusGroup || userProfile.UserProfile.QuestFocusGroupChangeAllowed;
            ContinueMoveUserToFocusGroup(canSwitchQuests, fgMaxPassed);
        }

        private void ContinueMoveUserToFocusGroup(bool canSwitchQuests, bool fgMaxPassed)
        {
            // No move happens when the target equals the profile's id, a quests change is not
            // allowed, or the maximum is exceeded. In that case the server is told the profile's
            // own id, or, when the ids match, the parameters are saved again.
            if (serverNextFocusGroup == userProfile.UserProfile.FocusGroupId || !canSwitchQuests || !fgMaxPassed)
            {
                if (serverNextFocusGroup != userProfile.UserProfile.FocusGroupId)
                {
                    fgApi.UpdateUserFocusGroupId(userProfile.UserProfile.FocusGroupId, OnFGUpdateSuccess, OnFGUpdateFail);
                }
                else
                {
                    SaveFocusGroupParameters();
                    fgApi.UpdateUserFocusGroupId(serverNextFocusGroup, OnFGUpdateSuccess, OnFGUpdateFail);
                }
                // Finishes without waiting for the server update, whose callbacks do nothing.
                IsLoaded = true;
                OnFocusGroupLoadingFinished();
                return;
            }
            ProcessFocusGroupShift();
        }

        private void ProcessFocusGroupShift()
        {
            // With an unchanged products group, no download is needed. Otherwise the profile is
            // saved first, so it already points at the new group while the products load.
            if (serverNextFGInfo.productsFocusGroup == userProfile.UserProfile.FocusGroup.productsFocusGroup)
            {
                UpdateUserFocusGroup();
            }
            else
            {
                SaveFocusGroupParameters();
                fgApi.GetFocusGroupProducts(serverNextFocusGroup, OnFocusGroupReceived, OnError);
                
            }
        }

        private void OnError(ServerApiError obj)
        {
            IsLoaded = true;
            OnFocusGroupLoadingFinished();
        }

        private void OnFocusGroupReceived(JSONNode data)
        {
            // A response without products is treated as an error: loading finishes without
            // FocusGroupChanged, although the profile was already saved.
            if (data["products"] == null)
            {
                OnError(null);
                return;
            }
            var gemManager = (AbstractGEManager)ComponentProvider.GetProviderComponent(typeof(AbstractGEManager));
            modelManager = gemManager.getModelManager();
            CoroutineRunner.ImmortalInstance.StartCoroutine(WaitForGEM(modelManager, data));
        }

        IEnumerator WaitForGEM(AbstractGEModelManager modelManager, JSONNode data)
        {
            while (!modelManager.IsLoaded) {
                yield return null;
            }

            // Runs only after the model manager has loaded; OnFinished receives
            // ProcessFocusGroupData's return value.
            HardTaskManager.runHardTask(ProcessFocusGroupData, OnFinished, data); 
        }

        void OnFinished(object obj)
        {
            // ProcessFocusGroupData always returns true here; the false branch skips saving and
            // still updates the profile.
            bool result = (bool)obj;
            if (result)
            {
                modelManager.OnModelsSavingComplete += OnModelsSavingComplete;
                modelManager.SaveModels();
            }
            else
            {
                UpdateUserFocusGroup();
            }
            DebugConsole.Log("Finished updating focus group data, result: " + result);
        }

        object ProcessFocusGroupData(object arg)
        {
            var data = arg as JSONNode;
            var jsonStrategy = new GEModelJsonModelProviderStrategy();
            var products = jsonStrategy.LoadModels(typeof(ProductModel), data["products"]);
            var modificationsJson = new JSONArray();
            var productModificationsLinks = new JSONArray();
            var productIngameModificationsLinks = new JSONArray();
            var productPrices = new JSONArray();
            // Both modification lists feed one shared array, while their link nodes go to separate
            // arrays. For example, a product with 2 modifications and 1 in-game price modification
            // adds 3 to modificationsJson, 2 to productModificationsLinks and 1 to
            // productIngameModificationsLinks.
            foreach (JSONNode product in data["products"].Childs)
            {
                if(product["modifications"] != null)
                {
                    foreach (JSONNode modification in product["modifications"].Childs)
                    {
                        modificationsJson.Add(modification);
                        productModificationsLinks.Add(modification["product_modification"]);
                    }
                }
                if (product["ingamePriceModifications"] != null)
                {
                    foreach (JSONNode modification in product["ingamePriceModifications"].Childs)
                    {
                        modificationsJson.Add(modification);
                        productIngameModificationsLinks.Add(modification["ingame_price_modification"]);
                    }
                }
                if(product["productPrices"] != null)
                {
                    foreach(JSONNode price in product["productPrices"].Childs)
                    {
                        productPrices.Add(price);
                    }
                }
            }
            var modificationJsonStrategy = new UDModification_Json_ModelProviderStrategy();
            var modifications = modificationJsonStrategy.LoadModels(typeof(UDModification), modificationsJson);
            var pricesModels = jsonStrategy.LoadModels(typeof(ProductPriceModel), productPrices);
            var productModificationsLinkModels = jsonStrategy.LoadModels(typeof(ProductModificationLinkModel), productModificationsLinks);
            var productIngameCurrencyLinkModels = jsonStrategy.LoadModels(typeof(ProductInGameCurrencyLinkModel), productIngameModificationsLinks);
            DebugConsole.Log("FG controller: Loaded " + products.Count + " products, and " + modifications.Count + " modifications");
            var allowanceContainer = OperationAllowanceContainer;
            // Blocks the thread running the task, checking once per second, until product updates
            // are allowed.
            while(allowanceContainer != null && !allowanceContainer.IsProductsUpdateAllowed)
            {
                System.Threading.Thread.Sleep(1000);
            }
            
            try
            {
                // The lock covers every update, and finally releases it even if one throws. Links,
                // prices and modifications are added before products by name, and LinkModels runs
                // last.
                modelManager.LockModels();
                modelManager.AddOrUpdateModels(typeof(ProductModificationLinkModel), productModificationsLinkModels);
                modelManager.AddOrUpdateModels(typeof(ProductInGameCurrencyLinkModel), productIngameCurrencyLinkModels);
                modelManager.AddOrUpdateModels(typeof(ProductPriceModel), pricesModels);
                modelManager.AddOrUpdateModels(typeof(UDModification), modifications);

                modelManager.AddOrUpdateModelsByName(typeof(ProductModel), products);
                modelManager.LinkModels();
            }
            finally
            {
                modelManager.UnlockModels();
            }

            return true;
        }

        private void OnModelsSavingComplete(bool result)
        {
            // Unsubscribes first, so this handler reacts to this save only.
            modelManager.OnModelsSavingComplete -= OnModelsSavingComplete;
            if (result)
            {
                UpdateUserFocusGroup();
            }
            else
            {
                // A failed save finishes loading without raising FocusGroupChanged.
                IsLoaded = true;
                OnFocusGroupLoadingFinished();
            }
        }

        /// <summary>
        /// Copies the next info and id into the profile, saves it and reports the id to the server.
        /// MaximalWonLevel is raised to the server rank if lower, for example 12 becomes 15 for
        /// rank 15. On the product path this runs twice, in ProcessFocusGroupShift and in
        /// UpdateUserFocusGroup.
        /// </summary>
        private void SaveFocusGroupParameters()
        {
            userProfile.UserProfile.FocusGroup = serverNextFGInfo;
            userProfile.UserProfile.FocusGroupId = serverNextFocusGroup;
            if (userProfile.UserProfile.MaximalWonLevel < serverRank)
            {
                userProfile.UserProfile.MaximalWonLevel = serverRank;
            }
            userProfile.UserProfile.SaveUserProfile();
            fgApi.UpdateUserFocusGroupId(serverNextFocusGroup, OnFGUpdateSuccess, OnFGUpdateFail);
        }

        private void UpdateUserFocusGroup()
        {
            SaveFocusGroupParameters();
            // Set before the event and callback, so their handlers can already call
            // SwitchFocusGroup.
            IsLoaded = true;
            if (FocusGroupChanged != null)
            {
                FocusGroupChanged();
            }
            OnFocusGroupLoadingFinished();
        }

        /// <summary>
        /// Server responses to the id update are ignored in both cases.
        /// </summary>
        private void OnFGUpdateFail(ServerApiError obj)
        {
        }

        private void OnFGUpdateSuccess(JSONNode obj)
        {
        }
    }
}
