/*
 * Cell version of the block win-condition view. It waits for the cell model bank provider's bank,
 * then spawns the single target cell's view at the cellPos origin, writes the target cell count
 * and activates the GameObject. SetWinCondition stores the condition and does not write countLabel
 * itself.
 */
using Assets.Modules.utils.singletone;
using Assets.scripts.inGame;
using Assets.scripts.inGame.gridElement.blocks.view;
using Assets.scripts.inGame.gridElement.cells.view;
using Assets.scripts.lobby.popups.winConditionsViewFactory;
using Assets.scripts.lobby.popups;
using Lobby;
using Assets.Scripts.inGame.winCondition.getSomeCell;
using UnityEngine;

public class WinConditionViewGetSomeCell : WinConditionView
{
    // получить одну клетку/тип
    public string key;
    public CellViewFactoryController cvFactory;
    public Transform cellPos;

    /// <summary>
    /// Public field that RegisterComponents overwrites with the scene's CellModelBankProvider.
    /// </summary>
    public ModelBankProvider _modelBankProvider;

    public override void setWinConditionModel(WinConditionModel wcModel)
    {
        base.setWinConditionModel(wcModel);

        if (_modelBankProvider == null)
        {
            return;
        }

        // While the bank is not loaded, Initialize is deferred until the bank-changed event fires.
        if (_modelBankProvider.modelBank == null)
        {
            _modelBankProvider.modelBankChangedEvent += Initialize;
        }
        else
        {
            Initialize(_modelBankProvider, _modelBankProvider.modelBank);
        }
    }

    public override void SetWinCondition(WinCondition wc)
    {
        winCondition = wc;

        WinConditionGetSomeCell cellCondition = wc as WinConditionGetSomeCell;

        if (cellCondition == null)
        {
            return;
        }

        int targetBlockCount = cellCondition.cCellCount;

        if (targetBlockCount < 0)
        {
            targetBlockCount = 0;
        }
    }

    protected void Initialize(ModelBankProvider modelBankProvider, ModelBank bank)
    {
        // Removing the handler first stops a later bank change from spawning a second cell view.
        _modelBankProvider.modelBankChangedEvent -= Initialize;

        var currentBank = modelBankProvider.modelBank;

        base.setWinConditionModel(WinConditionModel);

        // This direct cast throws if the model is not a CellWinConditionModel.
        var winModel = (CellWinConditionModel)WinConditionModel;

        var cellModel = currentBank.getModelById(winModel.TargetCell) as CellModel;
        if (cellModel != null && !string.IsNullOrEmpty(cellModel.View))
        {
            CellView cellView = cvFactory.createCellView(cellModel.View);
            if (cellView != null)
            {
                cellView.transform.parent = cellPos;
                cellView.transform.localPosition = Vector3.zero;
                cellView.transform.localScale = Vector3.one;
            }
        }

        // The label and activation happen even when the cell model lookup or view creation fails.
        countLabel.text = winModel.TargetCellCount.ToString();
        gameObject.SetActive(true);
    }

    protected override void RegisterComponents()
    {
        base.RegisterComponents();

        _modelBankProvider = (CellModelBankProvider)SceneComponentProvider.GetComponent(typeof(CellModelBankProvider));
    }
}
