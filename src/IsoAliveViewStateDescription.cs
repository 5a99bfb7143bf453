/// <summary>
/// Serializable settings for one view state: which child objects to activate, an optional texture,
/// particles, and the transition time, target and material.
/// </summary>
[System.Serializable]
public class IsoAliveViewStateDescription
{
	public string   stateName;
	public string[] activeGameObjectsNames;

	public bool           overrideTexture;
	public AssetReference stateTexture;

	public bool showParticlesOnAppear = false;

	public float transitionTime = 1.0f;
	public bool  isSignificant;

    public string transitionTo;
    public AssetReference transitionMaterial;
}
