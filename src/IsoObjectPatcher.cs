/*
 * Applies quest-dependent corrections to iso objects, driven by lists in a ScriptableObject asset
 * loaded lazily from the common asset bundle. The Patch coroutine waits for the asset and the
 * model manager. Then, for each entry whose quest is in the listed state, it forces a static
 * object into an allowed state or an alive object into a named view state. Changes also go to the
 * user data manager when one exists.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using AssetBundles;
using Assets.Modules.utils.singletone;
using Assets.Scripts.Lobby;
using PixelCrushers.DialogueSystem;
using UnityEngine;

public class IsoObjectPatcher : ScriptableObject {
	
	private const string ASSET_FILENAME = "IsoObjectPatcher.asset";
	
	[SerializeField] 
	private IsoStaticPatchData[] patches;
	
	[SerializeField] 
	private IsoAlivePatchData[] isoAlivePatches;
	
	private static IsoObjectPatcher instance;

	/// <summary>
	/// Unity's bool conversion treats a missing asset as false, so a null load is retried on the
	/// next access; Patch polls this once per frame.
	/// </summary>
	private static IsoObjectPatcher Instance => instance ? instance : instance = Singleton<CommonAssetBundleManager>.Instance.LoadResource(ASSET_FILENAME) as IsoObjectPatcher;

	private static AbstractGEModelManager ModelManager => (ComponentProvider.GetProviderComponent(typeof(AbstractGEManager)) as AbstractGEManager).getModelManager();

	private static AbstractGEManager GEManager => ComponentProvider.GetProviderComponent(typeof(AbstractGEManager)) as AbstractGEManager;
	
	private static AbstractGEUserDataManager UDManager => GEManager ? GEManager.getUserDataManager() : null;

	[Serializable]
	private class BasePatchData {
		public string questName;
		public QuestState questState;
		public string isoObjectName;
	}

	[Serializable]
	private class IsoStaticPatchData : BasePatchData {
		public List<string> isoObjectStates;
	}

	[Serializable]
	private class IsoAlivePatchData : BasePatchData {
		public string stateName;
	}
	
	private static Action<IsoStaticPatchData, AbstractIsoStaticObject> css;
	private static Action<IsoAlivePatchData, IsoAlive> cst;

	public static IEnumerator Patch(Dictionary<string, IsoFieldObject> objectByName) {
		while (!Instance) {
			yield return null;
		}
		// The coroutine ends early only when there are neither static nor alive patches.
		if (Instance.patches.Length == 0 && Instance.isoAlivePatches.Length == 0) {
			yield break;
		}
		// Quest states are read from the model manager, so patching waits until it exists.
		while (ModelManager == null) {
			yield return null;
		}
		ApplyPatches<IsoStaticPatchData, AbstractIsoStaticObject>(Instance.patches, objectByName, TryPatchIsoStaticObject);
		ApplyPatches<IsoAlivePatchData, IsoAlive>(Instance.isoAlivePatches, objectByName, TryPatchIsoAlive);
	}

	private static void ApplyPatches<TPatch, TIsoFieldObject>(TPatch[] patches, Dictionary<string, IsoFieldObject> objectByName, Action<TPatch, TIsoFieldObject> patchMethod) where TPatch : BasePatchData where TIsoFieldObject : IsoFieldObject {
		AbstractGEModelManager modelManager = ModelManager;
		if (modelManager == null) {
			return;
		}
		Type questType = typeof(QuestModel);
		foreach (TPatch patch in patches) {
			// Entries with a missing object, a wrong type or an unknown quest are logged and
			// skipped; a quest in another state is skipped silently.
			if (!objectByName.TryGetValue(patch.isoObjectName, out IsoFieldObject isoFieldObject)) {
				DebugConsole.Log($"Object {patch.isoObjectName} not found for patching. Quest: {patch.questName}");
				continue;
			}
			TIsoFieldObject isoStaticObject = isoFieldObject as TIsoFieldObject;
			if (isoStaticObject == null) {
				DebugConsole.Log($"Object {isoFieldObject.Name} has wrong type {isoFieldObject.GetType().Name}, expected {typeof(TIsoFieldObject).Name}. Quest: {patch.questName}");
				continue;
			}
			if (!(modelManager.getModelByName(questType, patch.questName) is QuestModel questModel)) {
				DebugConsole.Log($"Quest {patch.questName} not found for patching IsoObject {patch.isoObjectName}");
				continue;
			}
			// The stored quest state is an int, so the serialized enum is mapped through
			// QuestStateToInt before comparing.
			if (((QuestModelUserData) questModel.UserData).state != QuestModelUserData.QuestStateToInt[patch.questState]) {
				continue;
			}
			patchMethod(patch, isoStaticObject);
		}
	}

	private static void TryPatchIsoStaticObject(IsoStaticPatchData patch, AbstractIsoStaticObject isoStaticObject) {
		// Fires whenever the current state is not in the allowed list, and the first listed state
		// is set. Example: allowed [open, half] with current closed switches to open; current half
		// is left alone.
		if (patch.isoObjectStates.Count == 1 && patch.isoObjectStates[0] != isoStaticObject.CurrentState.name || !patch.isoObjectStates.Contains(isoStaticObject.CurrentState.name)) {
			DebugConsole.Log($"Apply patch for quest {patch.questName}: {patch.isoObjectName} ({isoStaticObject.CurrentState.name} -> {patch.isoObjectStates[0]})", LogType.Warning);
			isoStaticObject.SetStateByName(patch.isoObjectStates[0]);
			if (UDManager != null) {
				UDManager.applayUDModifications(isoStaticObject.CreateSaveModifications());
			}
		}
	}

	private static void TryPatchIsoAlive(IsoAlivePatchData patch, IsoAlive isoAlive) {
		IsoModelUserData userData = (IsoModelUserData)isoAlive.Model.UserData;
		if (userData.CurrentViewStateName == patch.stateName) {
			return;
		}
		// A loaded object switches state directly; otherwise its saved user data is edited by
		// writing the state name under the vstate key.
		if (isoAlive.IsLoaded) {
			if (!isoAlive.SetState(patch.stateName)) {
				DebugConsole.Log($"Failed to apply patch for IsoAlive: {patch.isoObjectName}, stateName: {patch.stateName}, quest: {patch.questName}");
			}
			return;
		}
		if (UDManager == null) {
			return;
		}
		Assets.modules.utils.Json.JSONNode json = userData.Json;
		json["vstate"] = patch.stateName;
		UDManager.applayUDModification(userData.CreateModification(json.ToString()));
	}
}
