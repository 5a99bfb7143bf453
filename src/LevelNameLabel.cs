using UnityEngine;
using Assets.scripts.inGame.InGameCycleController;
using Assets.Modules.utils.singletone;

/// <summary>
/// Writes the current level's title into a label. If the in-game controller is still notInited or
/// inited at Start, the label waits for the first state change past those states, sets the title
/// and unsubscribes.
/// </summary>
public class LevelNameLabel : MonoBehaviour {
	[SerializeField]
	private UILabel levelLabel;
	[SerializeField]
	private bool makeDashes;

	private AbstractInGameCycleController inGameCycleController;

	void Start() {
		inGameCycleController = (AbstractInGameCycleController)SceneComponentProvider.GetComponent(typeof(AbstractInGameCycleController));

		// With no controller or no label, the component does nothing.
		if (inGameCycleController == null || levelLabel == null)
			return;

		if (inGameCycleController.CurrentInGameState == AbstractInGameCycleController.InGameState.notInited || 
			inGameCycleController.CurrentInGameState == AbstractInGameCycleController.InGameState.inited) {
			inGameCycleController.CurrentInGameStateChangeEventHandler += OnChangeState;
		} else if(makeDashes) {
			// makeDashes wraps the title, e.g. "Level 5" becomes "-Level 5-".
			levelLabel.text = "-" + inGameCycleController.CurrentLvl.Title + "-";						
		} else {
			levelLabel.text = inGameCycleController.CurrentLvl.Title;
		}
	}

	void OnChangeState(AbstractInGameCycleController.InGameState oldState, AbstractInGameCycleController.InGameState newState) {
		// Moves into notInited or inited are ignored. The first other state sets the text once.
		if(newState == AbstractInGameCycleController.InGameState.notInited || newState == AbstractInGameCycleController.InGameState.inited) 
			return;
		
		inGameCycleController.CurrentInGameStateChangeEventHandler -= OnChangeState;
		levelLabel.text = inGameCycleController.CurrentLvl.Title;
	}

	/// <summary>
	/// Removes the handler if the state never advanced before this object was destroyed.
	/// </summary>
	void OnDestroy() {
		if(inGameCycleController != null) {
			inGameCycleController.CurrentInGameStateChangeEventHandler -= OnChangeState;
		}
	}
}
