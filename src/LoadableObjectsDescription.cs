using System.Collections.Generic;
using Assets.modules.utils.Json;
using UnityEngine;

/// <summary>
/// Tells which asset bundle holds each loadable object. Read from a text asset in Resources that
/// holds one JSON object of object name to bundle name.
/// </summary>
public class LoadableObjectsDescription
{
	private readonly Dictionary<string, string> bundlesByObjectName = new Dictionary<string, string>();

	/// <summary>
	/// A missing text asset gives an empty description.
	/// </summary>
	public static LoadableObjectsDescription Load(string resourceName)
	{
		var description = new LoadableObjectsDescription();
		var asset = Resources.Load(resourceName) as TextAsset;
		if (asset == null)
		{
			Debug.LogWarning("Can not load objects description " + resourceName);
			return description;
		}

		JSONNode json = JSON.Parse(asset.text);
		if (json == null)
		{
			return description;
		}
		foreach (var pair in json.AsObject)
		{
			var item = (KeyValuePair<string, JSONNode>)pair;
			description.bundlesByObjectName[item.Key] = item.Value.Value;
		}
		return description;
	}

	/// <summary>
	/// Null for an object the description does not list.
	/// </summary>
	public string GetBundle(string objectName)
	{
		string bundleName;
		bundlesByObjectName.TryGetValue(objectName, out bundleName);
		return bundleName;
	}
}
