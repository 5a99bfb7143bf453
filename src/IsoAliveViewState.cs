/*
 * Serializable description of one rig appearance: its active objects, optional texture swap,
 * particles, transition material and significance.
 */
using System;
using UnityEngine;

[Serializable]
public class IsoAliveViewState
{
	public string stateName;
	public GameObject[] activeGameObjects;
	public bool overrideTexture;
	public Texture stateTexture;
	public bool showParticlesOnAppear;
	public bool isSignificant;
	public string transitionTo;
	public Material transitionMaterial;
	public float transitionTime = 1f;
}
