/*
 * Turns a life-purchase button off by comparing its serialized life amount with the life
 * resource's maximum, read once in Awake. When the amount does not exceed the maximum, Start
 * disables the button and lowers its default alpha. Click clears the button's handlers and
 * disables it only when the amount exceeds the maximum.
 */
using UnityEngine;
using Assets.scripts.moduleImplementations.GEManagerImpl.geModelManager.models;
using Assets.scripts.moduleImplementations.GEManagerImpl.geUserDataManager;
using Assets.Modules.utils.singletone;
using UnityUtils.GameEventModule;

public class ButtonLifes : MonoBehaviour
{
	[SerializeField] int _livesGet;

	private UIButton _button;
    private int _maxLifeResourceValue;

	void Awake()
	{
		_button = GetComponent<UIButton>();
		var gm = ComponentProvider.GetProviderComponent(typeof(AbstractGEManager)) as AbstractGEManager;
		var mm = gm.getModelManager() as GEM.CommonGEModelManager;
        var lifeResource = mm.LifeResource;
        // The maximum is read once here, so Start and Click both compare against this cached
        // value.
        _maxLifeResourceValue = lifeResource.ResourceUserData.MaxValue;
	}

	void Start () 
	{
		if (_livesGet > _maxLifeResourceValue)
	        return;
        _button.enabled = false;
		_button.SetState(UIButtonColor.State.Disabled, true);

		// The half alpha is applied only when the button has a second child.
		if (_button.transform.childCount > 1 && _button.transform.GetChild(1) != null)
	        PriceChangeAlpha();
    }

	public void Click()
	{
		if (_livesGet <= _maxLifeResourceValue)
			return;
		_button.onClick.Clear();
		_button.enabled = false;
	}

	void PriceChangeAlpha()
	{
		_button.defaultColor = new Color(_button.defaultColor.r, _button.defaultColor.g, _button.defaultColor.b, 0.5f);
	}
}
