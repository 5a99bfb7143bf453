/*
 * Holds the saved iso-object models grouped by location name in a ScriptableObject loaded from
 * Resources, plus two fixed models for the saved game and saved prefs. SaveLocation replaces or
 * appends a group, SaveAlives records every IsoAlive found in the loaded scenes under
 * "ISO_ALIVES", and GetIsoModels flattens all groups and appends the two fixed models.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = System.Random;

public class IsoObjectsModelCollection : ScriptableObject
{
	public const string ASSET_PATH = "Assets/_iso_common/Resources/IsoObjectModelCollection.asset";
	public const string RESOURCE_FILENAME = "IsoObjectModelCollection";

	public static IsoObjectsModelCollection _instance;

	public static IsoObjectsModelCollection Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = LoadAsResource();
			}

			return _instance;
		}
	}

	public static IsoObjectsModelCollection LoadAsResource()
	{
		return Resources.Load<IsoObjectsModelCollection>(RESOURCE_FILENAME);
	}

	public List<LocationModelCollection> locationCollections = new List<LocationModelCollection>();

	public IsoModel SaveModel = new IsoModel(0, "SAVED_GAME") {type = IsoModel.ISO_STATIC};

	public IsoModel SavePrefsModel = new IsoModel(0, "SAVED_PREFS") {type = IsoModel.ISO_STATIC};

	public void Flush()
	{
		locationCollections = new List<LocationModelCollection>();
	}

	public void SaveLocation(string locationName, List<IsoModel> models)
	{
		// The first group with the same name gets the given list itself, not a copy; a new name
		// appends a new group.
		foreach (LocationModelCollection collection in locationCollections)
		{
			if (collection.locationName == locationName)
			{
				collection.models = models;
				return;
			}
		}

		locationCollections.Add(new LocationModelCollection {locationName = locationName, models = models});
	}

	public void SaveAlives()
	{
		var models = new List<IsoModel>();

		// Each model gets id 0, the object's Name and a type looked up by the object's runtime
		// class.
		var alives = FindObjectsOfType<IsoAlive>();
		foreach (var alive in alives)
		{
			var model = new IsoModel(0, alive.Name)
			{
				type = IsoModel.NamesByType[alive.GetType()]
			};

			models.Add(model);
		}

		SaveLocation("ISO_ALIVES", models);
	}

	[Serializable]
	public class LocationModelCollection
	{
		public string locationName;

		public List<IsoModel> models = new List<IsoModel>();
	}

	public List<IsoModel> GetIsoModels()
	{
		var list = new List<IsoModel>();
		foreach (LocationModelCollection collection in locationCollections)
		{
			list.AddRange(collection.models);
		}

		// The two fixed models always come last, after every location's models.
		list.Add(SaveModel);
		list.Add(SavePrefsModel);
		return list;
	}
}
