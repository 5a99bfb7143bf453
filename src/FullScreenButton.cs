/*
 * Toggles the screen between fullscreen and windowed from OnClick, and shows iconOn while windowed
 * or iconOff while fullscreen. Start and Update set the object inactive. CheckHint opens the
 * hintFullscreen popup through the PopupManager singleton unless the screen is fullscreen or
 * screen already matches the current state.
 */
using UnityEngine;

using Assets.Modules.utils.singletone;
using Assets.Modules.PopupManager;

public class FullScreenButton : MonoBehaviour
{

	[SerializeField]
	private Transform iconOn;
	[SerializeField]
	private Transform iconOff;

	[SerializeField]
	private string hintFullscreen;


		bool screen;

	
	private void Start()
	{
		gameObject.SetActive(false);
	}

	private void Update()
	{
		gameObject.SetActive(false);
	}

	private void UpdateIconState()
	{
		if (!Screen.fullScreen)
		{
			iconOn.gameObject.SetActive(true);
			iconOff.gameObject.SetActive(false);
		}
		else
		{
			iconOn.gameObject.SetActive(false);
			iconOff.gameObject.SetActive(true);
		}
	}
	
	private void CheckHint()
	{
		if(Screen.fullScreen || screen == Screen.fullScreen )
			return;

		screen = Screen.fullScreen;
		Singleton<PopupManager>.Instance.OpenPopup( hintFullscreen );
	}

	public void OnClick()
	{
		Screen.fullScreen = !Screen.fullScreen;
		screen = !Screen.fullScreen;
	}

}
