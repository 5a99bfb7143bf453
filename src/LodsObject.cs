/*
 * Serializable low/high detail pair; IsoAliveRig.Init activates one side per pair.
 */
using System;
using UnityEngine;

[Serializable]
public class LodsObject
{
	[SerializeField] public GameObject LowLOD;
	[SerializeField] public GameObject HighLOD;
}
