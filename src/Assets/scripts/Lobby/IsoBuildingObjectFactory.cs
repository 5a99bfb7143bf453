/*
 * Spawns the building object configured for an iso field object and state, as a coroutine whose
 * last yielded value is the result. GetIsoBuildingObject picks the first entry in buildingObjects
 * that matches the object's name, the requested state and the player's focus group, then chooses a
 * spawn point. It runs LoadBuildingObject through CoroutineWithData to fetch the prefab's
 * IsoStaticBuildingObject from an asset bundle. The copy is returned inactive, with iso positions
 * copied from the prefab and its own clone of buildingBark.
 */
using Assets.Modules.utils.singletone;
using Assets.scripts.Controllers.UserProfileControllers;
using AssetBundles;
using IsoTools;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.Lobby
{
	public class IsoBuildingObjectFactory : MonoBehaviour
	{
		public enum BuildType
		{
			unknown,
			buildingObject,
			fall,
			alpha,
			crossAlpha,
			crossRiseAlpha,
			SpineAnim,
		}

		public const string BUILDING_OBJECTS_FOLDER = "Assets/_iso_common/BuildingObjects/";


		/// <summary>
		/// Maps an iso object name to a prefab, limited to the listed states and focus groups; an
		/// empty array means no limit.
		/// </summary>
		[System.Serializable]
		public struct BuildObjectFactoryParams
		{

			public string isoObjectName;

			public string bundleName;
			public string buildingObjectName;

			public string[] availableStates;
			public string[] focusGroups;
		}

		public IsoStaticBuildBark buildingBark;
		public Transform barkRoot;

		public BuildObjectFactoryParams[] buildingObjects;

		public IEnumerator GetIsoBuildingObject(IsoFieldObject isoObject, string stateName)
		{
			for (int i = 0; i < buildingObjects.Length; i++)
			{
				if (isoObject.Name != buildingObjects[i].isoObjectName)
				{
					continue;
				}
				bool available = false;
				if (buildingObjects[i].availableStates.Length == 0)
				{
					available = true;
				}
				else
				{
					for (int a = 0; a < buildingObjects[i].availableStates.Length; a++)
					{
						if (buildingObjects[i].availableStates[a] == stateName)
						{
							available = true;
							break;
						}
					}
				}
				// The player's questsFocusGroup, as text, must equal one of the listed groups.
				if (available && buildingObjects[i].focusGroups.Length > 0)
				{
					available = false;
					var focus = Singleton<UserProfileController>.Instance.UserProfile.FocusGroup.questsFocusGroup.ToString();
					for (int a = buildingObjects[i].focusGroups.Length - 1; a >= 0; a--)
					{
						var fName = buildingObjects[i].focusGroups[a];
						if (focus == fName)
						{
							available = true;
							break;
						}
					}
				}
				if (available == false)
				{
					continue;
				}

				Vector3 buildPos;
				Transform parent;
				// The spawn point is an explicit anchor transform if there is one. Otherwise it is
				// the screen point of the centre of the iso footprint: position (2,2,0) and size
				// (4,2,1) give (4,3,0.5) before conversion. Failing both, it is the object's own
				// transform.
				if (isoObject.buildingObjectPos != null)
				{
					buildPos = isoObject.buildingObjectPos.position;
					parent = isoObject.buildingObjectPos;
				}
				else if (isoObject.isoObject != null)
				{
					buildPos = isoObject.isoObject.isoWorld.IsoToScreen(isoObject.isoObject.position + isoObject.isoObject.size * 0.5f);
					parent = isoObject.transform;
				}
				else {
					buildPos = isoObject.transform.position;
					parent = isoObject.transform;
				}


				CoroutineWithData cd = new CoroutineWithData(this, LoadBuildingObject(buildingObjects[i].bundleName, buildingObjects[i].buildingObjectName));
				yield return cd.coroutine;


				IsoStaticBuildingObject loadedObject = cd.result as IsoStaticBuildingObject;
				// A failed load ends the search with null; later entries are not tried.
				if (loadedObject == null)
				{
					yield return null;
					yield break;
				}


				#region GETTING_OBJECT_COPY
				IsoStaticBuildingObject retval = null;
				// Prefabs with their own iso object keep the prefab's placement and get no parent;
				// all others go to the spawn point under the chosen parent.
				if (loadedObject.hasIsoObjectInside)
				{
					retval = Instantiate(loadedObject);
				}
				else
				{
					retval = Instantiate(loadedObject, buildPos, Quaternion.identity, parent);
				}

				retval.gameObject.SetActive(false);
				// put iso object info!
				IsoObject[] originalIsoObjects = loadedObject.GetComponentsInChildren<IsoObject>(true);
				IsoObject[] spawnedIsoObjects = retval.GetComponentsInChildren<IsoObject>(true);
				// Copies iso positions by index. This relies on the prefab and its copy listing
				// their IsoObject components in the same order, inactive ones included.
				for (int a = 0; a < originalIsoObjects.Length; a++)
				{
					spawnedIsoObjects[a].position = originalIsoObjects[a].position;
				}

				retval.bark = buildingBark.MakeAnotherOne();

				#endregion

				yield return retval;
				yield break;
			}

			// Reached when no entry matched or passed its filters.
			yield return null;
		}

		private IEnumerator LoadBuildingObject(string bundleName, string buildingObjectName)
		{
			// The asset is looked up by path: a name such as Tower becomes
			// Assets/_iso_common/BuildingObjects/Tower.prefab. A missing prefab or component is
			// logged and yields null.
			CoroutineWithData cd = new CoroutineWithData(this, Singleton<CommonAssetBundleManager>.Instance.LoadAssetFromBundleAsync(bundleName, BUILDING_OBJECTS_FOLDER + buildingObjectName + ".prefab"));
			yield return cd.coroutine;

			GameObject loadedPrefab = cd.result as GameObject;
			if (loadedPrefab == null)
			{
				DebugConsole.Log("There is no building object " + buildingObjectName + " in bundle " + bundleName);
				yield return null;
				yield break;
			}

			IsoStaticBuildingObject buildingObject = loadedPrefab.GetComponent<IsoStaticBuildingObject>();
			if (buildingObject == null)
			{
				DebugConsole.Log("There is no building object component " + buildingObjectName + " in bundle " + bundleName);
				yield return null;
				yield break;
			}

			yield return buildingObject;
		}
	}
}
