/*
 * At Start, writes every serialized key and its integer value into the Dialogue System's Lua
 * variables through DialogueLua.SetVariable.
 */
using System;
using System.Collections.Generic;
using PixelCrushers.DialogueSystem;
using UnityEngine;

public class FakeUDSetterForLuaBase : MonoBehaviour
{
	[SerializeField]
	private List<KeyValuePair> Variables;

	private void Start ()
	{
		for (int i = 0; i < Variables.Count; i++)
		{
			DialogueLua.SetVariable(Variables[i].key, Variables[i].value);
		}		
	}

	[Serializable]
	public struct KeyValuePair
	{
		[SerializeField]
		public string key;
		[SerializeField]
		public int value;
	}
}
