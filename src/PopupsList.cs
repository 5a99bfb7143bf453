/*
 * A ScriptableObject holding the popup name table, loaded lazily from Resources under the name
 * PopupsList and cached in a static field. Lookups match a popup's full name and return its path
 * or bundle, throwing when the name is absent. The asset-bundle popup factory uses both lookups to
 * locate prefabs.
 */
using UnityEngine;
using System;
using System.Collections.Generic;


public class PopupsList : ScriptableObject
{
	[Serializable]
	public class PopupsNameSetting
	{
		public string popupName;
		public string popupFullName;
		public string popupPath;
		public string popupBundle;

		public PopupsNameSetting(string name = "", string fullName = "", string path = "", string bundle = "")
		{
			popupName = name;
			popupFullName = fullName;
			popupPath = path;
			popupBundle = bundle;
		}
	}


	public List<PopupsNameSetting> popupsList = new List<PopupsNameSetting>();

  private string[] preloadPopup;
  
  private const string RES_BUNDLE = "res";

	#region Constants
	private const string RESOURCE_FOLDER = "Assets/Resources/";
	private const string ASSET_FILENAME = "PopupsList";
	private const string ASSET_PATH = RESOURCE_FOLDER + ASSET_FILENAME + ".asset";
	private const string POPUPS_FOLDER = "Assets/_Project/Res/popups";
	private const string RES_FOLDER = "Assets/_Project/Res";
	#endregion

	public static PopupsList _instance;
	public static PopupsList Instance 
	{
		get
		{
			// Loads on first access, and again whenever the cached value is null, for example when
			// Resources found no asset.
			if (_instance == null)
			{
				_instance = LoadAsResource();
			}
			return _instance;
		}
	}

	public static PopupsList LoadAsResource()
	{
		return Resources.Load<PopupsList>(ASSET_FILENAME);
	}

	// get path to popup by its name
	public string GetFullPath(string name)
	{
		// Lookup is by popupFullName, not popupName; with duplicates, the first entry in list
		// order wins.
		var s = popupsList.Find(p => p.popupFullName == name);
		if (s != null) return s.popupPath;
		else throw new Exception("No this popup :: " + name);
	}

	// get bundle name
	public string GetBandle(string fullname)
	{
		var s = popupsList.Find(p => p.popupFullName == fullname);
		if (s != null) return s.popupBundle;
		else throw new Exception("No bundle for popup :: " + fullname);
	}

	private string GetStringPopupFullName(string path)
	{
		string stt = path;
		// Strips RES_FOLDER plus its slash and the extension. For
		// Assets/_Project/Res/popups/BadLinkWindow.prefab, from is 20 and the result is
		// popups/BadLinkWindow.
		var from = RES_FOLDER.Length + 1;
		int lastpoint = path.LastIndexOf('.');
		var to = path.Length-from-(path.Length-lastpoint);

		return stt.Substring(from, to); 
	}
	private string GetStringPopupName(string path)
	{
		string stt = path; //Assets/_Project/Res/popups/BadLinkWindow.prefab
		// The same path gives BadLinkWindow, the text between the last slash and the last dot.
		var from = path.LastIndexOf('/') + 1;
		int lastpoint = path.LastIndexOf('.');
		var to = path.Length-from-(path.Length-lastpoint);

		return stt.Substring(from, to); 
	}
	

	private string GetStringPopupFolder(string path)
	{
		string stt = path; //Assets/_Project/Res/popups/BadLinkWindow.prefab
		var to = path.LastIndexOf('/');

		return stt.Substring(0, to); 
	}

	// On enable asset
	void OnEnable()
	{
        
	}
}
