/*
 * On Awake, grants a fixed amount of gold and hammer boosts by applying user-data modifications.
 * Init clones each accented object under the matching accent position and attaches the arrow to
 * the first clone. Resources are granted whenever the popup awakens, independent of Init.
 */
using UnityEngine;
using System.Collections.Generic;
using Assets.Modules.PopupManager;

public class BetaTestPopup : BaseNGUIPopup
{
    [SerializeField] GameObject arrow;
    [SerializeField] List<GameObject> accentPositions = new List<GameObject>();

	/// <summary>
	/// Amounts are serialized, so the inspector values override these defaults.
	/// </summary>
	[SerializeField] int hammersCount = 10;
	[SerializeField] int GoldCount = 25000;

    List<GameObject> accents = new List<GameObject>();

    public virtual void Init(List<GameObject> accentedObjects)
    {
        // Requires accentPositions to hold at least as many entries as accentedObjects.
        for (int i = 0; i < accentedObjects.Count; i++)
        {
            GameObject accent = NGUITools.AddChild(accentPositions[i], accentedObjects[i]);
            accents.Add(accent);
        }
        // Requires at least one accented object, because the arrow is parented to the first clone.
        arrow.transform.parent = accents[0].transform;
        arrow.transform.localPosition = new Vector3(0, 340, 0);
    }

	protected override void Awake()
	{
		base.Awake ();
		GiveResources();
	}

	private void GiveResources()
	{
		GetResource("gold", GoldCount);
		GetResource("boostHammer", hammersCount);
	}

	/// <summary>
	/// Looks up the ResourceModel by name, builds a modification that changes the resource by
	/// amount, and applies it through the user data manager.
	/// </summary>
	private void GetResource(string resourceName, int amount)
	{
		AbstractGEManager geManager = 
            (AbstractGEManager) Assets.Modules.utils.singletone.ComponentProvider.GetProviderComponent(typeof(AbstractGEManager));
        var mManager = (GEM.CommonGEModelManager) geManager.getModelManager();
        var udManager = (Assets.scripts.moduleImplementations.GEManagerImpl.geUserDataManager.QUAVATRAUserDataManger) (geManager.getUserDataManager());

        var resource =
            mManager.getModelByName(
                typeof(Assets.scripts.moduleImplementations.GEManagerImpl.geModelManager.models.ResourceModel), resourceName)
            as Assets.scripts.moduleImplementations.GEManagerImpl.geModelManager.models.ResourceModel;

		var mods = resource.ResourceUserData.CreateModificationByValue (amount, false);
		udManager.applayUDModifications (mods, true, false, false);
	}
}
