/*
 * Asset-bundle configuration for a rig: references to its model, animator controller, textures,
 * materials and extra objects, plus the names used to wire them up. CanRigBeSpawned checks that
 * the required bundles exist. LoadAssets loads everything synchronously. LoadAssetsAsync starts
 * every load, tracks the pending references and raises AssetsLoaded when the last one reports
 * back.
 */
using System;
using System.Collections.Generic;
using Assets.Modules.utils.singletone;
using AssetBundles;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Lobby
{
	public class IsoAliveRigSettings : ScriptableObject
	{
		[Serializable]
		public class TriggerClipNamePair
		{
			public string trigger;
			public string stateName;
		}
		
		[Serializable]
		public class LodsObjectNames
		{
			public string lowPolyName;
			public string highPolyName;
		}

		[Serializable]
		public class AdditionalGameObject
		{
			public AssetReference gameObject;
			public string parentName;
			public Vector3 localPosition;
			public Vector3 localEulerAngles;
			public Vector3 localScale;
		}

		[Serializable]
		public class MaterialsAndTarget
		{
			public string rendererName;
			public AssetReference[] materials;
		}
		
		public AssetReference rigObject;
		public AssetReference animatorController; 
		public string defaultStateName;
		public string compensatorBoneRootName;
		public Vector3 shadowWorldDist;
		public string shadowFollowTargetName;
		public AdditionalGameObject[] additionalGameObjects;
		public MaterialsAndTarget[] materials;
		public string[] switchableObjectsNames;
		public LodsObjectNames[] lodsObjectsNames;
		public IsoAliveViewStateDescription[] viewStates;
		public TriggerClipNamePair[] triggerStatePairList;
		public string turnLeftClipName = "FatCat_Turn180_InPlace";
		public string turnRightClipName = "FatCat_Turn180_InPlace";
		public string materialTextureName = "_Diffuse";

		public event Action<IsoAliveRigSettings> AssetsLoaded;

		
		/// <summary>
		/// Pending async loads. As a set, a reference added twice is counted once.
		/// </summary>
		HashSet<object> currentlyLoadingAssets = new HashSet<object>();

		/// <summary>
		/// Returns false at the first missing bundle among the rig, the controller, the additional
		/// objects and every material set.
		/// </summary>
		public bool CanRigBeSpawned
		{
			get
			{
				if (!rigObject.RequiredBundleExists) return false;
				if (!animatorController.RequiredBundleExists) return false;
				
				foreach (var object3D in this.additionalGameObjects)
				{
					if (!object3D.gameObject.RequiredBundleExists)
						return false;
				}

				foreach (var materialsSet in materials)
				{
					foreach (var material in materialsSet.materials)
					{
						if (!material.RequiredBundleExists)
							return false;
					}
				}

				return true;
			}
		}

		public GameObject RigObject => rigObject.Asset as GameObject;
		public RuntimeAnimatorController AnimatorController => animatorController.Asset as RuntimeAnimatorController;

		public void LoadAssets()
		{
			rigObject.LoadAsset();
			animatorController.LoadAsset();
			
			foreach (var viewState in viewStates)
			{
				viewState.stateTexture.LoadAsset();
				viewState.transitionMaterial.LoadAsset();
			}
			
			foreach (var go3d in this.additionalGameObjects)
			{
				go3d.gameObject.LoadAsset();
			}

			foreach (var materialsSet in this.materials)
			{
				foreach (var mat in materialsSet.materials)
				{
					mat.LoadAsset();
				}
			}
			
			// Raised straight after every load call has been issued.
			AssetsLoaded?.Invoke(this);
		}

		public void LoadAssetsAsync()
		{
			StartAssetAsyncLoading(rigObject);
			StartAssetAsyncLoading(animatorController);
			
			foreach (IsoAliveViewStateDescription rigState in this.viewStates)
			{
				StartAssetAsyncLoading(rigState.stateTexture);
				StartAssetAsyncLoading(rigState.transitionMaterial);
			}
			
			foreach (AdditionalGameObject go3D in this.additionalGameObjects)
			{
				StartAssetAsyncLoading(go3D.gameObject);
			}
			
			foreach (MaterialsAndTarget materialSet in this.materials)
			{
				foreach (AssetReference material in materialSet.materials)
				{
					StartAssetAsyncLoading(material);
				}
			}
		}

		/// <summary>
		/// The reference is added to the pending set before its load starts, so its completion
		/// always finds something to remove.
		/// </summary>
		private void StartAssetAsyncLoading(AssetReference assetReference)
		{
			this.currentlyLoadingAssets.Add(assetReference);
			assetReference.AssetLoaded += OnAssetLoaded;
			assetReference.LoadAssetAsync();
		}

		/// <summary>
		/// Unsubscribing keeps this handler from reacting twice to one reference. With five
		/// distinct references, AssetsLoaded fires after the fifth completes.
		/// </summary>
		private void OnAssetLoaded(AssetReference assetReference)
		{
			assetReference.AssetLoaded -= OnAssetLoaded;
			this.currentlyLoadingAssets.Remove(assetReference);

			if (this.currentlyLoadingAssets.Count == 0)
			{
				OnAllAssetsLoaded();
			}
		}

		private void OnAllAssetsLoaded()
		{
			AssetsLoaded?.Invoke(this);
		}
	}
}
