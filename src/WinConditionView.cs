/*
 * Base view for a win condition that holds its model and runtime condition and shows a complete or
 * fail marker.
 */
using Assets.scripts.inGame;
using Assets.scripts.Sounds;
using UnityEngine;

public abstract class WinConditionView : MonoBehaviour {

  public UILabel countLabel;
  public GameObject completeChecker;
  public GameObject failChecker;
  
  public WinConditionModel WinConditionModel {
    get;
    private set;
  }

  public WinCondition winCondition {
    get;
    protected set;
  }

  public SoundEvent SoundOnComplete;

  /// <summary>
  /// Registering here makes Start skip its own RegisterComponents call later.
  /// </summary>
  public virtual void setWinConditionModel(WinConditionModel wcModel) {
    WinConditionModel = wcModel;
    RegisterComponents();
  }

  /// <summary>
  /// The sound plays only when one is assigned.
  /// </summary>
  public virtual void markAsCompleted() {
    countLabel.gameObject.SetActive(false);
    completeChecker.SetActive(true);
    if (SoundOnComplete != null) {
      SoundOnComplete.Play();
    }
  }
  public virtual void markAsUncompleted() {
    countLabel.gameObject.SetActive(false);
    failChecker.SetActive(true);
  }

	public virtual void SetWinCondition(WinCondition wc) {
	  winCondition = wc;
	}

  /// <summary>
  /// Registers only when no model was set, so a view never given a model still gets its components.
  /// </summary>
  protected virtual void Start() {
    if (WinConditionModel == null) {
      RegisterComponents();
    }
  }

  protected virtual void RegisterComponents() {}
}
