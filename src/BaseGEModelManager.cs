/*
 * Keeps each loaded game model in lists keyed by model type, loads and saves them through a
 * replaceable model provider, and wires the records together after loading. load hands every
 * registered type to the provider; the matching completion stores the lists, builds id and name
 * maps, links prices, modifications, offers and bonus resources, then raises loadingEventHandler.
 * The maps are kept afterwards only when isBuildModelsMap is set, and that flag also decides
 * whether updates merge by id or by name. Records dropped during linking or replaced by name wait
 * in removedModels until a full SaveModels succeeds and the provider deletes them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Assets.scripts.moduleImplementations.GEManagerImpl.geModelManager.models;
using Sales;
using ResourceModel = Assets.scripts.moduleImplementations.GEManagerImpl.geModelManager.models.ResourceModel;
using UnityEngine.Assertions;
using Assets.scripts.moduleImplementations.GEManagerImpl;
using Assets.Modules.utils.singletone;
using UnityEngine.SceneManagement;
using Assets.Scripts.Utils;


public class BaseGEModelManager : AbstractGEModelManager
{
	public const string CoinResourceName = "coins";
	public const string GoldResourceName = "gold";

	/// <summary>
	/// Set while a provider load is pending; a second load during that time is reported as failed
	/// instead of starting again.
	/// </summary>
	private bool loading;

	/// <summary>
	/// Names passed to Type.GetType in init; each resolved type gets an empty list, and these types
	/// are what load requests.
	/// </summary>
	[SerializeField] protected string[] startGEModelTypeNames;
	[SerializeField] private AbstractModelProvider startModelProvider;
	private AbstractModelProvider _geModelProvider;

	/// <summary>
	/// When true, the id and name maps stay alive after loading and updates go through them; when
	/// false, the maps exist only while linking runs.
	/// </summary>
	[SerializeField] protected Boolean isBuildModelsMap;
	private Dictionary<Type, Dictionary<int, GEModel>> modelsMapById;
	private Dictionary<Type, Dictionary<string, GEModel>> modelsMapByName;

	/// <summary>
	/// Maps a resource name to the names of its bonus resources; it must be supplied through
	/// SetResourceNamesToBonusResourceNames before a load completes, because linking reads it
	/// directly.
	/// </summary>
	protected Dictionary<string, string[]> resourceNamesToBonusResourceNames;

	/// <summary>
	/// Token handed to the provider with each load; completions carrying another object are
	/// ignored, and resetGEModels swaps it to drop a pending load.
	/// </summary>
	private object providerRequestId = new System.Object();

	/// <summary>
	/// Live model lists per type; this dictionary is also the monitor object for LinkModels, the
	/// update methods and LockModels.
	/// </summary>
	protected Dictionary<Type, List<GEModel>> models = new Dictionary<Type, List<GEModel>>();
	/// <summary>
	/// Records marked for removal, grouped by runtime type, kept until a full save deletes them.
	/// </summary>
	protected Dictionary<Type, List<GEModel>> removedModels = new Dictionary<Type, List<GEModel>>();

	public ResourceModel LifeResource { get; protected set; }

	/// <summary>
	/// Falls back to the serialized startModelProvider whenever no provider has been set, including
	/// after a null is set.
	/// </summary>
	private AbstractModelProvider geModelProvider
	{
		get
		{
			if (_geModelProvider == null)
			{
				_geModelProvider = startModelProvider;
			}
			return _geModelProvider;
		}
		set
		{
			_geModelProvider = value;
		}
	}

	public override event EventHandler<GEModelManagerLoadingEventArgs> loadingEventHandler;

	public override GEM.ModelFactoryProvider ModelFactoryManager
	{
		get
		{
			return ComponentProvider.GetProviderComponent(typeof(GEM.ModelFactoryProvider)) as GEM.ModelFactoryProvider;
		}
	}

	public override void setModelProvider(AbstractModelProvider geModelProvider)
	{
		this.geModelProvider = geModelProvider;
	}

	public override void SetResourceNamesToBonusResourceNames (Dictionary<string, string[]> resourceNamesToBonusResourceNames)
	{
		this.resourceNamesToBonusResourceNames = resourceNamesToBonusResourceNames;
	}

	/// <summary>
	/// Protected and assignable, so a subclass can point the linking steps at other model types.
	/// </summary>
	protected Type _resourceType = typeof(ResourceModel);
	protected Type _priceType = typeof(ProductPriceModel);
	protected Type _productType = typeof(ProductModel);
	protected Type _linkType = typeof(ProductModificationLinkModel);
	protected Type _modificationType = typeof(UDModification);
	protected Type _inGameLinkType = typeof(ProductInGameCurrencyLinkModel);

	public override void init()
	{
		IsLoaded = false;

		// An unresolved name is logged and skipped; a repeated name makes Dictionary.Add throw.
		foreach (string typeName in startGEModelTypeNames)
		{
			Type type = Type.GetType(typeName);
			if (type == null)
			{
				Debug.LogError(string.Format("Type.GetType({0}) return null!", typeName));
				continue;
			}
			models.Add(type, new List<GEModel>());
		}
	}

	public override void load()
	{
		if (loading)
		{
			Debug.LogError("processing of prev loading!");
			if(loadingEventHandler!=null)
				loadingEventHandler(this, new GEModelManagerLoadingEventArgs { state = GEModelManagerLoadingEventArgs.LoadingState.failed, lastErrorMsg =  "data loading error" });
			return;
		}

		loading = true;

		// Lists are emptied in place before the request; the completion later replaces them with
		// the provider's lists.
		foreach (List<GEModel> list in models.Values)
		{
			list.Clear();
		}

		// Every registered type is requested, each with a null value.
		Dictionary<Type, object> typesToLoad = new Dictionary<Type, object>();
		foreach(var type in models.Keys)
			typesToLoad.Add(type, null);
			
		// The handler detaches itself once its own request answers.
		geModelProvider.OnModelsLoadingComplete += onModelsLoadingEvent;
		geModelProvider.BeginLoadModels(typesToLoad, providerRequestId);
	}

	public override GEModel getModelById(Type modelType, int modelId)
	{
		// With maps present the lookup is two dictionary hits; otherwise the type's list is
		// scanned and the first record with the id wins. An unknown type or id gives null.
		if (modelsMapById != null)
		{
			Dictionary<int, GEModel> modelsMap;
			if (!modelsMapById.TryGetValue(modelType, out modelsMap))
			{
				return null;
			}
			GEModel model;
			modelsMap.TryGetValue(modelId, out model);
			return model;
		}

		List<GEModel> list;
		if (!models.TryGetValue(modelType, out list))
		{
			return null;
		}

		foreach (GEModel model in list)
		{
			if (model.Id == modelId)
			{
				return model;
			}
		}
		return null;
	}

	public override GEModel getModelByName(Type modelType, string name)
	{
		if (modelType == null)
		{
			return null;
		}

		// Same map-or-scan rule as getModelById; the scan uses string.Equals, so a null name
		// matches a record whose Name is null.
		if (modelsMapByName != null)
		{
			Dictionary<string, GEModel> modelsMap;
			if (!modelsMapByName.TryGetValue(modelType, out modelsMap))
			{
				return null;
			}
			GEModel model;
			modelsMap.TryGetValue(name, out model);
			return model;
		}

		List<GEModel> list;
		if (!models.TryGetValue(modelType, out list))
		{
			return null;
		}

		foreach (GEModel model in list)
		{
			if (string.Equals(model.Name, name))
			{
				return model;
			}
		}
		return null;
	}

	public override List<GEModel> getModels(Type modelType)
	{
		List<GEModel> result;
		models.TryGetValue(modelType, out result);

		// An unknown type yields a new empty list that is not stored, so adding to it changes
		// nothing; a known type returns the live list itself.
		if (result == null)
		{
			return new List<GEModel>();
		}
		return result;
	}

	//Resets manager. Clear all loaded models.
	public override void resetGEModels()
	{
		// A new token makes onModelsLoadingEvent ignore the answer to any request still in flight.
		providerRequestId = new object();
		loading = false;
		if (geModelProvider != null)
		{
			geModelProvider.OnModelsLoadingComplete -= onModelsLoadingEvent;
		}
		foreach (List<GEModel> list in models.Values)
		{
			list.Clear();
		}
		modelsMapById = null;
		modelsMapByName = null;
	}


	protected virtual void onLoadComplete()
	{
		// Maps are built first because the linking steps look records up through them, and
		// MarkModelForRemoving indexes them directly.
		BuildModelsCache();
		LinkModels();

		// Without isBuildModelsMap the maps are dropped after linking, and later lookups fall back
		// to list scans.
		if (!isBuildModelsMap)
		{
			modelsMapById = null;
			modelsMapByName = null;
		}

		// Records removed during linking have already left these lists, so they keep the Removed
		// status; Hidden ones stay hidden.
		foreach (List<GEModel> modelList in models.Values)
		{
			foreach (GEModel model in modelList)
			{
				if (model.status != GEModel.GEMStatus.Hidden)
				{
					model.status = GEModel.GEMStatus.Actual;
				}
			}
		}

		loading = false;
		if(loadingEventHandler!=null)
			loadingEventHandler(this, new GEModelManagerLoadingEventArgs { state = GEModelManagerLoadingEventArgs.LoadingState.complete });
	}

	protected virtual void BuildModelsCache()
	{
		// Maps are rebuilt from scratch; for a repeated id or name within a type, the first record
		// in the list is kept.
		modelsMapById = new Dictionary<Type, Dictionary<int, GEModel>>();
		modelsMapByName = new Dictionary<Type, Dictionary<string, GEModel>>();

		foreach (var kvp in models) //type, list
		{
			var type = kvp.Key;

			var dicById = new Dictionary<int, GEModel>();
			modelsMapById.Add(type, dicById);

			var dicByName = new Dictionary<string, GEModel>();
			modelsMapByName.Add(type, dicByName);

			foreach (var model in kvp.Value) //custom types
			{
				if (!dicById.ContainsKey(model.Id))
				{
					dicById.Add(model.Id, model);
				}

				if (!dicByName.ContainsKey(model.Name))
				{
					dicByName.Add(model.Name, model);
				}
			}
		}
	}

	public override void LinkModels()
	{
		// Runs under the same monitor as LockModels and the update methods. Price and modification
		// links are resolved by id; offers and bonus resources are then resolved by name.
		lock (models)
		{
			linkProductsAndPrices();
			linkProductsAndModifications();
			linkProductsAndInGameCurrencyModifications();

			LinkOffers();
			LinkOffersAndProducts();
			LinkResourcesAndBonusResources();
		}
	}

	private void linkProductsAndPrices()
	{
		List<GEModel> prices = getModels(_priceType);
		// Unmatched prices are gathered and marked after the loop, because MarkModelForRemoving
		// removes them from this very list, and changing the list inside foreach would throw.
		List<GEModel> priceModelsToRemove = new List<GEModel>();
		if (prices != null)
		{
			foreach (GEModel gem in prices)
			{
				ProductPriceModel priceModel = gem as ProductPriceModel;
				ProductModel prModel = getModelById(_productType, priceModel.product_id) as ProductModel;
				if (prModel == null)
				{
					priceModelsToRemove.Add(gem);
					continue;
				}
				// A matched price is linked both ways and, if it was queued for removal earlier,
				// taken back out of the queue.
				prModel.Price = priceModel;
				RestoreRemovedModel(gem);
				priceModel.product = prModel;
			}

			foreach (GEModel model in priceModelsToRemove)
			{
				MarkModelForRemoving(model);
			}
		}
		else
		{
			Debug.LogWarning(@"no ProductPriceModel!");
		}
	}

	private void linkProductsAndModifications()
	{
		List<GEModel> products = getModels(_productType);
		if (products != null)
		{
			// Each product's modifications are cleared first, so repeated linking rebuilds them
			// instead of adding duplicates.
			for (int i = products.Count - 1; i >= 0; --i)
			{
				(products[i] as ProductModel).modifications.Clear();
			}
		}

		List<GEModel> links = getModels(_linkType);
		if (links != null)
		{
			List<GEModel> linksToRemove = new List<GEModel>();
			foreach (GEModel gem in links)
			{
				// A link survives only if both its product and its modification exist; otherwise
				// it is queued for removal after the loop.
				ProductModificationLinkModel linkModel = gem as ProductModificationLinkModel;
				ProductModel prModel = getModelById(_productType, linkModel.Product) as ProductModel;
				if (prModel == null)
				{
					linksToRemove.Add(linkModel);
					continue;
				}
				UDModification modification = getModelById(_modificationType, linkModel.Modification) as UDModification;
				if (modification == null)
				{
					linksToRemove.Add(linkModel);
					continue;
				}
				if (prModel.modifications == null)
				{
					prModel.modifications = new List<UDModification>();
				}
				prModel.modifications.Add(modification);
				RestoreRemovedModel(linkModel);
			}
			foreach (GEModel model in linksToRemove)
			{
				MarkModelForRemoving(model);
			}
		}
		else
		{
			Debug.LogWarning(@"no ProductModificationLinkModel!");
		}
	}


	protected void RestoreRemovedModel(GEModel model)
	{
		// Reverses MarkModelForRemoving's status change: Removed goes back to Actual and Hidden to
		// Created. The first queued record of the same type with the same id is dropped from
		// removedModels, and the break is needed because removing inside foreach would throw on
		// the next step. The record is not put back into models or the maps.
		if (model.status == GEModel.GEMStatus.Removed)
		{
			model.status = GEModel.GEMStatus.Actual;
		}
		if (model.status == GEModel.GEMStatus.Hidden)
		{
			model.status = GEModel.GEMStatus.Created;
		}
		if (this.removedModels.ContainsKey(model.GetType()))
		{
			foreach (GEModel priceToRemove in this.removedModels[model.GetType()])
			{
				if (priceToRemove.Id == model.Id)
				{
					this.removedModels[model.GetType()].Remove(priceToRemove);
					break;
				}
			}
		}
	}

	public void MarkModelForRemoving(GEModel model)
	{
		// Hidden or already Removed records are left alone, so the same record is not queued
		// twice.
		if (model.status == GEModel.GEMStatus.Hidden || model.status == GEModel.GEMStatus.Removed) return;
		model.status = GEModel.GEMStatus.Removed;
		if (!this.removedModels.ContainsKey(model.GetType()))
		{
			this.removedModels[model.GetType()] = new List<GEModel>();
		}
		this.removedModels[model.GetType()].Add(model);
		// The models entry for the type must exist, since the indexer throws for a missing key;
		// only the first record with a matching id is removed from the list.
		if (this.models[model.GetType()] != null)
		{
			for (int i = 0; i < this.models[model.GetType()].Count; i++)
			{
				if (this.models[model.GetType()][i].Id == model.Id)
				{
					this.models[model.GetType()].RemoveAt(i);
					break;
				}
			}
		}
		// The id and name maps must exist and hold the type. This is the case during linking, and
		// afterwards only when isBuildModelsMap keeps them.
		Dictionary<int, GEModel> byIdDic = this.modelsMapById[model.GetType()];
		if (byIdDic != null)
		{
			byIdDic.Remove(model.Id);
		}
		Dictionary<string, GEModel> byNameDic = this.modelsMapByName[model.GetType()];
		if (byNameDic != null)
		{
			byNameDic.Remove(model.Name);
		}
	}

	private void linkProductsAndInGameCurrencyModifications()
	{
		// Same clear-then-relink pattern as linkProductsAndModifications, filling
		// inGameCurrencyModifications from the in-game currency link records.
		List<GEModel> products = getModels(_productType);
		if (products != null)
		{
			for (int i = products.Count - 1; i >= 0; --i)
			{
				(products[i] as ProductModel).inGameCurrencyModifications.Clear();
			}
		}

		List<GEModel> links = getModels(_inGameLinkType);
		if (links != null)
		{
			List<GEModel> linksToRemove = new List<GEModel>();
			foreach (GEModel gem in links)
			{
				ProductInGameCurrencyLinkModel linkModel = gem as ProductInGameCurrencyLinkModel;
				ProductModel prModel = getModelById(_productType, linkModel.Product) as ProductModel;
				if (prModel == null)
				{
					linksToRemove.Add(linkModel);
					continue;
				}
				UDModification modification = getModelById(_modificationType, linkModel.Modification) as UDModification;
				if (modification == null)
				{
					linksToRemove.Add(linkModel);
					continue;
				}
				if (prModel.inGameCurrencyModifications == null)
				{
					prModel.inGameCurrencyModifications = new List<UDModification>();
				}
				prModel.inGameCurrencyModifications.Add(modification);
				RestoreRemovedModel(linkModel);
			}
			foreach (GEModel model in linksToRemove)
			{
				MarkModelForRemoving(model);
			}
		}
		else
		{
			Debug.LogWarning(@"no ProductInGameCurrencyLinkModel!");
		}
	}

	private void LinkOffers()
	{
		List<GEModel> offers = getModels(typeof(OfferModel));
		// Each link's next offer is looked up by name. The PREV_OFFER_OF_THIS sentinel is skipped
		// and keeps whatever nextOfferModel it had, and an unknown name sets null.
		for (int i = offers.Count - 1; i >= 0; --i)
		{
			foreach (OfferLinkModel link in (offers[i] as OfferModel).links)
			{
				if (link.nextOfferName == OfferLinkModel.PREV_OFFER_OF_THIS_NAME)
				{
					continue;
				}
				link.nextOfferModel = getModelByName(typeof(OfferModel), link.nextOfferName) as OfferModel;
			}
		}
	}

	private void LinkOffersAndProducts()
	{
		List<GEModel> offerModels = getModels(typeof(OfferModel));
		// Each variant of each override gets its discounted and full-price products resolved by
		// name; a name with no matching product sets that field to null.
		for (int m = offerModels.Count - 1; m >= 0; --m)
		{
			OfferProductOverride[] products = (offerModels[m] as OfferModel).offerProducts;
			for (int i = 0; i < products.Length; ++i)
			{
				OfferProduct[] variants = products[i].products;
				for (int j = 0; j < variants.Length; ++j)
				{
					ProductModel productModel = null;

					productModel = getModelByName(typeof(ProductModel), variants[j].productName) as ProductModel;
					variants[j].productModel = productModel;

					productModel = getModelByName(typeof(ProductModel), variants[j].fullPriceProductName) as ProductModel;
					variants[j].fullPriceProductModel = productModel;
				}
			}
		}
	}

	private void LinkResourcesAndBonusResources()
	{
		List<GEModel> resourceModels = getModels(_resourceType);
		// Every resource gets a bonus array, and resources absent from the map get an empty one.
		// Example: an entry A -> [B, C] gives A an array holding the B and C models. A bonus name
		// with no matching resource throws, which stops the rest of linking.
		for (int r = 0, rCount = resourceModels.Count; r < rCount; ++r)
		{
			ResourceModel rModel = resourceModels[r] as ResourceModel;
			ResourceModel[] rBonusModels;
			if (resourceNamesToBonusResourceNames.ContainsKey(rModel.Name))
			{
				string[] strings = resourceNamesToBonusResourceNames[rModel.Name];
				rBonusModels = new ResourceModel[strings.Length];
				for (int i = 0; i < strings.Length; ++i)
				{
					ResourceModel bonusModel = getModelByName(_resourceType, strings[i]) as ResourceModel;
					if (bonusModel == null)
					{
						throw new Exception(@"Failed to get bonus resource " + strings[i] + @" for resource " + rModel.Name);
					}
					rBonusModels[i] = bonusModel;
				}
			}
			else
			{
				rBonusModels = new ResourceModel[0];
			}
			rModel.SetBonusResourcesModels(rBonusModels);
		}
	}

	public override void AddOrUpdateModels(Type modelType, List<object> newModels)
	{
		lock (models)
		{
			// Without maps, records merge into the type's list by id. Example: existing ids 1, 2
			// and new ids 2, 5 leave 1, the new 2, then 5. The new 2 is marked Modified unless the
			// old one was still Created, and 5 keeps the status it came with.
			if (!isBuildModelsMap)
			{
				if (!models.ContainsKey(modelType))
				{
					models[modelType] = new List<GEModel> ();
				}
				List<GEModel> existingModels = models[modelType];
				if (existingModels == null)
				{
					existingModels = new List<GEModel> ();
				}

				foreach (GEModel newModel in newModels)
				{
					bool isCreatedModel = false;

					for (int i = 0; i < existingModels.Count; i++)
					{
						if (newModel.Id != existingModels[i].Id) continue;

						//changing model id not allowed!				
						if (existingModels[i].status != GEModel.GEMStatus.Created)
						{
							newModel.status = GEModel.GEMStatus.Modified;
						}
						existingModels[i] = newModel;
						isCreatedModel = true;
						break;
					}

					if (!isCreatedModel) existingModels.Add(newModel);
				}
				models[modelType] = existingModels;

			}
			else
			{
				// With maps, the id map is the source. Each record is marked Modified or Created
				// by whether its id was present, then the list and the name map are rebuilt from
				// the id map. A later record with a repeated name wins in the name map. The id map
				// must already hold the type.
				foreach (GEModel gm in newModels)
				{
					if (modelsMapById[modelType].ContainsKey(gm.Id))
					{
						gm.status = GEModel.GEMStatus.Modified;
					}
					else
					{
						gm.status = GEModel.GEMStatus.Created;
					}
					modelsMapById[modelType][gm.Id] = gm;
				}

				List<GEModel> list = new List<GEModel>();
				foreach (KeyValuePair<int, GEModel> k in modelsMapById[modelType])
				{
					list.Add(k.Value);
				}
				models[modelType] = list;

				Dictionary<string,GEModel> dicts = new Dictionary<string, GEModel>();
				foreach (GEModel gm in models[modelType])
				{
					dicts[gm.Name] = gm;
				}
				modelsMapByName[modelType] = dicts;
			}
		}
	}

	public override void AddOrUpdateModelsByName(Type modelType, List<object> newModels)
	{
		lock (models)
		{
			// Records merge by name. When the record already under that name has another id, it is
			// marked for removal first. That call also deletes the name entry, so the assignment
			// below must come after it to keep the new record.
			foreach (GEModel gm in newModels)
			{
				if (modelsMapByName[modelType].ContainsKey(gm.Name))
				{
					GEModel prevModelWthSameName = modelsMapByName[modelType][gm.Name];
					if (prevModelWthSameName.Id != gm.Id)
					{
						MarkModelForRemoving(prevModelWthSameName);
					}
					gm.status = GEModel.GEMStatus.Modified;
				}
				else
				{
					gm.status = GEModel.GEMStatus.Created;
				}
				modelsMapByName[modelType][gm.Name] = gm;
			}

			// The list and the id map are rebuilt from the name map, so they hold exactly one
			// record per name.
			List<GEModel> list = new List<GEModel>();
			foreach (KeyValuePair<string, GEModel> k in modelsMapByName[modelType])
			{
				list.Add(k.Value);
			}
			models[modelType] = list;

			Dictionary<int,GEModel> dicts = new Dictionary<int, GEModel>();
			foreach (GEModel gm in models[modelType])
			{
				dicts[gm.Id] = gm;
			}
			modelsMapById[modelType] = dicts;
		}
	}

	/// <summary>
	/// Creates the record, adds it by name (by id when the maps are not kept), then saves only that record. Any failure is logged and
	/// returns the record created so far, or null.
	/// </summary>
	public override GEModel CreateModel(Type t, object[] args)
	{
		GEModel ret = null;

		try{
			var modelFactory = ModelFactoryManager.GetModelFactory(t);

			ret = modelFactory.CreateModel(t, args) as GEModel;

			var list = new List<object> { ret };

			// The add method follows the map mode, because AddOrUpdateModelsByName needs the maps
			// to exist.
			if (isBuildModelsMap)
				AddOrUpdateModelsByName(t, list);
			else
				AddOrUpdateModels(t, list);
			SaveModels(t, list);
		}
		catch(Exception e){
			DebugConsole.Log("Failed to create model: " + e.ToString(), LogType.Warning, false);
		}

		return ret;
	}

	private void onModelsLoadingEvent(object sender, ModelProvider_ModelsLoadingEventArgs eArgs)
	{
		// Compared by reference: after resetGEModels the token differs, and the stale answer is
		// dropped while the handler stays attached.
		if (eArgs.requestId != providerRequestId)
			return;
		((AbstractModelProvider)sender).OnModelsLoadingComplete -= onModelsLoadingEvent;

		if (eArgs.models != null)
		{
			// Each returned type replaces its list wholesale, which also adds types that init did
			// not register.
			foreach(Type type in eArgs.models.Keys)
			{
				models[type] = eArgs.getModels<GEModel>(type);
			}

			IsLoaded = true;
			onLoadComplete();
		}
		else
		{
			// A null result counts as failure: loading is released and listeners get the failed
			// state.
			loading = false;
			if (loadingEventHandler != null)
				loadingEventHandler (this, new GEModelManagerLoadingEventArgs { state = GEModelManagerLoadingEventArgs.LoadingState.failed, lastErrorMsg =  "data loading error" });
		}
		
		IsLoaded = true;
	}

	public override event Action<bool> OnModelsSavingComplete;

	Dictionary<Type, List<object>> savingModels;

	/// <summary>
	/// The lock is on the parameter, which hides the field of the same name, so it does not guard
	/// the shared records. The completion handler is detached when the save completes.
	/// </summary>
	public override void SaveModels (Type t, List<object> models)
	{
		lock (models)
		{
			// Each call hands the provider a fresh dictionary. Only this save's completion handler
			// runs, and it reports the result without deleting queued removals.
			savingModels = new Dictionary<Type, List<object>>();

			savingModels [t] = models;

			geModelProvider.OnModelsSavingComplete += OnModelsOnlySavingCompleted;
			geModelProvider.BeginSaveModels(savingModels, null);
		}
		
	}

	private void OnModelsOnlySavingCompleted(object sender, ModelProvider_ModelsSavingEventArgs e)
	{
		geModelProvider.OnModelsSavingComplete -= OnModelsOnlySavingCompleted;
		if (OnModelsSavingComplete != null)
			OnModelsSavingComplete(e.savingResult == ModelProvider_ModelsSavingEventArgs.SavingResult.success);
	}

	public override void SaveModels()
	{
		lock (models)
		{
			savingModels = new Dictionary<Type, List<object>>();

			foreach(var kvp in this.models){
				foreach(GEModel model in kvp.Value) {
					// Only Created or Modified records are sent; types with none are left out of
					// the request.
					if(model.status == GEModel.GEMStatus.Created || model.status == GEModel.GEMStatus.Modified) {
						if(!savingModels.ContainsKey(kvp.Key)) {
							savingModels[kvp.Key] = new List<object>();
						}
						savingModels[kvp.Key].Add(model);
					}
				}
			}

			geModelProvider.OnModelsSavingComplete += OnModelsSavingCompleted;
			geModelProvider.BeginSaveModels(savingModels, null);
		}
	}
	
	private void OnModelsSavingCompleted(object sender, ModelProvider_ModelsSavingEventArgs e)
	{
		geModelProvider.OnModelsSavingComplete -= OnModelsSavingCompleted;
		// On failure removedModels is kept for a later attempt; on success, queued removals are
		// deleted before the final result is reported.
		if (e.savingResult == ModelProvider_ModelsSavingEventArgs.SavingResult.fail)
		{
			if (OnModelsSavingComplete != null)
				OnModelsSavingComplete(false);
			return;
		}
		Dictionary<Type, List<object>> modelsToDetele = new Dictionary<Type, List<object>>();
		bool hasModelsForRemove = false;
		foreach (var keyValue in this.removedModels)
		{
			foreach (var model in keyValue.Value)
			{
				if (!modelsToDetele.ContainsKey(keyValue.Key))
				{
					modelsToDetele[keyValue.Key] = new List<object>();
				}
				modelsToDetele[keyValue.Key].Add(model);
				hasModelsForRemove = true;
			}
		}
		if (hasModelsForRemove)
		{
			geModelProvider.OnModelsDeletingComplete += OnModelsDeletingCompleted;
			geModelProvider.BeginDeleteModels(modelsToDetele, null);
		}
		else
		{
			if (OnModelsSavingComplete != null)
				OnModelsSavingComplete(e.savingResult == ModelProvider_ModelsSavingEventArgs.SavingResult.success);
		}
	}

	private void OnModelsDeletingCompleted(Boolean result, object requestId)
	{
		// The queue is cleared whatever the delete result, and that result becomes the save
		// outcome.
		geModelProvider.OnModelsDeletingComplete -= OnModelsDeletingCompleted;
		this.removedModels.Clear();
		if(OnModelsSavingComplete != null)
		   OnModelsSavingComplete(result);
	}

	public override void LockModels()
	{
		// Enters the monitor on models, the one LinkModels and the update methods use, so a caller
		// can hold it across several calls. Each call needs a matching UnlockModels on the same
		// thread, or Monitor.Exit throws.
		System.Threading.Monitor.Enter(models);
	}

	public override void UnlockModels()
	{
		System.Threading.Monitor.Exit(models);
	}
}
