/*
 * Shows an object by playing its tween forward and hides it by playing the tween in reverse.
 * IsShowIngame is set and ObjectAppeared is raised once the forward tween finishes. Awake
 * subscribes to the shuffle cycle controller found in the scene, and the object hides itself when
 * that controller reaches the finished state. The appearance sound plays at the start of Show or
 * at the moment of appearance, depending on playSoundOnStart.
 */
using System;
using Assets.modules.Sounds;
using Assets.Modules.utils.singletone;
using UnityEngine;

public class InGameLayerCompositionComponent : MonoBehaviour {

	public event Action<InGameLayerCompositionComponent> ObjectAppeared;

	public UITweener anim;

	public bool IsShowIngame { get; private set; }
	public bool playSoundOnStart;
	public string appearanceSoundEvent;

	/// <summary>
	/// Queried from the scene provider on each access, so it reflects whatever shuffle cycle
	/// controller is registered at that moment.
	/// </summary>
	Assets.scripts.inGame.InGameCycleController.AbstractInGameCycleController inGameCycleController
	{
		get
		{
			return (Assets.scripts.inGame.InGameCycleController.ShuffleInGameCycleController)SceneComponentProvider.GetComponent(typeof(Assets.scripts.inGame.InGameCycleController.ShuffleInGameCycleController));
		}
	}

	private void Awake()
	{
		if (inGameCycleController != null)
			inGameCycleController.CurrentInGameStateChangeEventHandler += onCurrentInGameStateChangeEvent;
	}

	void onCurrentInGameStateChangeEvent(Assets.scripts.inGame.InGameCycleController.AbstractInGameCycleController.InGameState prevState, Assets.scripts.inGame.InGameCycleController.AbstractInGameCycleController.InGameState currentState)
	{
		if (currentState == Assets.scripts.inGame.InGameCycleController.AbstractInGameCycleController.InGameState.finished)
		{
			this.Hide();
		}
	}

	public virtual void Show() {
		// Registered as a one-shot callback, so each Show fires OnObjectAppeared once and the
		// callback is removed after it runs.
		EventDelegate.Add(anim.onFinished, new EventDelegate(OnObjectAppeared), true);
		anim.PlayForward();

        if (playSoundOnStart && !String.IsNullOrEmpty(appearanceSoundEvent))
            Singleton<AudioManager>.Instance.SoundController.Play(appearanceSoundEvent, transform.position);
    }

	void Hide() {
		if (anim != null) { 
			// The callback is removed before reversing, so a finished reverse tween is not
			// reported as an appearance.
			EventDelegate.Remove(anim.onFinished, OnObjectAppeared);
			anim.PlayReverse(); 
		}
	}

	protected virtual void OnObjectAppeared() {
		IsShowIngame = true;

		// Complements the check in Show: the sound plays here only when it was not played at the
		// start, so it never plays twice for one appearance.
		if (!playSoundOnStart && !String.IsNullOrEmpty(appearanceSoundEvent))
			Singleton<AudioManager>.Instance.SoundController.Play(appearanceSoundEvent, transform.position);

		if (ObjectAppeared != null)
			ObjectAppeared(this);
	}
}
