/*
 * Builds a character rig at runtime from an IsoAliveRigSettings description. It instantiates the
 * rig prefab under the IsoAlive's rigContainer, attaches extra prefabs and removes any LODGroup.
 * It then sets up the Animator and an optional transform compensator, adds an IsoAliveRig
 * component filled with references found by child name, and applies material overrides. Every
 * lookup by name goes through GetChild, which throws when a name is missing, so a settings entry
 * that names an absent child stops the spawn.
 */
using IsoTools;
using UnityEngine;

namespace Lobby
{

    public static class IsoAliveRigSpawner
	{
		
		/// <summary>
		/// Returns null only when the settings have no rig prefab; otherwise it returns the new rig
		/// or throws.
		/// </summary>
		public static Assets.Scripts.Lobby.IsoAliveRig SpawnRig(IsoAliveRigSettings rigSettings, IsoAlive isoAlive)
        {
			
			if (rigSettings.RigObject == null)
			{
				DebugConsole.Log("Unable to spawn rigsettings: " + rigSettings.rigObject.PathToAsset + " for " + isoAlive.Name);
				return null;
			}

            var rigObject = SpawnGameObject(rigSettings, isoAlive.rigContainer);
            SpawnAdditionalGameObjects(rigSettings.additionalGameObjects, rigObject.transform);

			// The object stays inactive while components are added and configured. As a result,
			// the added IsoAliveRig's Awake and OnEnable run only at SetActive(true), when its
			// fields are already assigned.
			rigObject.SetActive(false);

			LODGroup lodGroup = rigObject.GetComponent<LODGroup>();
			if (lodGroup != null)
			{
				// Destroy is deferred to the end of the frame, so the LODGroup stays attached for
				// the rest of this call.
				Object.Destroy(lodGroup);
			}

			Animator animator = AddAnimator(rigSettings, rigObject);
			AnimatorTransformCompensator transformCompensator = AddCompensator(rigSettings, rigObject);

			Assets.Scripts.Lobby.IsoAliveRig aliveRig = AddIsoAliveRig(rigSettings, rigObject, animator, transformCompensator);
			ApplyMaterials(rigSettings.materials, rigObject.transform);
			
            rigObject.SetActive(true);

            return aliveRig;
        }

        private static GameObject SpawnGameObject(IsoAliveRigSettings rigSettings, Transform parent)
        {
            GameObject rigSettingsGameObject = rigSettings.RigObject;
            // The clone is renamed to the settings' name, which replaces Unity's "(Clone)" suffix.
            GameObject rigObject = Object.Instantiate(rigSettingsGameObject, parent) as GameObject;
            rigObject.name = rigSettings.name;
            return rigObject;
        }

		private static Animator AddAnimator(IsoAliveRigSettings rigSettings, GameObject gameObject)
		{
			// The prefab must already carry an Animator, because only its controller is replaced
			// here.
			Animator animator = gameObject.GetComponent(typeof(Animator)) as Animator;
			animator.runtimeAnimatorController = GetAnimatorController(rigSettings);
			return animator;
		}

		private static RuntimeAnimatorController GetAnimatorController(IsoAliveRigSettings rigSettings)
		{
			RuntimeAnimatorController animator = rigSettings.AnimatorController;
			AssetBundles.AnimReplacementContainer arc = AssetBundles.AnimReplacementContainer.Instance;

			if (arc != null)
			{
				// When an AnimReplacementContainer instance exists, the controller it returns is
				// used in place of the one from the settings.
				animator = arc.GetOverrideAnimatorController(animator);
			}

			return animator;
		}

		private static AnimatorTransformCompensator AddCompensator(IsoAliveRigSettings rigSettings, GameObject gameObject)
		{
			// With no bone root name, the rig gets no compensator and its transformCompensator
			// stays null.
			if (string.IsNullOrEmpty(rigSettings.compensatorBoneRootName)) return null;

			AnimatorTransformCompensator compensator = gameObject.AddComponent(typeof(AnimatorTransformCompensator)) as AnimatorTransformCompensator;
			compensator.boneRoot = GetChild(rigSettings.compensatorBoneRootName, gameObject.transform);
			// Only x and y position and local y rotation are enabled; z position and x and z
			// rotation stay off.
			compensator.xPos = true;
			compensator.yPos = true;
			compensator.zPos = false;
			compensator.localAngles = true;
			compensator.xRot = false;
			compensator.yRot = true;
			compensator.zRot = false;
			return compensator;
		}

		private static Assets.Scripts.Lobby.IsoAliveRig AddIsoAliveRig(IsoAliveRigSettings rigSettings, GameObject gameObject, Animator animator, AnimatorTransformCompensator compensator)
		{
			Assets.Scripts.Lobby.IsoAliveRig rig = gameObject.AddComponent(typeof(Assets.Scripts.Lobby.IsoAliveRig)) as Assets.Scripts.Lobby.IsoAliveRig;
			Transform objTransform = gameObject.transform;

			rig.transformCompensator = compensator;
			rig.animator = animator;
			rig.shadowWorldDist = rigSettings.shadowWorldDist;
			rig.turnLeftClipName = rigSettings.turnLeftClipName;
			rig.materialTextureName = rigSettings.materialTextureName;
			rig.DefaultState = rigSettings.defaultStateName;
			rig.triggerStatePairList = rigSettings.triggerStatePairList;

			// Child references are resolved by name under the rig root, after the extra objects
			// have been attached.
			rig.shadowFollowTarget = GetChild(rigSettings.shadowFollowTargetName, objTransform);
			rig.allSwitchableGameObjects = GetChildObjects(rigSettings.switchableObjectsNames, objTransform);
			rig.viewStatesList = GetViewStates(rigSettings, objTransform);
			rig.lodsObjects = GetLodsObjects(rigSettings, objTransform);
			rig.particles = GetParticles(gameObject);

			return rig;
		}

        private static GameObject[] GetChildObjects(string[] objectNames, Transform transform)
		{
			GameObject[] gameObjects = new GameObject[objectNames.Length];
			for (int i = 0; i < objectNames.Length; i++)
			{
				gameObjects[i] = GetChild(objectNames[i], transform).gameObject;
			}
			return gameObjects;
		}

		/// <summary>
		/// Transform.Find matches a direct child by name and accepts slash-separated paths for
		/// deeper ones. The exception message names both the child and the parent that was
		/// searched.
		/// </summary>
		private static Transform GetChild(string childName, Transform transform)
		{
			Transform temp = transform.Find(childName);
			if (temp == null) throw new System.Exception("Failed to find child " + childName + " in " + transform.name);
			return temp;
		}

		private static IsoAliveViewState[] GetViewStates(IsoAliveRigSettings rigSettings, Transform transform)
		{
			IsoAliveViewState[] viewStates = new IsoAliveViewState[rigSettings.viewStates.Length];
			for (int i = 0; i < rigSettings.viewStates.Length; i++)
			{
				viewStates[i] = CreateViewState(rigSettings.viewStates[i], transform);
			}
			return viewStates;
		}

		/// <summary>
		/// stateTexture and transitionMaterial are read through .Asset, and an asset of another
		/// type becomes null through the as casts.
		/// </summary>
		private static IsoAliveViewState CreateViewState(IsoAliveViewStateDescription stateDescription, Transform transform)
		{
			return new IsoAliveViewState
			{
				activeGameObjects = GetChildObjects(stateDescription.activeGameObjectsNames, transform),
				isSignificant = stateDescription.isSignificant,
				overrideTexture = stateDescription.overrideTexture,
				showParticlesOnAppear = stateDescription.showParticlesOnAppear,
				stateName = stateDescription.stateName,
				stateTexture = stateDescription.stateTexture.Asset as Texture,
				transitionMaterial = stateDescription.transitionMaterial.Asset as Material,
				transitionTime = stateDescription.transitionTime,
				transitionTo = stateDescription.transitionTo
			};
		}

        /// <summary>
        /// Each entry pairs a low-poly child and a high-poly child, and both names must resolve.
        /// </summary>
        private static LodsObject[] GetLodsObjects(IsoAliveRigSettings rigSettings, Transform transform)
		{
			LodsObject[] lodsobjects = new LodsObject[rigSettings.lodsObjectsNames.Length];
			for (int i = 0; i < rigSettings.lodsObjectsNames.Length; i++)
			{
				lodsobjects[i] = new LodsObject();
				lodsobjects[i].LowLOD = GetChild(rigSettings.lodsObjectsNames[i].lowPolyName, transform).gameObject;
				lodsobjects[i].HighLOD = GetChild(rigSettings.lodsObjectsNames[i].highPolyName, transform).gameObject;
			}
			return lodsobjects;
		}

		private static GameObject[] SpawnAdditionalGameObjects(IsoAliveRigSettings.AdditionalGameObject[] additionalGameObjects, Transform transform)
		{
			GameObject[] gameObjects = new GameObject[additionalGameObjects.Length];
			for (int i = 0; i < additionalGameObjects.Length; i++)
			{
				// An empty parentName attaches the extra object to the rig root; otherwise it goes
				// under the named child.
				Transform parent = string.IsNullOrEmpty(additionalGameObjects[i].parentName) ? transform : GetChild(additionalGameObjects[i].parentName, transform);
                gameObjects[i] = Object.Instantiate(additionalGameObjects[i].gameObject.Asset as GameObject, parent) as GameObject;
				Transform goTransform = gameObjects[i].transform;
				// Position, rotation and scale are set after parenting, so they are relative to
				// that parent.
				goTransform.localPosition = additionalGameObjects[i].localPosition;
				goTransform.localEulerAngles = additionalGameObjects[i].localEulerAngles;
				goTransform.localScale = additionalGameObjects[i].localScale;
			}
			return gameObjects;
		}

		private static ParticleSystem[] GetParticles(GameObject gameObject)
		{
			// Passing true also collects particle systems on inactive children.
			return gameObject.GetComponentsInChildren<ParticleSystem>(true);
		}

		private static void ApplyMaterials(IsoAliveRigSettings.MaterialsAndTarget[] materials, Transform transform)
		{
			for (int i = 0; i < materials.Length; i++)
			{
				Renderer renderer = GetChild(materials[i].rendererName, transform).GetComponent(typeof(Renderer)) as Renderer;
				Material[] temp = new Material[materials[i].materials.Length];
				for (int j = 0; j < materials[i].materials.Length; j++)
				{
					temp[j] = materials[i].materials[j].Asset as Material;
				}
				// The whole array is assigned because Renderer.materials returns a copy, so
				// editing its elements would not reach the renderer.
				renderer.materials = temp;
			}
		}
    }
}
