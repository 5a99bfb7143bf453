using System;
using System.Collections.Generic;
using Assets.Scripts.GEManagerImpl.geModelManager.models;
using DeepLinks;
using Assets.scripts.moduleImplementations.GEManagerImpl.geUserDataManager;
using GEM;
using Sales;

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
}
