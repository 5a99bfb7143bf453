/*
 * Sets up a time-restoring screen showing the level's first block win condition and a bonus
 * character. Initialize creates the condition view through the factory controller, and Start adds
 * the character for the last run level. The condition view is hidden on disable and destroyed
 * together with this object.
 */
using System.Collections.Generic;
using Assets.Modules.utils.TypeUtils;
using Assets.scripts.inGame;
using Assets.scripts.inGame.inGameResource;
using Assets.scripts.lobby.popups.bonusCharacterViewFactory;
using Assets.scripts.lobby.popups.winConditionsViewFactory;
using UnityEngine;

namespace Assets.scripts.JewelBay.inGame.inGameResource {

  public class JbBonusTimeRestoringSchema : InGameResourceRestoringSchema {
    public WinConditionViewFactoryController _wcViewFactory;
    public UITexture _targetContainerWidget;
    public UILabel _trgetCounterLabel;
    [SerializeField] private Transform characterParent;
    public BonusCharacterViewFactory CharacterViewFactory;

    private WinConditionView _blockWinConditionView;

    /// <summary>
    /// Only the first win condition is used, and only when it is a BlockWinConditionModel;
    /// otherwise no view is created and the label is left as it is.
    /// </summary>
    public void Initialize(List<WinConditionModel> winConditionDescs, WinConditionViewFactoryController conditionViewFactoryController) {
      _wcViewFactory = conditionViewFactoryController;
      var winConditions = winConditionDescs.CastTo();
      var blockWinCond = winConditions.Count > 0 ? winConditions[0] as BlockWinConditionModel : null;
      if (blockWinCond == null) {
        return;
      }

      _blockWinConditionView = _wcViewFactory.createWinConditionView((WinConditionModel) blockWinCond, _targetContainerWidget.transform);
      if (_blockWinConditionView == null) {
        return;
      }

      // The view is centred in the container and its own count label is hidden, because the target
      // count is shown in _trgetCounterLabel instead.
      _blockWinConditionView.transform.localPosition = Vector3.zero;
      _blockWinConditionView.countLabel.gameObject.SetActive(false);
      _trgetCounterLabel.text = blockWinCond.TargetBlockCount.ToString();
    }

    protected override void Start() {
      // If no character view exists for the last run level, only its setup is skipped.
      BonusCharacterView bonusCharacterView = CharacterViewFactory.CreateCharacterView(LobbyToInGamePasser.getInstance().LastRunnedLvl, characterParent);
      if (bonusCharacterView != null) {
        // Scale is reset to one after parenting under characterParent, then the view is activated.
        bonusCharacterView.gameObject.transform.localScale = Vector3.one;
        bonusCharacterView.gameObject.SetActive(true);
      }
      base.Start();
    }

    protected void OnDisable() {
      if (_blockWinConditionView != null) {
        _blockWinConditionView.gameObject.SetActive(false);
      }
    }

    protected override void OnDestroy() {
      if (_blockWinConditionView != null) {
        // Destroys the condition view created in Initialize along with this component.
        Destroy(_blockWinConditionView.gameObject);
      }
      base.OnDestroy();
    }
  }
}
