/*
 * Adds a component of the original's runtime type to destination and copies its public fields by
 * reflection; properties and non-public fields are skipped.
 */
using System;
using UnityEngine;

public class GameObjectSomeUtils
{

	public static Component CopyComponent(Component original, GameObject destination)
	{
		System.Type type = original.GetType();
		Component copy = destination.AddComponent(type);
		System.Reflection.FieldInfo[] fields = type.GetFields();
		foreach (System.Reflection.FieldInfo field in fields)
		{
			field.SetValue(copy, field.GetValue(original));
		}
		return copy;
	}

}
