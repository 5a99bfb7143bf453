using System;
using System.Collections.Generic;
using Assets.Scripts.Controllers.UserProfileControllers.Migrations;
using Assets.Scripts.GEManagerImpl.geModelManager.models;
using DeepLinks;
using Assets.scripts.moduleImplementations.GEManagerImpl.geUserDataManager;
using Controllers;
using GEM;
using Sales;
using SomeCommonMigrations = Assets.Scripts.Controllers.UserProfileControllers.Migrations.MigrationConditionAction.SomeCommonMigrations;

/// <summary>
/// The game's GEManager, found by the loader as BaseGEManager: game models come from gems.txt
/// together with quests, dialogues, iso objects, offers, deep links and persistent prefs, each
/// from its own provider; user data is kept by PCGEUserDataManger.
/// </summary>
public class PCGEManager : CommonGEManager
{
	protected override AbstractGEModelManager CreateModelManager()
	{
		return new CatsGEModelManager();
	}

	protected override QUAVATRAUserDataManger CreateUserDataManager()
	{
		return new PCGEUserDataManger();
	}

	/// <summary>
	/// Every type of GEModulesFactory.ALL_MODEL_TYPE_NAMES needs a provider here, because the
	/// composite provider throws on a type it has none for.
	/// </summary>
	protected override AbstractModelProvider CreateAllModelProvider()
	{
		// The composite hands every provider each save; gems.txt is written only when game models are saved.
		BaseModelProvider gems = (BaseModelProvider)base.CreateAllModelProvider();
		AbstractModelProvider gemsProvider = new SaveFiltratingModelProvider(gems.storageDriver, gems.strategyWrapper, new List<Type>());
		AbstractModelProvider deeplinksAndPrefsProvider = GEModulesFactory.CreateDeeplinksAndPrefsModelProvider();

		Dictionary<Type, AbstractModelProvider> providers = new Dictionary<Type, AbstractModelProvider>();
		foreach (string typeName in GEModulesFactory.MODEL_TYPE_NAMES)
		{
			providers.Add(Type.GetType(typeName), gemsProvider);
		}
		providers.Add(typeof(ConversationModel), GEModulesFactory.CreateConversationModelsProvider());
		providers.Add(typeof(QuestModel), GEModulesFactory.CreateQuestsDialogueDBModelsProvider());
		providers.Add(typeof(Transition), GEModulesFactory.CreateTransitionModelsProvider());
		providers.Add(typeof(ConversationLink), GEModulesFactory.CreateConversationLinksModelsProvider());
		providers.Add(typeof(IsoModel), GEModulesFactory.CreateIsoModelsProvider());
		providers.Add(typeof(OfferModel), GEModulesFactory.CreateOfferModelsProvider());
		providers.Add(typeof(DeepLinkModel), deeplinksAndPrefsProvider);
		providers.Add(typeof(PersistentPrefModel), deeplinksAndPrefsProvider);

		return GEModulesFactory.CreateCompositeModelProvider(providers);
	}

	/// <summary>
	/// The user-data migrations, in the order of the file versions they lead to: the common ones to
	/// version 0 (resources' incremental max, the quests table, the levels' state, the iso objects and
	/// conversations tables), the conversation one to 1 (after the quests one: its quests table lacks
	/// the later columns), then, up to the deep links' version 4, the resources' restore start time,
	/// the offers table and the chairs of the install_tables quest; last the sale updates the loader
	/// queued for the user profile file.
	/// </summary>
	protected override List<IConditionAction> GetUDMigrations()
	{
		List<IConditionAction> migrations = new List<IConditionAction>
		{
			SomeCommonMigrations.GetIncrementalMaxMigration(),
			SomeCommonMigrations.GetQuestMigration(),
			SomeCommonMigrations.GetLvlStateMigration(),
			SomeCommonMigrations.GetIsoMigration(),
			SomeCommonMigrations.GetConversationMigration(),
			new ResourceLastRestoreStartTimeMigrationAction(-1, 1, DBFileNames.FbOfflineUds, 2, true, true),
			new OffersUDMigration(-1, 2, DBFileNames.FbOfflineUds, 3, true, true),
			new IsoObjectsUDUpdateMigrations(-1, 3, DBFileNames.FbOfflineUds, 4, true, true)
		};
		foreach (SomeCommonMigrations.SaleMigrationUpdate update in SomeCommonMigrations.SaleUpdates)
		{
			migrations.Add(new SaleMigrationConditionAction(update));
		}
		return migrations;
	}
}
