/*
 * Win condition that completes when the tunnel character reaches the end of its route. It takes
 * the tunnel controller from the cycle controller and sets the distance to the tunnel's start mark
 * once the grid is built. On each CharacterMoved event it reads the new distance, refreshes the
 * label and checks for a win. The value it reports counts the distance already covered.
 */
using System;
using Assets.Modules.utils.singletone;
using Assets.scripts.inGame;
using Assets.scripts.inGame.InGameCycleController;
using Assets.Scripts.inGame.grid;
using UnityEngine;

public class WinConditionPassTheTunnel : WinCondition
{
	public UIGrid wcPanelView;
	public UILabel distanceLabel;
	public UIToggle completeToggle;
	public Transform blockAnchor;

	public BlockViewFactoryController blockViewFactory;
	protected int currentDistance;
	public TunnelController tunnelController;
	protected InGameGrid grid;

    public override int CurrentValue
	{
		get
		{
			// Distance covered, clamped at zero. Example: a start mark of 12 and a distance of 5
			// give 7, and a Progress of 7/12.
			return Mathf.Max(this.RequiredValue - currentDistance, 0);
		}
	}

    public override int RequiredValue
    {
        get
        {
            return tunnelController.ActualStartMark;
        }
    }

    public override float Progress
	{
		get
		{
			return Convert.ToSingle(CurrentValue) / RequiredValue;
		}
	}

	override public void SetWinConditionModel(WinConditionModel winConditionModel)
	{
		base.SetWinConditionModel(winConditionModel);
		Init();
	}

	override public bool checkOnWin()
	{
		// With a positive start mark, this is true only once the distance reaches 0.
		return CurrentValue == RequiredValue;
	}

	public void OnCharacterMove(CharacterBlock cb)
	{
		var prevDist = currentDistance;
		currentDistance = tunnelController.GetCharacterDistance();
		UpdateView();
		OnProgressChanged(prevDist);
		
		if(checkOnWin())
		{
			onComplete();
		}
	}

	protected void Init()
	{
		var cycleController = (BaseInGameCycleController)SceneComponentProvider.GetComponent(typeof(BaseInGameCycleController));
		tunnelController = cycleController.ActualTunnelController;

		// Without a tunnel, or without the character view below, no move events are subscribed.
		if (tunnelController == null)
		{
			return;
		}

		if (wcPanelView != null)
			wcPanelView.AddChild(transform);

		var blockView = blockViewFactory.createBlockView("characterBlockView");
		if(blockView == null)
		{
			return;
		}
		blockView.transform.parent = blockAnchor;
		blockView.transform.localPosition = Vector3.zero;
		blockView.transform.localScale = Vector3.one;
		// The tunnel is measured once the grid is built (its own handler, subscribed first, runs
		// first): the distance from the start is read then.
		grid = cycleController.Grid;
		// Handles a grid that finished building before this condition was set up.
		if (grid.isBuildComplete)
			OnGridBuildComplete();
		else
			grid.BuildComplete += OnGridBuildComplete;

		tunnelController.CharacterMoved += OnCharacterMove;
	}

	protected void OnGridBuildComplete()
	{
		grid.BuildComplete -= OnGridBuildComplete;
		currentDistance = tunnelController.ActualStartMark;
		UpdateView();
	}

	protected override void onComplete()
	{
		isComplete = true;
		completeToggle.value = true;

		// A distance of zero makes CurrentValue equal RequiredValue for later reads, and
		// unsubscribing stops further move events.
		currentDistance = 0;
		if (tunnelController != null)
		{
			tunnelController.CharacterMoved -= OnCharacterMove;
		}

		base.onComplete();
	}

	protected override void OnDestroy()
	{
		if (grid != null)
			grid.BuildComplete -= OnGridBuildComplete;
		if (tunnelController != null)
		{
			tunnelController.CharacterMoved -= OnCharacterMove;
		}

		base.OnDestroy();
	}
	
	protected void UpdateView()
	{
		if (distanceLabel != null)
		{
			distanceLabel.text = currentDistance.ToString();
		}
	}
}
