/*
 * Keeps this object's UIButton enabled only while the shuffle cycle controller reports the paused
 * or resumed state. The button starts disabled, and any other state disables it again.
 */
using Assets.Modules.utils.singletone;
using Assets.scripts.inGame;
using Assets.scripts.inGame.InGameCycleController;
using Assets.subProjects.PlushCrush.Ingame;
using UnityEngine;

public class PCBlockButtonInGame : MonoBehaviour
{
  ShuffleInGameCycleController _inGameCycleController;
  UIButton _button;

  void Start()
  {
    // In editor mode nothing is subscribed, so the button stays as configured.
    if (LobbyToInGamePasser.getInstance().IsEditor)
      return;

    _inGameCycleController = (ShuffleInGameCycleController)SceneComponentProvider.GetComponent(typeof(ShuffleInGameCycleController));
    _inGameCycleController.CurrentInGameStateChangeEventHandler += InGameStateChange;
    _button = GetComponent<UIButton>();
		_button.enabled = false;
  }

	//enable button in levels
	void InGameStateChange(AbstractInGameCycleController.InGameState prevState,
  AbstractInGameCycleController.InGameState currentState)
	{
		if (currentState == AbstractInGameCycleController.InGameState.paused ||
			currentState == AbstractInGameCycleController.InGameState.resumed)
			{
				_button.enabled = true;
			}
    else
    {
      _button.enabled = false;
    }
	}
}
