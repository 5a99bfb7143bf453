using UnityEngine;


using Assets.Modules.utils.singletone;
using Assets.Modules.PopupManager;


public class TestPopupCall : MonoBehaviour {
	
	public string popupResourcePath;
	
	// Use this for initialization
	void Start () {
		// Opens the popup at popupResourcePath as soon as this object starts.
		Singleton<PopupManager>.Instance.OpenPopup(popupResourcePath);
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
