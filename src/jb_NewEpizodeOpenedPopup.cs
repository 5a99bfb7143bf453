using Assets.Modules.PopupManager;
using UnityEngine;

public class jb_NewEpizodeOpenedPopup : BaseNGUIPopup {
	protected override void Start()
	{
		base.Start();
	}

	// Update is called once per frame
	void Update () {
		
	}
	
	public void OnContinueTravel()
	{
		Debug.Log("Close button clicked");
		onCloseButton();
	}
}
