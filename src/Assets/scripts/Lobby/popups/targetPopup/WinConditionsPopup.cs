using Assets.Modules.PopupManager;
using UnityEngine;

namespace Assets.scripts.lobby.popups.targetPopup
{
    /// <summary>
    /// Shows the targets of a level: once the popup starts, the view provider puts one view per
    /// win condition of its current level into the grid.
    /// </summary>
    public class WinConditionsPopup : BaseNGUIPopup
    {
        [SerializeField]
        protected UIGrid _grid;

        [SerializeField]
        protected LevelWinConditionViewFactory _winConditionViewProvider;

        protected override void Start()
        {
            base.Start();
            AddWinConditionViews();
        }

        protected virtual void AddWinConditionViews()
        {
            _winConditionViewProvider.CreateWinConditionViews(_grid.transform);
            _grid.Reposition();
        }
    }
}
