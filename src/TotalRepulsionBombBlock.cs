/*
 * After its delayed damage, the bomb vibrates, pushes nearby dynamic blocks outward ring by ring
 * with move, scale and rotate tweens, and shakes the grid. Ring i takes index i of each per-ring
 * array. Pushed blocks are flagged IsKindaCollapsing and the cycle controller is told of activity
 * for the tween time. A coroutine then snaps the blocks back, clears the flag, notifies the grid
 * and starts a collapse. Assigning a model also shows a one-time hint over the bomb, gated by a
 * PlayerPrefs key.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Modules.utils;
using Assets.Modules.utils.singletone;
using Assets.Scripts.inGame.grid;
using Assets.Scripts.inGame.winCondition;
using Assets.scripts.inGame;
using Assets.scripts.inGame.blockChain;
using Facebook.Unity;
using UnityEngine;

public class TotalRepulsionBombBlock : BombBlock {
	/// <summary>
	/// Number of rings. Both repulsion methods index every per-ring array from 0 to repulsionRadius
	/// - 1, the scale and rotation arrays included, but OnValidate resizes only repulsionForce and
	/// repulsionDelay.
	/// </summary>
	[Header("ВНИМАНИЕ! массивы должны быть по размерам радиуса")]
	[Header("Радиус взрывной волны (От самой бомбы)")]
	[Header("TotalRepulsionBombBlock Fields")]
	public int repulsionRadius;
	
	[Header("Кривая для каждого радиуса взрыва")]
	public AnimationCurve repulsionCurve;
	
	/// <summary>
	/// Shared by all rings: the length of the move and rotate tweens, and, added to the ring delay,
	/// the wait before UnlockCells resets the blocks.
	/// </summary>
	[Header("Время на всю взрывную волну")]
	public float repulsionDuration;
	
	/// <summary>
	/// Push distance in cell heights. Example: 0.5 with Grid.cellHeight 1.2 moves the block 0.6
	/// units away from the bomb.
	/// </summary>
	[Header("Сдвиг определенного радиуса взрыва")]
	public float[] repulsionForce;
	
	[Header("Задержка перед сдвигом определенного радиуса взрыва")]
	public float[] repulsionDelay;

	[Header("Параметры для тряски грида")]
	public GridShaker.ShakeParams shakeParams;

	[Header("Время скейла по координате X")]
	[Header("Scale Fields")]
	[Header("ВНИМАНИЕ! массивы должны быть по размерам радиуса + 1 (Начальный радиус)")]
	public float[] scaleXTime;

	[Header("Величина скейла по координате X")]
	public float[] scaleToX;
	
	[Header("В скейла по координате Y")]
	public float[] scaleYTime;
	
	[Header("Величина скейла по координате Y")]
	public float[] scaleToY;
	
	/// <summary>
	/// Added to the ring's repulsionDelay, so scaling starts this long after the push.
	/// </summary>
	[Header("Задержка перед скейлом")]
	public float[] scaleDelay;
	
	[Header("Кривая скейла")]
	public AnimationCurve scaleCurve;
	
	/// <summary>
	/// Applied as +angle to blocks left of the bomb and -angle to the rest.
	/// </summary>
	[Header("Угол поворота")]
	[Header("Rotation Fields")]
	public float[] rotationAngle;
	
	[Header("Кривая угла поворота")]
	public AnimationCurve rotationCurve;

	[Header("Tutorial")]
	[SerializeField]
	private BlobFactory blobFactory;

	[SerializeField]
	private float vibrationTime;
	
	[SerializeField]
	private string bombTutorialPref = "BombTutorial";

	[SerializeField]
	private string hintMessageKey = "BombHintKey";

	protected static InGameGrid Grid => SceneComponentProvider.GetComponent(typeof(InGameGrid)) as InGameGrid;
	
	protected static GridShaker GridShaker => SceneComponentProvider.GetComponent(typeof(GridShaker)) as GridShaker;
	
	public override void setBlockModel(BlockModel blockModel) {
		base.setBlockModel(blockModel);
		StartTutorial();
	}
	
	/// <summary>
	/// The this == null check uses Unity's destroyed-object equality, so a destroyed bomb does
	/// nothing.
	/// </summary>
	public void Repulse() {
				
		if (this == null || cellPosition == null || Grid == null) {
			return;
		}

		var bcp = cellPosition;
		
		if (isRadiusRound) {
			ApplyRoundRepulsion(bcp);
		}
		else {
			ApplySquareRepulsion(bcp); 
		}
	}
	
	protected virtual void StartTutorial() {
		// The key is written before the coroutine runs, so the hint is tried once even if the
		// coroutine never finishes.
		if (blobFactory != null && !PlayerPrefs.HasKey(bombTutorialPref)) {
			PlayerPrefs.SetInt(bombTutorialPref, 1);
			StartCoroutine(StartTutorialCourutine());	
		}
	}

	/// <summary>
	/// Waits until the cycle controller reports nothing happening and the bomb has a cell, then
	/// shows a hint blob built for that cell.
	/// </summary>
	protected IEnumerator StartTutorialCourutine() {
		CellPosition currentCellPosition = null;
		while (ingameCycleController.IsSomethingHappening()) {
			yield return null;
		}
		
		while (cellPosition == null) {
			yield return null;
		}

		currentCellPosition = cellPosition;

		var blob = blobFactory.CreateBlob(null) as CatsInGameHintBlob;

		var inGameHintModel = MakeInGameHintModel(currentCellPosition);

		blob.Init(inGameHintModel);
		blob.Display();
	}

	protected InGameHintModel MakeInGameHintModel(CellPosition cellPos) {
		var inGameHintModel = new InGameHintModel() {
			HintMessage = Localization.Get(hintMessageKey),
			ShowNextButton = false,
			UnlockedCellPosColumns = new List<int>() {cellPos.globalCol},
			UnlockedCellPosRows = new List<int> {cellPos.globalRow},
			InGameUIMaskModel =
				new InGameUIMaskModel(new int[]{}, false, false, false, new int[]{},new int[]{cellPos.globalCol},new int[]{cellPos.globalRow})
		};

		return inGameHintModel;
	}

	protected override void ApplyDelayedDamageEffects() {
		base.ApplyDelayedDamageEffects();

		VibrationController.Vibrate(vibrationTime);

		Repulse();

		if (GridShaker != null) {
			GridShaker.ShakeIt(shakeParams);
		}
	}

	/// <summary>
	/// Ring i takes positions at radius i + 1 and drops those whose column plus row distance
	/// exceeds repulsionRadius + 1. With repulsionRadius 2, a position 2 columns and 2 rows away
	/// (sum 4 &gt; 3) is skipped.
	/// </summary>
	protected void ApplyRoundRepulsion(CellPosition bcp) {
		
		for (var i = 0; i < repulsionRadius; i++) {
			var radiusTargets = Grid.GetCellPositionInRadiusFixed(bcp, i + 1, true);
			
			var repulsionTargets = new List<CellPosition>();
			
			for (var t = 0; t < radiusTargets.Count; t++) {
				if (radiusTargets[t] == null) {
					continue;
				}

				if (Mathf.Abs(radiusTargets[t].currentSectorLocalCol - bcp.currentSectorLocalCol) +
				    Mathf.Abs(radiusTargets[t].currentSectorLocalRow - bcp.currentSectorLocalRow) > repulsionRadius + 1) {
					continue;
				}

				if (ValidateAsRepulsionTarget(radiusTargets[t])) {
					repulsionTargets.Add(radiusTargets[t]);
					// Flagging at selection makes ValidateAsRepulsionTarget reject the same block
					// if it appears again in this ring or an outer one.
					radiusTargets[t].cell.block.IsKindaCollapsing = true;
				}
			}

			CommonApplyRepulsion(repulsionTargets, bcp, repulsionForce[i],
				repulsionDuration, repulsionCurve, repulsionDelay[i],
				scaleToX[i], scaleToY[i], scaleXTime[i], scaleYTime[i],
				scaleDelay[i], scaleCurve, rotationAngle[i], rotationCurve);
		}
	}
	
	protected void ApplySquareRepulsion(CellPosition bcp) {
		
		for (var i = 0; i < repulsionRadius; i++) {
			var repulsionTargets = new List<CellPosition>();

			// Square rings start just outside the bomb's own Radius. Blocks are flagged inside
			// CommonApplyRepulsion, which finishes before the next ring is selected.
			var radiusTargets = Grid.GetCellPositionInRadiusFixed(bcp, Radius + i + 1, false);

			for (var t = 0; t < radiusTargets.Count; t++) {
				if (ValidateAsRepulsionTarget(radiusTargets[t])) {
					repulsionTargets.Add(radiusTargets[t]);
				}
			}
			
			CommonApplyRepulsion(repulsionTargets, bcp, repulsionForce[i],
				repulsionDuration, repulsionCurve, repulsionDelay[i],
				scaleToX[i], scaleToY[i], scaleXTime[i], scaleYTime[i],
				scaleDelay[i], scaleCurve, rotationAngle[i], rotationCurve);
		}
	}
	
	public static void CommonApplyRepulsion(List<CellPosition> repulsionTargets, CellPosition bombCP, float repulsionForce, float repulsionDuration,
		AnimationCurve repulsionCurve, 
			float repulsionDelay, float scaleXTo, float scaleYTo, float scaleXTime, float scaleYTime, float scaleDelay, AnimationCurve scaleCurve, float rotationAngle, AnimationCurve rotationCurve) {
			
		
		// If any of these is missing, nothing is moved and UnlockCells is not scheduled.
		if(Grid == null || ingameCycleController == null || 
		   bombCP == null || bombCP.transform == null)
			return;
		
		for (var i = 0; i < repulsionTargets.Count; i++) {
			if (repulsionTargets[i] == null || repulsionTargets[i].cell == null ||
			    repulsionTargets[i].cell.block == null || repulsionTargets[i].cell.block.transform.childCount < 1) {
				continue;
			}
			
			
			// Direction from the bomb to the target, normalized and then scaled so the force is
			// measured in cell heights.
			var moveVector = repulsionTargets[i].transform.position - bombCP.transform.position;
			moveVector.Normalize();
			moveVector *= repulsionForce * Grid.cellHeight;

			repulsionTargets[i].cell.block.IsKindaCollapsing = true;
			
			var b = repulsionTargets[i].cell.block.transform.GetChild(0);
				
			if (b != null) {
				// Only the block's first child is tweened; UnlockCells later zeroes its offset.
				LeanTween.move(b.gameObject, 
					repulsionTargets[i].cell.block.transform.position + 
					repulsionTargets[i].cell.block.transform.InverseTransformVector(moveVector), 
					repulsionDuration).setEase(repulsionCurve).setDelay(repulsionDelay);
			}

			var view = repulsionTargets[i].cell.block.view;
			
			if (view != null && view.gameObject != null) {
				LeanTween.scaleX(view.gameObject, scaleXTo, scaleXTime).setEase(scaleCurve).setDelay(repulsionDelay + scaleDelay);
				LeanTween.scaleY(view.gameObject, scaleYTo, scaleYTime).setEase(scaleCurve).setDelay(repulsionDelay + scaleDelay);
				LeanTween.rotateZ(view.gameObject, repulsionTargets[i].transform.position.x - bombCP.transform.position.x < 0 ? rotationAngle : -rotationAngle ,
					repulsionDuration).setEase(rotationCurve).setDelay(repulsionDelay);
			}
		}
		
		MagicCandyBlock.ingameCycleController.ConfirmActivityFor(repulsionDelay + repulsionDuration);

		// A static method has no MonoBehaviour to start a coroutine on, so the shared
		// CoroutineRunner instance runs it.
		CoroutineRunner.Instance.StartCoroutine(UnlockCells(repulsionDuration + repulsionDelay, repulsionTargets));
	}

	/// <summary>
	/// Waits the tween time plus one frame. For each block still present, it clears
	/// IsKindaCollapsing and, unless the block is collapsing, zeroes the child, block and view
	/// local positions. It then notifies the grid and starts a collapse; an exception is logged and
	/// ends the coroutine without rethrowing.
	/// </summary>
	static IEnumerator UnlockCells(float repulsionDuration, List<CellPosition> cellsAbove) {
		yield return new WaitForSeconds(repulsionDuration);

		yield return null;
			
		try {
			for (var i = cellsAbove.Count - 1; i >= 0; i--) {
				var cellPosition = cellsAbove[i];
				if (cellPosition == null || cellPosition.cell == null || cellPosition.cell.block == null ||
				    cellPosition.cell.block.transform.childCount == 0) {
					continue;
				}

				cellPosition.cell.block.IsKindaCollapsing = false;
				
				if (cellPosition.cell.block.isCollapsing) {
					continue;
				}

				if (cellPosition.cell.block.transform.GetChild(0) == null) {
					continue;
				}

				cellPosition.cell.block.transform.GetChild(0).localPosition = Vector3.zero;

				cellPosition.cell.block.transform.localPosition = Vector3.zero;

				cellPosition.cell.block.view.transform.localPosition = Vector3.zero;
			}

			if (ingameCycleController != null) {
				ingameCycleController.Grid.NotifyOfChange();	
			}

			var collapseSolver =
				(CollapseSolver) SceneComponentProvider.GetComponent(typeof(CollapseSolver));

			if (collapseSolver != null) {
				collapseSolver.BeginCollapse();	
			}
		}
		catch (Exception e) {
			Debug.LogException(e);
			Debug.LogError("repulse exception");
		}
	}

	/// <summary>
	/// Accepts only dynamic blocks that are not collapsing, flagged, tweening or IsAlternativeDeth.
	/// </summary>
	public static bool ValidateAsRepulsionTarget(CellPosition cp) {
		return  cp != null && cp.cell != null && cp.cell.block != null && 
			    !cp.cell.block.isCollapsing && !cp.cell.block.IsKindaCollapsing && !cp.cell.block.isTweening && cp.cell.block.dynamic &&
		        !cp.cell.block.IsAlternativeDeth;
	}
	
	/// <summary>
	/// Clamps repulsionRadius at zero and resizes repulsionForce and repulsionDelay to it, keeping
	/// the leading values. Example: force [1, 2, 3] with radius 2 becomes [1, 2]; with radius 4 it
	/// becomes [1, 2, 3, 0].
	/// </summary>
	protected override void OnValidate() {
		base.OnValidate();

		if (repulsionRadius < 0) {
			repulsionRadius = 0;
		}

		if (repulsionDelay == null) {
			repulsionDelay = new float[repulsionRadius];
		}
		
		if (repulsionForce == null) {
			repulsionForce = new float[repulsionRadius];
		}
		
		if (repulsionForce.Length != repulsionRadius) {
			var newArray = new float[repulsionRadius];
			for (var i = 0; i < repulsionForce.Length && i < repulsionRadius; i++) {
				newArray[i] = repulsionForce[i];
			}
			
			repulsionForce = newArray;
		}

		if (repulsionDelay.Length != repulsionRadius) {
			var newArray = new float[repulsionRadius];
			for (var i = 0; i < repulsionDelay.Length && i < repulsionRadius; i++) {
				newArray[i] = repulsionDelay[i];
			}
			
			repulsionDelay = newArray;
		}
	}
}
