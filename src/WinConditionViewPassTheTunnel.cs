/*
 * Shows a pass-the-tunnel condition. The count label shows ActualStartMark from the in-game cycle
 * controller's tunnel controller. The icon is the character block view. Drawing waits for the
 * model bank provider to hold a bank. No lookup fills the public provider field here, so without
 * an assigned provider only base setup runs. The deferred handler is removed in Initialize or on
 * destroy.
 */
using System;
using Assets.Modules.utils.singletone;
using Assets.scripts.inGame;
using Assets.scripts.inGame.gridElement.blocks;
using Assets.scripts.inGame.gridElement.blocks.view;
using Assets.scripts.inGame.InGameCycleController;
using Assets.scripts.lobby.popups.winConditionsViewFactory;
using Lobby;
using UnityEngine;

public class WinConditionViewPassTheTunnel : WinConditionView
{
    public BlockViewFactoryController bvFactory;
    public Transform blockPos;

    public ModelBankProvider modelBankProvider;

    public override void setWinConditionModel(WinConditionModel wcModel)
    {
        base.setWinConditionModel(wcModel);

        if (modelBankProvider == null)
        {
            return;
        }

        if (modelBankProvider.modelBank == null)
        {
            modelBankProvider.modelBankChangedEvent += Initialize;
        }
        else
        {
            Initialize(modelBankProvider, modelBankProvider.modelBank);
        }
    }

    public override void SetWinCondition(WinCondition wc)
    {
        winCondition = wc;

        BaseInGameCycleController baseController = (BaseInGameCycleController)SceneComponentProvider.GetComponent(typeof(BaseInGameCycleController));

        // With no tunnel controller the label keeps its previous text.
        if (baseController.ActualTunnelController == null)
        {
            return;
        }

        countLabel.text = Convert.ToString(baseController.ActualTunnelController.ActualStartMark);
    }

    protected void Initialize(ModelBankProvider modelBankProvider, ModelBank bank)
    {
        // Unsubscribes through the field, not the parameter that shares its name.
        this.modelBankProvider.modelBankChangedEvent -= Initialize;

        base.setWinConditionModel(WinConditionModel);

        // The icon comes from the View key of a new default CharacterBlockModel, not from the
        // bank.
        CharacterBlockModel characterBlockModel = new CharacterBlockModel();

        if (characterBlockModel != null && !string.IsNullOrEmpty(characterBlockModel.View))
        {
            BlockView blockView = bvFactory.createBlockView(characterBlockModel.View);

            if (blockView != null)
            {
                blockView.transform.parent = blockPos;
                blockView.transform.localPosition = Vector3.zero;
                blockView.transform.localScale = Vector3.one;
            }
        }

        BaseInGameCycleController baseController = (BaseInGameCycleController)SceneComponentProvider.GetComponent(typeof(BaseInGameCycleController));

        if (baseController.ActualTunnelController == null)
        {
            // Returning here also skips SetActive, so without a tunnel controller this method does
            // not activate the view.
            return;
        }

        countLabel.text = Convert.ToString(baseController.ActualTunnelController.ActualStartMark);

        gameObject.SetActive(true);
    }

    protected virtual void OnDestroy()
    {
        // Removes the pending handler only while the bank is still null, the state in which
        // setWinConditionModel subscribes.
        if (modelBankProvider != null && modelBankProvider.modelBank == null)
        {
            modelBankProvider.modelBankChangedEvent -= Initialize;
        }
    }
}
