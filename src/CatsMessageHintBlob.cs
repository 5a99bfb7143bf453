/*
 * Extends the in-game hint bubble with accent effects. Init copies the hint text into every label
 * and shows the up or down bubble depending on where the masked rows sit. For one hint message it
 * also moves active score containers onto the accent layer. After display, a coroutine waits for
 * the level and, on listed levels, moves the moves or time counter into the accent parent. Hide
 * reverses these moves before the base hide runs.
 */
using Assets.Modules.utils.singletone;
using Assets.scripts.inGame.blob.concreteBlob;
using Assets.Scripts.inGame.grid;
using Assets.Scripts.inGame.winCondition.scoresOnStars;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CatsMessageHintBlob : InGameHintBlob
{
	[SerializeField] GameObject additionalAccentParent;

	/// <summary>
	/// Level numbers on which the moves counter is lifted into the accent parent;
	/// levelsWithTimeHints does the same for the timer.
	/// </summary>
	[SerializeField] List<int> levelsWithMovesHints;

	[SerializeField] List<int> levelsWithTimeHints;

	GameObject arrow;
	Transform movesOriginalTransform;
	Transform moves;

	[SerializeField] GameObject upHint;
	[SerializeField] GameObject downHint;

	[SerializeField] List<UILabel> textLabels;

	private ScoreWinConditionContainer[] accentObjects;
	private List<Transform> oldParent = new List<Transform>();

	protected override void AfterDisplay()
	{
		base.AfterDisplay();
    StartCoroutine(WaitForLvlModel());
  }

  IEnumerator WaitForLvlModel()
  {
    // Polls once per frame until the current level is available.
    while (inGameCycleController.CurrentLvl == null)
    {
      yield return null;
    }
    LvlModel lvl = inGameCycleController.CurrentLvl;
    int lvlNum = lvl.calcLvlNumber();
		foreach (var item in levelsWithMovesHints)
		{
			//for changed lvl num when cat disappear on win
			if (lvlNum + 1 == item)
			{
				InGameResourceStep steps = SceneComponentProvider.GetComponent(typeof(InGameResourceStep)) as InGameResourceStep;
				moves = steps.transform;
				movesOriginalTransform = steps.transform.parent;
				moves.transform.parent = additionalAccentParent.transform;
				moves.gameObject.layer = gameObject.layer;
				// Re-sends OnEnable to everything under the accent parent so components refresh
				// after the reparenting; DontRequireReceiver avoids errors where no handler
				// exists.
				additionalAccentParent.BroadcastMessage("OnEnable", SendMessageOptions.DontRequireReceiver);
			}
		}

		foreach (var item in levelsWithTimeHints)
		{
			if (lvlNum + 1 == item)
			{
				
				// Same reparenting as the moves case, applied to the time counter; if a level is
				// in both lists, the timer replaces the saved moves reference.
				InGameResourceTime steps = SceneComponentProvider.GetComponent(typeof(InGameResourceTime)) as InGameResourceTime;
				moves = steps.transform;
				movesOriginalTransform = steps.transform.parent;
				moves.transform.parent = additionalAccentParent.transform;
				moves.gameObject.layer = gameObject.layer;
				additionalAccentParent.BroadcastMessage("OnEnable", SendMessageOptions.DontRequireReceiver);
			}
		}
    if (arrow != null)
    {
      arrow.transform.parent = additionalAccentParent.transform;
      arrow.SetActive(true);
    }
  }

	void AccentUIObject(GameObject objectToAccent)
	{
		NGUITools.AddChild(additionalAccentParent, objectToAccent);
	}

	public override void Hide()
	{
		// Restores only when something was reparented; the counter takes the layer of its original
		// parent.
		if (moves != null && movesOriginalTransform != null)
		{
			moves.parent = movesOriginalTransform;
			moves.gameObject.layer = movesOriginalTransform.gameObject.layer;
			if (arrow != null)
			{
				arrow.transform.parent = movesOriginalTransform;
				arrow.layer = movesOriginalTransform.gameObject.layer;
				arrow.SetActive(false);
			}
		}
		// return previouse parent in place where change layer
		RemAccent();
		base.Hide();
	}

	public override void Init(InGameHintModel hintModel)
	{
		base.Init(hintModel);

		if (hintModel.HintMessage == "gs_hint1_2")
		{
			SetAccent();
		}
		ChooseHintBlob(hintModel);
	}

	private void ChooseHintBlob(InGameHintModel hintModel)
	{
		if (_hintMessageLabel != null)
		{
			// Every alternative label mirrors the base message label.
			for (int i = textLabels.Count - 1; i >= 0; i--)
			{
				textLabels[i].text = _hintMessageLabel.text;
			}
		}

		InGameGrid grid = inGameCycleController.Grid;

		int gridWidth = grid.width;
		int gridHeight = grid.height;

		int cellsColCount = 0;
		int cellsRowCount = 0;

		// Columns outside the current sector (a negative local index) are logged and skipped.
		foreach (int item in hintModel.InGameUIMaskModel.cellPosColumns)
		{
			int localSectorColIndex = grid.ConvertToLocalCol(item);
			if (localSectorColIndex < 0)
			{
				DebugConsole.Log("hint column is not in current sector " + item);
				continue;
			}
			if (localSectorColIndex < gridWidth / 2)
			{
				cellsColCount++;
			}
			else
			{
				cellsRowCount++;
			}
		}

		int cellsUpCount = 0;
		int cellsDownCount = 0;

		foreach (int item in hintModel.InGameUIMaskModel.cellPosRows)
		{
			int localSectorRowIndex = grid.ConvertToLocalRow(item);
			if (localSectorRowIndex < 0)
			{
				DebugConsole.Log("hint row is not in current sector " + item);
				continue;
			}
			// Rows below half the local height count as down. Example: with a height of 9, half is
			// 4, so local rows 0–3 are down and rows 4–8 are up.
			if (localSectorRowIndex < gridHeight / 2)
			{
				cellsDownCount++;
			}
			else
			{
				cellsUpCount++;
			}
		}

		// The down bubble shows only when more masked rows lie up than down; a tie, including
		// having no rows, shows the up bubble.
		if (cellsDownCount < cellsUpCount)
		{
			downHint.SetActive(true);
		}
		else
		{
			upHint.SetActive(true);
		}
	}

	private void SetAccent()
	{
		accentObjects = GameObject.FindObjectsOfType<ScoreWinConditionContainer>();
		for (int i = 0; i < accentObjects.Length; i++)
		{
			// Inactive containers are nulled so RemAccent skips them.
			if (!accentObjects[i].gameObject.activeInHierarchy)
			{
				accentObjects[i] = null;
				continue;
			}
			oldParent.Add(accentObjects[i].transform.parent);
			accentObjects[i].transform.parent = transform;
			accentObjects[i].transform.MoveToLayer(LayerMask.NameToLayer("uiAccent"));
			// Toggling active off and on makes the container's OnDisable and OnEnable run after
			// the move.
			accentObjects[i].gameObject.SetActive(false);
			accentObjects[i].gameObject.SetActive(true);
		}
	}

	private void RemAccent()
	{
		// There is nothing to restore when SetAccent never ran.
		if (oldParent == null || accentObjects == null) return;
		for (int i = 0; i < accentObjects.Length; i++)
		{
			if (accentObjects[i] == null)
				continue;
			if (oldParent[i] != null)
			{
				accentObjects[i].transform.parent = oldParent[i];
			}
			accentObjects[i].transform.MoveToLayer(LayerMask.NameToLayer("mainUI"));
			accentObjects[i].gameObject.SetActive(false);
			accentObjects[i].gameObject.SetActive(true);
		}
	}
}
