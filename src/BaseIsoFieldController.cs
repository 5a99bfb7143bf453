/*
 * Field-wide registry and router built on objectByName, which maps names to field objects. It
 * sends save requests to IsoSaveManager, looks up objects by name, finds the composite that holds
 * a given object, and opens the rush popup for the outermost composite parent. Instance is found
 * with FindObjectOfType on first use and then cached. EnableIsoAlives and DisableIsoAlives switch
 * the dialogue bark UI together with every IsoAlive in someObjects. Start and FindNearestTile are
 * empty virtual hooks here.
 */
using System;
using System.Collections.Generic;
using Assets.modules.utils.Json;
using Assets.Modules.PopupManager;
using Assets.Modules.utils.singletone;
using Assets.Scripts.Lobby;
using Assets.Scripts.Popups;
using PixelCrushers.DialogueSystem;
using UnityEngine;

public class BaseIsoFieldController : MonoBehaviour
{
	[Header("Объект с тайлами")]
	public Transform tileContainer;

	/// <summary>
	/// Stays null while the scene has no controller, so every Instance call searches the scene
	/// again until one is found.
	/// </summary>
	private static BaseIsoFieldController instance;

	protected const string savePrefFieldObjects = "savePrefFieldObjects";

	public string buildRushPopupName = "BuildRushPopup/BuildRushPopup";

	[Header("Размеры поля в тайлах")]
	public int sizeW = 20;

	public int sizeH = 20;

	[NonSerialized]
	public List<IsoAlive> someObjects = new List<IsoAlive>();

	/// <summary>
	/// Registry keyed by object name, read by lookups, saves, Objects and the composite search.
	/// </summary>
	protected Dictionary<string, IsoFieldObject> objectByName = new Dictionary<string, IsoFieldObject>();

	public static BaseIsoFieldController Instance
	{
		get
		{
			if (instance == null)
			{
				instance = UnityEngine.Object.FindObjectOfType<BaseIsoFieldController>();
			}
			return instance;
		}
	}

	public bool Initialized { get; protected set; }

	/// <summary>
	/// Builds a new list on each call, so callers can change it without touching the registry; the
	/// order follows dictionary enumeration.
	/// </summary>
	public List<IsoFieldObject> Objects
	{
		get
		{
			List<IsoFieldObject> list = new List<IsoFieldObject>(objectByName.Count);
			foreach (KeyValuePair<string, IsoFieldObject> item in objectByName)
			{
				list.Add(item.Value);
			}
			return list;
		}
	}

	protected static BaseGEManager GEM
	{
		get
		{
			return ComponentProvider.GetProviderComponent(typeof(BaseGEManager)) as BaseGEManager;
		}
	}

	/// <summary>
	/// Saves only IsoAlive entries and passes false as the second argument, where SaveIsoObject and
	/// SaveFieldObjects pass true; does nothing without a save manager.
	/// </summary>
	public void SaveIsoAlives()
	{
		IsoSaveManager instance = IsoSaveManager.Instance;
		if (instance == null)
		{
			return;
		}
		foreach (KeyValuePair<string, IsoFieldObject> item in objectByName)
		{
			if (item.Value is IsoAlive)
			{
				instance.RequestObjectSaving(item.Value, false);
			}
		}
	}

	public void SaveIsoObject(IsoFieldObject obj)
	{
		IsoSaveManager instance = IsoSaveManager.Instance;
		if (instance != null)
		{
			instance.RequestObjectSaving(obj, true);
		}
	}

	public void SaveFieldObjects()
	{
		IsoSaveManager instance = IsoSaveManager.Instance;
		if (instance == null)
		{
			return;
		}
		foreach (KeyValuePair<string, IsoFieldObject> item in objectByName)
		{
			instance.RequestObjectSaving(item.Value, true);
		}
	}

	/// <summary>
	/// Walks compositeParent up to the root, so the popup gets the outermost object's name together
	/// with the clicked building object.
	/// </summary>
	public void ShowRushPopup(AbstractIsoStaticObject obj, IsoStaticBuildingObject buildingObject)
	{
		AbstractIsoStaticObject topParent = obj;
		while (topParent.compositeParent != null)
		{
			topParent = topParent.compositeParent;
		}
		Singleton<PopupManager>.Instance.OpenPopup(buildRushPopupName, delegate(Popup popup)
		{
			(popup as BuildRushPopup).Setup(topParent.Name, buildingObject);
		});
	}

	/// <summary>
	/// The rush and the save both apply to TopParent of the named object, not to the object itself.
	/// </summary>
	public void RushBuilding(string target)
	{
		AbstractIsoStaticObject abstractIsoStaticObject = GetIsoFieldObjectByName(target) as AbstractIsoStaticObject;
		abstractIsoStaticObject.TopParent.RushBuilding();
		SaveIsoObject(abstractIsoStaticObject.TopParent);
	}

	/// <summary>
	/// Logs and returns null for a null or unknown name, so callers must check the result.
	/// </summary>
	public IsoFieldObject GetIsoFieldObjectByName(string objName)
	{
		if (objName != null && objectByName.ContainsKey(objName))
		{
			return objectByName[objName];
		}
		Debug.Log("Field without object: " + objName);
		return null;
	}

	/// <summary>
	/// Scans every composite's GroupObjects for this exact reference and returns the first match,
	/// or null when none holds it.
	/// </summary>
	public CompositeIsoStaticObject GetCompositeStaticObjectBy(AbstractIsoStaticObject content)
	{
		foreach (KeyValuePair<string, IsoFieldObject> item in objectByName)
		{
			if (item.Value is CompositeIsoStaticObject)
			{
				CompositeIsoStaticObject compositeIsoStaticObject = item.Value as CompositeIsoStaticObject;
				for (int i = 0; i < compositeIsoStaticObject.GroupObjects.Count; i++)
				{
					if (compositeIsoStaticObject.GroupObjects[i] == content)
					{
						return compositeIsoStaticObject;
					}
				}
			}
		}
		return null;
	}

	protected virtual void Start()
	{
	}

	public virtual TileLight FindNearestTile(float fx, float fy)
	{
		return null;
	}

	/// <summary>
	/// Reactivates the bark conversation UI, then calls Show on each IsoAlive; DisableIsoAlives
	/// does the reverse with Hide.
	/// </summary>
	public virtual void EnableIsoAlives()
	{
		DialogueManager.DisplaySettings.barkConversationUI.gameObject.SetActive(true);
		foreach (IsoAlive someObject in someObjects)
		{
			someObject.Show();
		}
	}

	public virtual void DisableIsoAlives()
	{
		DialogueManager.DisplaySettings.barkConversationUI.gameObject.SetActive(false);
		foreach (IsoAlive someObject in someObjects)
		{
			someObject.Hide();
		}
	}
}
