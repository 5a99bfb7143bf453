/*
 * In-game hint popup built on InGameHintBlob. Init starts a coroutine that holds a grid input lock
 * until the board stops collapsing, then resolves the mask cells and may clear their
 * isDoubleTapDamaged flag. Init also picks a corner layout from where the mask cells fall in the
 * current sector. Hide restores those flags and releases the lock. After display, two coroutines
 * run: one keeps delaying auto matches while the blob exists, and one adds a level-specific
 * special hint once the level is known.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;
using Assets.scripts.inGame;
using Assets.scripts.inGame.AdaptiveGameplay;
using Assets.scripts.inGame.AdaptiveGameplay.GameStateFactory;
using Assets.Scripts.inGame.grid;
using Assets.Scripts.inGame.gridElement.blocks.behaviour;
using Assets.Scripts.Utils;
using Assets.scripts.inGame.shuffle;
using Assets.Modules.utils;
using Assets.Modules.utils.DeviceStatus;
using Assets.Modules.utils.singletone;
using Assets.scripts.inGame.grid;


public class CatsInGameHintBlob : Assets.scripts.inGame.blob.concreteBlob.InGameHintBlob
{
  public CatsInGameHintBlob() {}
  /// <summary>
  /// Per-level prefab pair. WaitForLvlModel adds the portrait or landscape variant under
  /// specialHintsParent based on the screen aspect ratio.
  /// </summary>
  [Serializable]
  public class SpecialHint
  {
    public int level;
    public GameObject hintPortrait;
    public GameObject hintLandscape;
    
    public SpecialHint() {}
  }


  [SerializeField]
  private GameObject rightUpHint;

  [SerializeField]
  private GameObject leftUpHint;

  [SerializeField]
  private GameObject rightDownHint;

  [SerializeField]
  private GameObject leftDownHint;
  
  [SerializeField]
  private List <UILabel> textLabels;
  
  [SerializeField]
  private List <SpecialHint> specialHints;
  
  [SerializeField]
  private GameObject specialHintsParent;

  [SerializeField]
  private GameObject bigCollider;

  /// <summary>
  /// Filled by CheckCells and read by Hide, which restores the block flags. It stays null when the
  /// cell check is skipped.
  /// </summary>
  private CellPosition[] visibleCells;

  [Header("7 раз подумай, прежде чем ставить галку")]

  [SerializeField]
  private bool doNotCheckCells;

  [SerializeField]
  private bool hintTextAtTheBottom;
  
  public override void Init(InGameHintModel hintModel)
  {
    base.Init(hintModel);
    StartCoroutine(CheckHintCells(hintModel));
    ChooseHintBlob(hintModel);
    // Subscribed only when there is more than one unlocked column. AvailableShuffles removes the
    // subscription on its first call.
    if (_unlockedCellPosColumns.Length > 1)
    {
      inGameCycleController.ShuffleGridData.shuffleGridDataProvider.AvailableShufflesChanged += AvailableShuffles;
    }
  }

  private void ChooseHintBlob(InGameHintModel hintModel)
  {
    if (_hintMessageLabel != null)
    {
      // Copies the main hint text into every extra label, so the text shows whichever layout gets
      // activated.
      for (int i = textLabels.Count - 1; i >= 0; i--)
        textLabels[i].text = _hintMessageLabel.text;
    }

    var grid = inGameCycleController.Grid;
    int width = grid.width;
    int height = grid.height;

    int leftColumns = 0;
    int rightColumns = 0;
    foreach (var globalCellPosCol in hintModel.InGameUIMaskModel.cellPosColumns)
    {
      // A column outside the current sector converts to a negative local index, and it is logged
      // and left out of both counts.
      int localCellPosCol = grid.ConvertToLocalCol(globalCellPosCol);
      if (localCellPosCol < 0)
      {
        DebugConsole.Log("hint column is not in current sector " + globalCellPosCol, LogType.Error, true);
        continue;
      }
      // With width 9, width / 2 is 4, so local columns 0 to 3 count as left and 4 to 8 as right.
      if (localCellPosCol < width / 2)
        leftColumns++;
      else
        rightColumns++;
    }

    int downRows = 0;
    int upRows = 0;
    foreach (var globalCellPosRow in hintModel.InGameUIMaskModel.cellPosRows)
    {
      int localCellPosRow = grid.ConvertToLocalRow(globalCellPosRow);
      if (localCellPosRow < 0)
      {
        DebugConsole.Log("hint row is not in current sector " + globalCellPosRow, LogType.Error, true);
        continue;
      }
      // Lower local row indices count as up. With height 9, rows 0 to 3 are up and rows 4 to 8 are
      // down.
      if (localCellPosRow < height / 2)
        upRows++;
      else
        downRows++;
    }
    
    // Level "95" always uses the left-down layout. Otherwise the bottom layout is used when more
    // mask rows are in the lower half or the flag is set. A tie, such as 2 up and 2 down, falls to
    // right-up.
    if (inGameCycleController.CurrentLvl.Name == "95")
        leftDownHint.SetActive(true);
    else if (upRows < downRows || hintTextAtTheBottom)
        rightDownHint.SetActive(true);
    else
        rightUpHint.SetActive(true);

  }

  private void AvailableShuffles(
    List<ShuffleDescription> shuffleDescriptions
  )
  {
    // Unity's overloaded equality makes a destroyed object compare equal to null, so the handler
    // returns if the blob has already been destroyed.
    if (this == null)
    {
      return;
    }
    inGameCycleController.ShuffleGridData.shuffleGridDataProvider.AvailableShufflesChanged -= AvailableShuffles;
    StartCoroutine(ShowInGameHint(shuffleDescriptions));
  }

  private IEnumerator ShowInGameHint(
    List<ShuffleDescription> shuffleDescriptions
  )
  {
    if (inGameCycleController == null)
    {
      yield break;
    }

  }

  /// <summary>
  /// Takes the first touch, or the mouse position on a frame when the left button is pressed, held
  /// or released. It then finds the smallest Manhattan distance in world X and Y to any unlocked
  /// cell and closes the hint unless that distance is under 1 unit. If no unlocked cell resolves,
  /// minDist keeps its huge start value and the hint closes.
  /// </summary>
  public void ClickOnHint()
  {
    Vector2 screenPos = Vector2.zero;
    bool mousePresent = false;
    if (Input.touchCount > 0)
    {
      screenPos = Input.GetTouch(0).position;
      mousePresent = true;
    }
    else
    {
      if (Input.GetMouseButtonDown(0) || Input.GetMouseButtonUp(0) || Input.GetMouseButton(0))
      {
        screenPos = Input.mousePosition;
        mousePresent = true;
      }
    }
    if (mousePresent)
    {
      float minDist = 2e+09f;
      InGameGrid inGameGrid = (InGameGrid) SceneComponentProvider.GetComponent(typeof(InGameGrid));
      for (int i = 0; i < inGameHintModel.UnlockedCellPosRows.Count; i++)
      {
        CellPosition cell = inGameGrid.GetCellPositionForced(inGameHintModel.UnlockedCellPosColumns[i], inGameHintModel.UnlockedCellPosRows[i]);
        if (cell != null)
        {
          // Using the camera-to-cell depth as z makes ScreenToWorldPoint land on the plane of that
          // cell.
          Vector3 tmpPos = new Vector3(screenPos.x, screenPos.y, cell.transform.position.z-Camera.main.transform.position.z);
          Vector3 pos = Camera.main.ScreenToWorldPoint(tmpPos);
          float curDist = Mathf.Abs(cell.transform.position.x - pos.x) + Mathf.Abs(cell.transform.position.y - pos.y);
          if (curDist < minDist)
          {
            minDist = curDist;
          }
        }
      }

      if (minDist < 1.0f)
      {
        return;
      }

      Close();  
    }
  }


  public override void Hide()
  {
    if (visibleCells != null)
    {
      // Sets isDoubleTapDamaged back to true on the mask cells' blocks, undoing what CheckCells
      // cleared.
      for (int i = visibleCells.Length - 1; i >= 0; i--)
      {
        if(visibleCells[i] != null && visibleCells[i].cell != null && visibleCells[i].cell.block != null)
          visibleCells[i].cell.block.isDoubleTapDamaged = true;
      }
    }

    // Releasing here covers a hide that happens while CheckHintCells still holds the lock.
    if (inGameCycleController != null)
      inGameCycleController.GridInputController.ReleaseLock(this);

    base.Hide();
  }

  private IEnumerator CheckHintCells(InGameHintModel hintModel)
  {
    if (doNotCheckCells)
      yield break;
    
    if (inGameCycleController == null)
    {
      yield break;
    }

    // Grid input stays locked while the board collapses or anything else is happening, so the mask
    // cells are read only once the board has settled.
    inGameCycleController.GridInputController.AddLock(this);
    
    while (inGameCycleController.CollapseSolver.IsCollapsing || inGameCycleController.IsSomethingHappening())
    {
      yield return null;
    }
    inGameCycleController.GridInputController.ReleaseLock(this);

    CheckCells(hintModel);
  }
  
  
  protected void CheckCells(InGameHintModel hintModel)
  {
    // The big collider is active only when the hint has no unlocked columns.
    bigCollider.SetActive(_unlockedCellPosColumns.Length == 0);

    int count = hintModel.InGameUIMaskModel.cellPosColumns.Length; 
    visibleCells = new CellPosition[count];
    for (int i = 0; i < count; i++)
    {
      int globalCol = hintModel.InGameUIMaskModel.cellPosColumns[i];
      int globalRow = hintModel.InGameUIMaskModel.cellPosRows[i];
      visibleCells[i] = inGameCycleController.Grid.GlobalGetCellPositionForced(globalCol, globalRow);
    }

    // When no swap among the unlocked cells clears a block, the method returns early unless a mask
    // cell holds a MagicCandyBlock, or a MulticolorBlock when there is more than one cell. Because
    // && binds tighter than ||, the Multicolor test applies only when count > 1.
    if (!CheckPossibleMove(hintModel))
    {
      bool canBlowHints = true;
      for (int i = visibleCells.Length - 1; i >= 0; i--)
      {
        if (visibleCells[i].cell.block is MagicCandyBlock ||
            visibleCells[i].cell.block is MulticolorBlock && count > 1)
        {
          canBlowHints = false;
          break;
        }
      }

      if (canBlowHints)
      {
        return;
      }
    }

    // With several mask cells, their blocks get isDoubleTapDamaged = false, and Hide later sets it
    // back to true.
    if (count > 1)
    {
      for (int i = visibleCells.Length - 1; i >= 0; i--)
      {
        if (visibleCells[i] == null || visibleCells[i].cell == null || visibleCells[i].cell.block == null)
        {
          continue;
        }
        visibleCells[i].cell.block.isDoubleTapDamaged = false;
      }
    }
  }
  
  
  /// <summary>
  /// Simulates every pair of unlocked cells on a clone of the current state: it swaps them, calls
  /// Blow, and returns true if any cell with a nonzero cellType then has blockType 0. Three cells
  /// give the pairs (0,1), (0,2) and (1,2). The scan covers a fixed 9 by 12 area.
  /// </summary>
  private bool CheckPossibleMove(InGameHintModel hintModel)
  {
    InGameGameStateFactory inGameGameStateFactory = new InGameGameStateFactory(inGameCycleController, GetInGameDuration);
    GameState original = inGameGameStateFactory.CreateGameState();
    int i, j;
    var sector = inGameCycleController.Grid.currentSector;
    for (i = 0; i < hintModel.UnlockedCellPosRows.Count; i++)
      for (j = i + 1; j < hintModel.UnlockedCellPosRows.Count; j++)
      {
        GameState boostedGameState = original.Clone();
        int localRow1 = sector.ConvertToLocalRow(hintModel.UnlockedCellPosRows[i]);
        int localCol1 = sector.ConvertToLocalCol(hintModel.UnlockedCellPosColumns[i]);
        int localRow2 = sector.ConvertToLocalRow(hintModel.UnlockedCellPosRows[j]);
        int localCol2 = sector.ConvertToLocalCol(hintModel.UnlockedCellPosColumns[j]);
        // A pair with any cell outside the current sector is logged and skipped rather than
        // simulated.
        if (localRow1 < 0 || localCol1 < 0 || localRow2 < 0 || localCol2 < 0)
        {
          DebugConsole.Log("Somethings wrong: some tutorial cellpos is out of current sector " + 
                         $"c1: {hintModel.UnlockedCellPosColumns[i]} " +
                         $"r1: {hintModel.UnlockedCellPosRows[i]} " +
                         $"c2: {hintModel.UnlockedCellPosColumns[j]} " +
                         $"r2: {hintModel.UnlockedCellPosRows[j]}", LogType.Error, true);
          continue;
        }
        boostedGameState.SwapElements(localRow1, localCol1, localRow2, localCol2);
        boostedGameState.Blow();
        for (int row = 0; row < 9; row++)
        {
          for (int col = 0; col < 12; col++)
          {
            if (GameState.cellType[row, col] == 0)
              continue;

            if (boostedGameState.blockType[row, col] == 0)
            {
              return true;
            }
          }
        }
      }
    return false;
  }


  /// <summary>
  /// A fixed duration is handed to the game-state factory.
  /// </summary>
  private float GetInGameDuration()
  {
    return 0.5f;
  }
  
  
  protected override void AfterDisplay()
  {
    base.AfterDisplay();
    StartCoroutine(WaitForLvlModel());
    StartCoroutine(DelayAutoMatches());
  }

  /// <summary>
  /// While the blob is alive, it asks the controller every 2 frames to delay auto matches by 3
  /// frames. The windows overlap, so auto matches stay held off as long as the hint exists.
  /// </summary>
  private IEnumerator DelayAutoMatches()
  {
    var ingame = inGameCycleController;
    while (this != null && ingame != null)
    {
      ingame.DelayAutoMatchesFrames(3);
      yield return new WaitForFrames(2);
    }
  }

  private IEnumerator WaitForLvlModel()
  {
    while (inGameCycleController.CurrentLvl == null)
      yield return null;

    // The level number is calcLvlNumber() + 1, and only the first SpecialHint with that level is
    // added.
    int lvlNum = inGameCycleController.CurrentLvl.calcLvlNumber() + 1;
    foreach (var hint in specialHints)
    {
      if (hint.level != lvlNum)
        continue;

      // An aspect ratio below 1, meaning the screen is taller than wide, picks the portrait
      // prefab.
      NGUITools.AddChild(specialHintsParent,
        DeviceStatus.Instance.AspectRatioFloat < 1f
          ? hint.hintPortrait
          : hint.hintLandscape);
      break;
    }
  }
}
