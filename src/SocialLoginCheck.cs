/*
 * Gives a one-time gold reward for the first social login. Until the SocialFirstLogin preference
 * exists, it shows a label and listens for completed session operations. The first successful one
 * stores the key, adds the prize to the gold resource and reports the gained amount as a resource
 * event. Once the key exists, each handler returns early and the label stays hidden.
 */
using UnityEngine;
using UniversalAnalytics;
using UnityUtils.GameEventModule;
using GEM;
using ComponentProvider = Assets.Modules.utils.singletone.ComponentProvider;
using Assets.scripts.moduleImplementations.GEManagerImpl.geUserDataManager;
using Assets.scripts.moduleImplementations.GEManagerImpl.geModelManager.models;
using System.Collections.Generic;
using System;

public class SocialLoginCheck : MonoBehaviour
{
	[SerializeField] private GameObject _showLabel;
	[SerializeField] private int _prize = 5;

	public const string _prefStr = "SocialFirstLogin";
	private ModulesController _modulesController;

	private void Awake()
	{
		if (PlayerPrefs.HasKey(_prefStr))
		{
			return;
		}

		_modulesController = ComponentProvider.GetProviderComponent(typeof(ModulesController)) as ModulesController;
		if (_modulesController == null)
		{
			return;
		}

		_modulesController.SessionOperationCompleted += Login;
	}

	private void Start()
	{
		_showLabel.SetActive(false);

		if (PlayerPrefs.HasKey(_prefStr))
		{
			return;
		}

		_showLabel.SetActive(true);
	}

	private void OnDestroy()
	{
		if (PlayerPrefs.HasKey(_prefStr) || _modulesController == null)
		{
			return;
		}

		_modulesController.SessionOperationCompleted -= Login;
	}

	private void Login(bool isLogin)
	{
		// A failed login or an already granted reward does nothing. The key is written and saved
		// before granting, so the reward is given once.
		if (PlayerPrefs.HasKey(_prefStr) || !isLogin)
		{
            return;
		}

        PlayerPrefs.SetInt(_prefStr, 1);
        PlayerPrefs.Save();

        GetGold();
        _showLabel.SetActive(false);
    }

    private void GetGold()
    {
        string resName = "gold";
        int prize = _prize;

        AbstractGEManager geManager = (AbstractGEManager)ComponentProvider.GetProviderComponent(typeof(AbstractGEManager));
        CommonGEModelManager modelManager = (CommonGEModelManager)geManager.getModelManager();
        QUAVATRAUserDataManger userManager = (QUAVATRAUserDataManger)geManager.getUserDataManager();

        ResourceModel resModel = modelManager.getModelByName(typeof(ResourceModel), resName) as ResourceModel;

        List<UDModification> modify = resModel.ResourceUserData.CreateModificationByValue(prize, false);
        // The event reports the change in value, not _prize itself; for example, 20 before and 25
        // after sends 5.
        int prevVal = resModel.ResourceUserData.Value;

        userManager.applayUDModifications(modify, true, false, false);
        SendResourceEvent(resName, resModel.ResourceUserData.Value - prevVal);
    }

    private void SendResourceEvent(string resourceName, int amount)
	{
		GameEventManager gameEventManager = (GameEventManager)ComponentProvider.GetProviderComponent(typeof(GameEventManager));
        GameEventsArgs gEventArgs = new GameEventsArgs(null);

        gEventArgs.SetArg("Type", "ResourceEvent");
        gEventArgs.SetArg("flowType", "source");
        gEventArgs.SetArg("amount", amount);
        gEventArgs.SetArg("resourceCurrency", resourceName);
		gEventArgs.SetArg("itemId", GameAnalyticsConstants.BusinessEvents.GetCurrentCart());
		gEventArgs.SetArg("itemType", "socialLoginReward");
        gameEventManager.Notify(gameEventManager.RegisterGameEvent("SocialLoginReward"), gEventArgs);
	}
}
