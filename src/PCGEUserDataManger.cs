/*
 * Customizes the inherited user data manager for this game. It supplies the active boost names and
 * a per-boost unlock table, and adjusts resource values locally through modifications flagged
 * doNotSync. It also implements a reset of local progress: the reset waits for any server sync to
 * finish, fetches server modifications, then resets quest, conversation, iso, offer and "rum"
 * resource user data and saves the models. Only after that save reports back does it apply the
 * server modifications, raise UserDataResetted and hand over to the base sync; a failed fetch
 * restarts the whole reset.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Modules.utils;
using Assets.scripts.moduleImplementations.GEManagerImpl.geModelManager.models;
using Assets.scripts.moduleImplementations.GEManagerImpl.geUserDataManager;
using Sales;

public class PCGEUserDataManger : QUAVATRAUserDataManger
{
    /// <summary>
    /// Filled once by the static constructor and shared by every instance through
    /// SkillUnlockingMap.
    /// </summary>
    private static Dictionary<string, int> PCGESkillUnlockingMap;

    public event Action UserDataResetted;
    /// <summary>
    /// State carried across the asynchronous fetch and save; each new reset overwrites it.
    /// </summary>
    private Action resetCallback;
    private List<UDModification> modificationsFromServerForReset;
    private Dictionary<string, int> newMaxIDsForReset;
    /// <summary>
    /// Unique token for this manager's reset save, so ProceedWithReset can ignore saves started by
    /// other requests.
    /// </summary>
    private object resetRequestId = new object();


	protected override string[] ActiveBoosts
	{
		get
		{
			// Built on first read and cached in the inherited field; all six names are also keys
			// of the unlock table.
			if(cachedActiveBoosts == null)
			{
				cachedActiveBoosts = new string[] {
					"boostHammer",
					"boostBailer",
					"boostColorBomb",
					"boostCannonHor",
					"boostSwapElements",
					"boostGun"
				};
			}
			return cachedActiveBoosts;
		}
	}
	

    protected override Dictionary<string, int> SkillUnlockingMap
    {
        get { return PCGESkillUnlockingMap;}
    }

    protected override void OnUserDataManagerLoaded(object sender, GEUserDataManagerLoadingEventArgs eArgs)
    {
        // Only a completed load patches the "life" resource, setting incremental_max to 5 and max
        // to 6; the base handler runs in every case afterwards.
        if (eArgs.state == GEUserDataManagerLoadingEventArgs.LoadingState.complete)
        {
            string rumResourceName = "life";
            ResourceModel rumResourceModel = geModelManager.getModelByName(typeof (ResourceModel), rumResourceName) as ResourceModel;
            if (rumResourceModel != null)
            {
                List<UDModification> modificationList = new List<UDModification>()
                {
                    UDModification.createUDModification(typeof(ResourceModel), rumResourceModel.Id, "incremental_max", 5),
                    UDModification.createUDModification(typeof(ResourceModel), rumResourceModel.Id, "max", 6)
                };

                for (int i = 0; i < modificationList.Count; i++)
                {
                    modificationList[i].doNotSync = true;
                }

                applayUDModifications(modificationList, true, false);
            }
        }
        base.OnUserDataManagerLoaded(sender, eArgs);
    }

    protected override void ApplySomePatches()
    {
        // Every patch below needs the rum resource, so nothing is applied without it.
        if (geModelManager.RumResource == null) return;

        // Each restore setting above zero gets a modification carrying its negated value; a
        // RestorePeriod of 300, for example, is passed as -300.
        if (geModelManager.RumResource.ResourceUserData.RestorePeriod > 0)
        {
            UDModification udm = UDModification.createUDModification(typeof (ResourceModel),
                geModelManager.RumResource.Id, "increment_seconds", 0, -geModelManager.RumResource.ResourceUserData.RestorePeriod);
            udm.doNotSync = true;
            applayUDModification(udm, true, false);
        }

        if (geModelManager.RumResource.ResourceUserData.RestoreDeltaValue > 0)
        {
            UDModification udm = UDModification.createUDModification(typeof(ResourceModel),
                geModelManager.RumResource.Id, "increment", 0, -geModelManager.RumResource.ResourceUserData.RestoreDeltaValue);
            udm.doNotSync = true;
            applayUDModification(udm, true, false);
        }

        ResourceModel rumModel = geModelManager.RumResource;
        // (int)2e9 is 2,000,000,000, which still fits below int.MaxValue of 2,147,483,647.
        UDModification modification = UDModification.createUDModification(typeof (ResourceModel), rumModel.Id, "max", (int) 2e9);
        modification.doNotSync = true;
        applayUDModification(modification, true, false);
    }
    public void ResetUnmergableLocalProgress(Action callback)
    {
        // The reset runs on the immortal coroutine runner rather than on this object.
        CoroutineRunner.ImmortalInstance.StartCoroutine(DoResetUnmergableLocalProgress(callback));
    }

    private IEnumerator DoResetUnmergableLocalProgress(Action callback)
    {
        // Waits for any sync already running, then sets the flag so that no other sync starts
        // during the reset.
        while (isServerSyncInProgress)
        {
            yield return null;
        }
        resetCallback = callback;
        isServerSyncInProgress = true;
        syncController.ResetOthersMaxIDs();
        syncController.GetFromServer(OnResetModificationsReceived, OnResetModificationGetFail);
    }

    private void OnResetModificationGetFail()
    {
        isServerSyncInProgress = false;
        // A failed fetch clears the flag and starts the reset over with the stored callback; this
        // code sets no retry limit.
        CoroutineRunner.ImmortalInstance.StartCoroutine(DoResetUnmergableLocalProgress(resetCallback));
    }

    private void OnResetModificationsReceived(List<UDModification> modificationsFromServer, Dictionary<string, int> newMaxIDs)
    {
        // The same reset is applied to every quest, conversation, iso and offer model and to
        // resource models named "rum"; only user data that reports a change is marked for saving.
        List<GEModel> questModels = geModelManager.getModels(typeof(QuestModel));

        foreach (QuestModel model in questModels)
        {
            model.UserData.Reset();

            if(model.UserData.IsChanged)
                MarkAsChanged(model.UserData);
        }

        List<GEModel> conversationModels = geModelManager.getModels(typeof(ConversationModel));

        foreach (ConversationModel model in conversationModels)
        {
            model.UserData.Reset();

            if(model.UserData.IsChanged)
                MarkAsChanged(model.UserData);
        }

        List<GEModel> isoModels = geModelManager.getModels(typeof(IsoModel));

        foreach (IsoModel model in isoModels)
        {
            model.UserData.Reset();

            if(model.UserData.IsChanged)
                MarkAsChanged(model.UserData);
        }

        List<GEModel> offerModels = geModelManager.getModels(typeof(OfferModel));

        foreach (OfferModel model in offerModels)
        {
            model.UserData.Reset();

            if(model.UserData.IsChanged)
                MarkAsChanged(model.UserData);
        }

        List<GEModel> rumModels = geModelManager.getModels(typeof(ResourceModel));

        foreach (ResourceModel model in rumModels)
        {
            if(model.name == "rum") 
            {
                model.UserData.Reset();

                if(model.UserData.IsChanged)
                    MarkAsChanged(model.UserData);
            }
        }

        // The server results are kept in fields because they are applied only after the
        // asynchronous save finishes.
        newMaxIDsForReset = newMaxIDs;
        modificationsFromServerForReset = modificationsFromServer;
        // The handler is attached before the save begins, so a save that completes immediately is
        // still caught.
        _localModelProvider.OnModelsSavingComplete += ProceedWithReset;
        _localModelProvider.BeginSaveModels(PrepareModelsForSync(), resetRequestId);
    }

    private void ProceedWithReset(object sender, ModelProvider_ModelsSavingEventArgs e)
    {
        // Saves from other requests raise this event too; only the one tagged with resetRequestId
        // continues the reset.
        if (e.requestId != resetRequestId)
        {
            return;
        }

        AbstractModelProvider modelProvider = (AbstractModelProvider) sender;
        // Detaching here makes the reset proceed only once per save.
        modelProvider.OnModelsSavingComplete -= ProceedWithReset;

        // Server modifications are applied only after the reset local state is saved, and then the
        // new max IDs replace the current ones.
        applayUDModifications(modificationsFromServerForReset, false, true);
        newMaxIDs = newMaxIDsForReset;

        // The caller's callback runs before the UserDataResetted event, and the base sync follows
        // both.
        if (resetCallback != null)
            resetCallback();

        if (UserDataResetted != null)
            UserDataResetted();

        BaseOnSyncModificationsFromServer(PrepareModelsForSync());
    }

	/// <summary>
	/// Runs once, before the class is first used. When DebugModel.UnlockBoosters is set every value
	/// is 0; otherwise each boost takes the number shown.
	/// </summary>
	static PCGEUserDataManger()
    {
        PCGESkillUnlockingMap =new Dictionary<string, int>();
		PCGESkillUnlockingMap.Add("boostHammer", DebugModel.UnlockBoosters ? 0 : 6);
		PCGESkillUnlockingMap.Add("boostScrew", DebugModel.UnlockBoosters ? 0 : 14);
		PCGESkillUnlockingMap.Add("boostBailer", DebugModel.UnlockBoosters ? 0 : 14);
		PCGESkillUnlockingMap.Add("boostColorBomb", DebugModel.UnlockBoosters ? 0 : 17);
		PCGESkillUnlockingMap.Add("boostCannonHor", DebugModel.UnlockBoosters ? 0 : 10);
		PCGESkillUnlockingMap.Add("boostSwapElements", DebugModel.UnlockBoosters ? 0 : 24);
		PCGESkillUnlockingMap.Add("boostGun", DebugModel.UnlockBoosters ? 0 : 26);
		PCGESkillUnlockingMap.Add("boostRndColorBomb", DebugModel.UnlockBoosters ? 0 : 0);
		PCGESkillUnlockingMap.Add("boostWave", DebugModel.UnlockBoosters ? 0 : 0);
		PCGESkillUnlockingMap.Add("additionalMoves", DebugModel.UnlockBoosters ? 0 : 0);
		PCGESkillUnlockingMap.Add("additionalBombs", DebugModel.UnlockBoosters ? 0 : 0);
		PCGESkillUnlockingMap.Add("additionalSeconds", DebugModel.UnlockBoosters ? 0 : 0);
		PCGESkillUnlockingMap.Add("horn", DebugModel.UnlockBoosters ? 0 : 16);
		PCGESkillUnlockingMap.Add("amuletMoves", DebugModel.UnlockBoosters ? 0 : 11);
		PCGESkillUnlockingMap.Add("amuletBomb", DebugModel.UnlockBoosters ? 0 : 21);
    }
}
