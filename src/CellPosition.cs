/*
 * Represents one grid slot in a Unity match game. It holds a chain of decorated cells, each of
 * which may carry a chain of blocks, and exposes queries over those chains. It forwards touches
 * from a polling input receiver to the top block and to its own events. SetCell and the generator,
 * teleport and catch setters parent cells under this transform and subscribe OnDestroyCellEvent.
 * When a cell is destroyed, that handler promotes the next inner cell or empties the slot. Most
 * mutations call InGameGrid.NotifyGridOfChange, and changes of the main cell are reported through
 * CellChanged.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Assets.Modules.utils.singletone;
using Assets.scripts.inGame;
using Assets.scripts.inGame.blockChain;
using Assets.scripts.inGame.InGameCycleController;
using InGame;
using Assets.Scripts.inGame.grid;
using Assets.Scripts.inGame.gridElement.cells.behaviours;

//логическая и графическая координата клетки
public class CellPosition : MonoBehaviour {
    /// <summary>
    /// Named border and decoration pieces; no member of this class reads these values.
    /// </summary>
    public enum BorderType {
        LEFT,
        RIGHT,
        TOP,
        BOTTOM,
        LEFT_EXTRA,
        RIGHT_EXTRA,
        TOP_EXTRA,
        BOTTOM_EXTRA,
        OUT_TOP_RIGHT,
        OUT_TOP_LEFT,
        OUT_BOTTOM_RIGHT,
        OUT_BOTTOM_LEFT,
        IN_TOP_RIGHT,
        IN_TOP_LEFT,
        IN_BOTTOM_RIGHT,
        IN_BOTTOM_LEFT,
        FlOWERS_BOTTOM_1,
        FLOWERS_BOTTOM_2,
        FLOWERS_TOP,
        FLOWERS_LEFT_1,
        FLOWERS_LEFT_2,
        FLOWERS_LEFT_LONG,
        FLOWERS_RIGHT_1,
        FLOWERS_RIGHT_2,
        FLOWERS_RIGHT_LONG,
        BORDER_EXTRA_TOP_RIGHT,
        BORDER_EXTRA_BOTTOM_RIGHT,
        BORDER_EXTRA_TOP_LEFT,
        BORDER_EXTRA_BOTTOM_LEFT,
    }

    /// <summary>
    /// Stored as plain ints in gravityDir and fallDir and compared through casts; PlayWindAnimation
    /// tweens along Y for Down/Up and along X for Left/Right.
    /// </summary>
    public enum GravityDir {
        Down = 0,
        Left = 1,
        Up = 2,

        Right = 3
    }

    /// <summary>
    /// A conveyer position reports hasCell even when cell is null; see ContentType.
    /// </summary>
    public enum CellPositionContentType {
        empty = 0,
        hasCell = 1
    }

    /// <summary>
    /// Awake subscribes to this receiver without a null check, so it must be assigned in the
    /// inspector; OnDisable does check it for null.
    /// </summary>
    public InGame.PollingGridInputReceiver inputReceiver;

    /// <summary>
    /// Only the direct children of this transform are touched by SetOldLayerToBorderParts.
    /// </summary>
    public Transform borders;
    
    /// <summary>
    /// Outline toggles these four renderers with mask bits 1, 2, 4 and 8 in the order top, right,
    /// bottom, left.
    /// </summary>
    public SpriteRenderer topBound;
    public SpriteRenderer rightBound;
    public SpriteRenderer bottomBound;
    public SpriteRenderer leftBound;

    public SpriteRenderer blackoutSquare;

    #region Wind Animation

    [Header("Wind Animation")]
    [SerializeField]
    Animator WindAnimator;

    /// <summary>
    /// Used as the target local coordinate for Down and Left, and negated for Up and Right: with
    /// -0.15 the block tweens to local Y -0.15 for Down and to +0.15 for Up.
    /// </summary>
    [SerializeField]
    [Header("Дельта смещения блока реакции блока на ветерок")]
    float animationTweenDelta = -0.15f;
    [SerializeField]
    [Header("Кривая реакции блока на ветерок")]
    AnimationCurve animationCurve;
    [SerializeField]
    [Header("Продолжительность реакции блока на ветерок")]
    public float animationTime = 0.5f;
    #endregion
    
    /// <summary>
    /// Head of the decorator chain; every query walks inward through decoratedCell.
    /// </summary>
    [NonSerialized]
    public Cell cell;
    [NonSerialized]
    public bool isIgnored;
    /// <summary>
    /// Holds a GravityDir value as an int; any other value makes PlayWindAnimation fall back to
    /// fallDir.
    /// </summary>
    [NonSerialized]
    public int gravityDir;
    [NonSerialized]
    public CellPosition cpFallFrom;
    [NonSerialized]
    public CellPosition cpFallTo;
    /// <summary>
    /// These local sector coordinates, not globalRow/globalCol, drive every neighbour, link and
    /// shuffle check below.
    /// </summary>
    [NonSerialized]
    public int currentSectorLocalRow;
    [NonSerialized]
    public int currentSectorLocalCol;
    [NonSerialized]
    public int currentSectorLocalID;
    [NonSerialized]
    public int globalRow;
    [NonSerialized]
    public int globalCol;
    [NonSerialized]
    public bool isInActiveSector;
    [NonSerialized]
    public BlockGeneratorCell relevantGenerator;
    /// <summary>
    /// Uses the same bit layout that WillLink reads from cell.LockBit, but WillShuffle reads it
    /// from the position: 1 closes the side toward row+1, 4 toward row-1, 2 toward col+1, 8 toward
    /// col-1.
    /// </summary>
    [NonSerialized]
    public int shuffleLockBit;

    /// <summary>
    /// -1 means no direction; it is only consulted when gravityDir is not a GravityDir value.
    /// </summary>
    [NonSerialized]
    public int fallDir = -1;
    [NonSerialized]
    public List<CellPosition> NextGravityCellPosition = new List<CellPosition>();
    [NonSerialized]
    public CellPosition PrevGravityCellPosition = null;

    [NonSerialized]
    public bool UsedByAnimation = false;

    [NonSerialized]
    public BlockGeneratorCell generator;

    [NonSerialized]
    public TeleportOutCell teleportOut;
    [NonSerialized]
    public TeleportInCell teleportIn;
    [NonSerialized]
    public BlockCatchCell catchCell;

    [NonSerialized]
    public bool inConveyer = false;
    [NonSerialized]
    public bool isDamageForbidden = false;

    public event Action<CellPosition> onTouchDownEvent;

    public event Action<CellPosition> onTouchDragEvent;

    public event Action<CellPosition> onTouchUpEvent;

    public event Action<CellPosition> onTouchEnterEvent;

    public event Action<CellPosition> onTouchExitEvent;

    public event Action<CellPosition> lockChangeEvent;
    
    public event Action<CellPosition, Cell> CellChanged;

    /// <summary>
    /// Nesting counter behind IsLock; it is clamped so it never goes below zero.
    /// </summary>
    private int locks;

    private Block recentlyPressed;
    
    /// <summary>
    /// True when a cell is attached or the position is on a conveyer, even if cell is null there.
    /// </summary>
    public CellPositionContentType ContentType {
        get {
            if (cell != null || inConveyer) {
                return CellPositionContentType.hasCell;
            } else {
                return CellPositionContentType.empty;
            }
        }
    }

    /// <summary>
    /// Each true adds one lock and each false removes one, so locks nest: 0 -&gt; true gives 1 and
    /// fires lockChangeEvent, true again gives 2 with no event, false gives 1 with no event, false
    /// gives 0 and fires. An extra false logs a warning and clamps at 0. The grid is notified even
    /// when nothing changes.
    /// </summary>
    public bool IsLock {
        get {
            return locks > 0;
        }
        set {
            InGameGrid.NotifyGridOfChange();
            bool wasLocked = IsLock;
            locks += value ? 1 : -1;
            if (locks < 0) {
                DebugConsole.Log("Unlocked cell more than locked", LogType.Warning, false);
                locks = 0;
            }
            if (wasLocked != IsLock && lockChangeEvent != null) {
                lockChangeEvent(this);
            }
        }
    }

    /// <summary>
    /// Walks the block chain from the outer block inward: a collapsing block gives false, a
    /// damagable block gives true, and a non-bypass block gives false. Only if the block chain is
    /// empty or every block bypasses does it check the cell chain for any lifeCount above zero.
    /// Example: outer bypass block over a damagable inner block gives true.
    /// </summary>
    public bool IsDamageable {
        get {
            if (cell == null) {
                return false;
            }
            for (Block curBlock = cell.block; curBlock != null; curBlock = curBlock.decoratedBlock) {
                if (curBlock.isCollapsing || curBlock.IsKindaCollapsing) {
                    return false;
                }
                if (curBlock.isDamagable) {
                    return true;
                }
                if (!curBlock.damageBypass) {
                    return false;
                }
            }
        	for (Cell curCell = cell; curCell != null; curCell = curCell.decoratedCell) {
        		if (curCell.lifeCount > 0) {
        			return true;
        		}
        	}
            return false;
        }
    }

    /// <summary>
    /// Resolved through SceneComponentProvider on every access and cast; TryGenerateCarpet treats a
    /// null result as "do nothing".
    /// </summary>
    private static ShuffleInGameCycleController InGameCycleController {
        get {
            return (ShuffleInGameCycleController)SceneComponentProvider.GetComponent(
                typeof(ShuffleInGameCycleController)
            );
        }
    }

    /// <summary>
    /// Unlike InGameCycleController, callers here do not check the result for null.
    /// </summary>
    private CellFactoryController CellFactory {
        get {
            return (CellFactoryController)SceneComponentProvider.GetComponent(
                typeof(CellFactoryController)
            );
        }
    }

    public string DebugCoordinatesString {
        get {
            return "c: " + this.currentSectorLocalCol + "("+this.globalCol+") r: " + this.currentSectorLocalRow +
                   "(" + this.globalRow + ")";
        }
    }

    /// <summary>
    /// Row-major ID: localCol 2, localRow 3 and width 5 give 3*5+2 = 17.
    /// </summary>
    public void SetCurrentSectorCoordinates(int localCol, int localRow, int width) {
        this.currentSectorLocalCol = localCol;
        this.currentSectorLocalRow = localRow;
        this.currentSectorLocalID = localRow * width + localCol;
    }

    /// <summary>
    /// Sets IsKindaCollapsing on the block for the length of the tween, so IsDamageable returns
    /// false and a second wind call is ignored until the tween's completion clears it. With no cell
    /// or block, only the wind effect plays.
    /// </summary>
    public void PlayWindAnimation() {
        if (cell != null && cell.block != null) {
            // A block that is already collapsing, tweening or being handled by input is left alone
            // and no wind effect plays.
            if (cell.block.IsKindaCollapsing || cell.block.isTweening || cell.block.IsBeingInteractedWith) return;
            cell.block.IsKindaCollapsing = true;
        }
        
        WindAnimator.gameObject.SetActive(true);
        WindAnimator.SetTrigger("Play");

        LTDescr blockAnimationTween = null;

        // Wind effect rotation about Z: Down -90, Up 90, Left 180, Right 0 degrees.
        switch (gravityDir) {
            case (int)GravityDir.Down:
                if (cell != null && cell.block != null)
                    blockAnimationTween = LeanTween.moveLocalY(cell.block.gameObject, animationTweenDelta, animationTime);
    
                WindAnimator.transform.localEulerAngles = new Vector3(0, 0, -90);
                break;
            case (int)GravityDir.Up:
                if (cell != null && cell.block != null)
                    blockAnimationTween = LeanTween.moveLocalY(cell.block.gameObject, -animationTweenDelta, animationTime);
    
                WindAnimator.transform.localEulerAngles = new Vector3(0, 0, 90);
                break;
            case (int)GravityDir.Left:
                if (cell != null && cell.block != null)
                    blockAnimationTween = LeanTween.moveLocalX(cell.block.gameObject, animationTweenDelta, animationTime);
                
                WindAnimator.transform.localEulerAngles = new Vector3(0, 0, 180);
                break;
            case (int)GravityDir.Right:
                if (cell != null && cell.block != null)
                    blockAnimationTween = LeanTween.moveLocalX(cell.block.gameObject, -animationTweenDelta, animationTime);

                WindAnimator.transform.localEulerAngles = new Vector3(0, 0, 0);
                break;
            // When fallDir is -1 or unknown, nothing is tweened and the animator keeps its
            // previous rotation.
            default:
                switch (fallDir) {
                    case (int)GravityDir.Down:
                        if (cell != null && cell.block != null)
                            blockAnimationTween = LeanTween.moveLocalY(cell.block.gameObject, animationTweenDelta, animationTime);
            
                        WindAnimator.transform.localEulerAngles = new Vector3(0, 0, -90);
                        break;
                    case (int)GravityDir.Up:
                        if (cell != null && cell.block != null)
                            blockAnimationTween = LeanTween.moveLocalY(cell.block.gameObject, -animationTweenDelta, animationTime);
            
                        WindAnimator.transform.localEulerAngles = new Vector3(0, 0, 90);
                        break;
                    case (int)GravityDir.Left:
                        if (cell != null && cell.block != null)
                            blockAnimationTween = LeanTween.moveLocalX(cell.block.gameObject, animationTweenDelta, animationTime);
                        
                        WindAnimator.transform.localEulerAngles = new Vector3(0, 0, 180);
                        break;
                    case (int)GravityDir.Right:
                        if (cell != null && cell.block != null)
                            blockAnimationTween = LeanTween.moveLocalX(cell.block.gameObject, -animationTweenDelta, animationTime);

                        WindAnimator.transform.localEulerAngles = new Vector3(0, 0, 0);
                        break;
                }
                break;
        }

        if (blockAnimationTween != null) {
            // Captured so the completion callback clears the flag on the block that was animated,
            // even if the position holds another block by then.
            var animatedBlock = cell.block;
            
            blockAnimationTween.setEase(animationCurve)
                .onComplete += () => {
                    if (animatedBlock != null)
                        animatedBlock.IsKindaCollapsing = false;
                };

        } else if (cell != null && cell.block != null) {
            // No tween was started, so the flag set above is dropped at once; otherwise the block
            // would stay undamageable.
            cell.block.IsKindaCollapsing = false;
        }

    }

    public void SetOldLayerToBorderParts(int oldLayer) {
        for (int i = 0; i < borders.childCount; i++) {
            Transform t = borders.GetChild(i);
            t.gameObject.layer = oldLayer;
        }
    }

    /**
	 * Сеттер для ячейки.
	 * 
	 * @param newCell
	 *            ячейка, которая должна быть вставлена на позицию
	 * @param setPosition
	 *            иногда, ячейку нельзя вставить в позицию, так как "крест" ячейки
	 *            смещён. в таком случае ставим флажок и вставлянм ячейку не нашу позицию.
	 * @return ячейка, которая была на позиции до того, как её заменили
	 */
	public Cell SetCell(Cell newCell, bool setPosition = true) {
        // Order matters: unsubscribe the old cell, parent and subscribe the new one, swap, then
        // clear the old cell's back-link only if it still points here. After that, raise
        // CellChanged with the old cell and finally reparent the new cell's outer block.
        InGameGrid.NotifyGridOfChange();
        if (cell != null) {
            cell.DestroyEventHandler -= OnDestroyCellEvent;
        }
        if (newCell != null) {
            newCell.transform.parent = transform;
            if (setPosition) {
                newCell.transform.localPosition = Vector3.zero;
            }
            newCell.DestroyEventHandler += OnDestroyCellEvent;
            newCell.cellPosition = this;
        }
        Cell oldCell = cell;
        cell = newCell;
        // Uses Unity's object-to-bool conversion, so a destroyed old cell is skipped as well as a
        // null one.
        if (oldCell && oldCell.cellPosition == this) {
            oldCell.cellPosition = null;
        }
        if (CellChanged != null) {
            CellChanged(this, oldCell);
        }
        if (cell != null && cell.block != null) {
            cell.block.transform.parent = cell.transform;
            // Records the frame in which the block arrived at this position.
            cell.block.onFrameChange = Time.frameCount;
            cell.block.cellPosition = this;
        }
        return oldCell;
    }

    /// <summary>
    /// The generator lives in its own field, outside the cell chain; passing null unsubscribes and
    /// detaches the current generator.
    /// </summary>
    public void SetGeneratorCell(BlockGeneratorCell newCell) {
        InGameGrid.NotifyGridOfChange();
        // Only the replaced generator's destroy handler is removed; the main cell keeps its own,
        // so its destruction still refills or clears this position. The same holds for
        // SetTeleport and SetBlockCatchCell.
        if (generator != null) {
            generator.DestroyEventHandler -= OnDestroyCellEvent;
        }
        if (newCell != null) {
            newCell.transform.parent = transform;
            newCell.transform.localPosition = Vector3.zero;
            newCell.DestroyEventHandler += OnDestroyCellEvent;
            newCell.cellPosition = this;
        }
        generator = newCell;
    }

    /// <summary>
    /// Shared by both teleport overloads; it does not assign a field, so each caller passes the
    /// current field and stores the new cell afterwards.
    /// </summary>
    private void SetTeleport(Cell oldCell, Cell newCell) {
        InGameGrid.NotifyGridOfChange();
        if (oldCell != null) {
            oldCell.DestroyEventHandler -= OnDestroyCellEvent;
        }
        if (newCell != null) {
            newCell.transform.parent = transform;
            newCell.transform.localPosition = Vector3.zero;
            newCell.DestroyEventHandler += OnDestroyCellEvent;
            newCell.cellPosition = this;
        }
    }

    public void SetTeleportCell(TeleportOutCell newCell) {
        SetTeleport(teleportOut, newCell);
        teleportOut = newCell;
    }

    public void SetTeleportCell(TeleportInCell newCell) {
        SetTeleport(teleportIn, newCell);
        teleportIn = newCell;
    }
    
    /// <summary>
    /// The parameter shadows the field, hence the this. prefix; the back-link is set through
    /// setCellPos, not the cellPosition field.
    /// </summary>
    public void SetBlockCatchCell(BlockCatchCell catchCell) {
        InGameGrid.NotifyGridOfChange();
        if (this.catchCell != null) {
            this.catchCell.DestroyEventHandler -= OnDestroyCellEvent;
        }
        if (catchCell != null) {
            catchCell.transform.parent = transform;
            catchCell.transform.localPosition = Vector3.zero;
            catchCell.DestroyEventHandler += OnDestroyCellEvent;
            catchCell.setCellPos(this);
        }
        this.catchCell = catchCell;
    }

    /// <summary>
    /// Column comes first, then row.
    /// </summary>
    public void SetPosition(int c, int r) {
        globalRow = r;
        globalCol = c;
    }

    /// <summary>
    /// When makeCarpet is set, the carpet insertion is attempted before the cell is damaged; with
    /// no cell nothing happens.
    /// </summary>
    public void Damage(DamageType dmgType, bool makeCarpet = false) {
	    if (cell != null) {
	    	if (makeCarpet) {
	    		TryGenerateCarpet();
	    	}
	        cell.Damage(dmgType, makeCarpet);
	    }
	}

    public void Compress() {
        // Scales the whole position to zero over 0.35 seconds; nothing in this class restores the
        // scale.
        LeanTween.scale(gameObject, Vector3.zero, .35f);
    }

    /// <summary>
    /// Compares each Cell in the chain with the model through Equals and counts matches.
    /// </summary>
    public int CountCellsByModel(CellModel model) {
        int count = 0;
        Cell curCell = cell;
        while(curCell != null) {
            if (curCell.Equals(model)) {
                count++;
            }

            curCell = curCell.decoratedCell;
        }
        return count;
    }

    /// <summary>
    /// Counts diagonals and the position itself as neighbours, since a delta of 0,0 passes.
    /// </summary>
    public bool IsNeighborOf(CellPosition cellPos) {
        if (cellPos == null) {
            return false;
        }
        return Mathf.Abs(currentSectorLocalCol - cellPos.currentSectorLocalCol) <= 1 &&
               Mathf.Abs(currentSectorLocalRow - cellPos.currentSectorLocalRow) <= 1;
    }

    /// <summary>
    /// Excludes diagonals, yet the same position (0,0 delta) still returns true.
    /// </summary>
    public bool IsOrthogonalNeighbourOf(CellPosition cp) {
        if (cp == null) {
            return false;
        }

        int rowDelta = Mathf.Abs(cp.currentSectorLocalRow - currentSectorLocalRow);
        int colDelta = Mathf.Abs(cp.currentSectorLocalCol - currentSectorLocalCol);

        if (rowDelta > 1 || colDelta > 1) {
            return false;
        }
        if (rowDelta == 1 && colDelta == 1) {
            return false;
        }

        return true;
    }

// можно ли сложить два блока
    public bool WillLink(CellPosition cellPos) {
        // Both positions need a cell. Each axis is checked separately: this cell's bit toward the
        // other must be clear and the other cell's opposite bit must be clear. A diagonal step
        // with row+1 and col+1 checks bits 1 and 2 here and bits 4 and 8 there. A gap of 2 or more
        // on either axis gives false.
        if (cellPos.cell == null || cell == null) {
            return false;
        }

        switch (cellPos.currentSectorLocalRow - currentSectorLocalRow) {
            case 1:
                // вторая клетка выше нашей
                if ((cell.LockBit & 1) > 0 || (cellPos.cell.LockBit & 4) > 0) {
                    return false;
                }
                break;
            case -1:
                // вторая клетка ниже нашей
                if ((cell.LockBit & 4) > 0 || (cellPos.cell.LockBit & 1) > 0) {
                    return false;
                }
                break;
            case 0:
                break;
            default:
                return false;
        }
		
        switch (cellPos.currentSectorLocalCol - currentSectorLocalCol) {
            case 1:
                // вторая клетка правее нашей
                if ((cell.LockBit & 2) > 0 || (cellPos.cell.LockBit & 8) > 0) {
                    return false;
                }
                break;
            case -1:
                // вторая клетка левее нашей
                if ((cell.LockBit & 8) > 0 || (cellPos.cell.LockBit & 2) > 0) {
                    return false;
                }
                break;
            case 0:
                break;
            default:
                return false;
        }
		
        return true;
    }

// можно ли переставить блоки местами (блоки чейн-групп)
    public bool WillShuffle(CellPosition cellPos) {
        // Same axis checks as WillLink, but on each position's shuffleLockBit rather than the
        // cells' LockBit; both positions still need a cell.
        if (cellPos.cell == null || cell == null) {
            return false;
        }

        switch (cellPos.currentSectorLocalRow - currentSectorLocalRow) {
            case 1:
                // вторая клетка выше нашей
                if ((shuffleLockBit & 1) > 0 || (cellPos.shuffleLockBit & 4) > 0) {
                    return false;
                }
                break;
            case -1:
                // вторая клетка ниже нашей
                if ((shuffleLockBit & 4) > 0 || (cellPos.shuffleLockBit & 1) > 0) {
                    return false;
                }
                break;
            case 0:
                break;
            default:
                return false;
        }
		
        switch (cellPos.currentSectorLocalCol - currentSectorLocalCol) {
            case 1:
                // вторая клетка правее нашей
                if ((shuffleLockBit & 2) > 0 || (cellPos.shuffleLockBit & 8) > 0) {
                    return false;
                }
                break;
            case -1:
                // вторая клетка левее нашей
                if ((shuffleLockBit & 8) > 0 || (cellPos.shuffleLockBit & 2) > 0) {
                    return false;
                }
                break;
            case 0:
                break;
            default:
                return false;
        }
		
        return true;
    }

    public void Outline(int boundMask) {
        // Example: mask 5 enables the top and bottom bounds and hides right and left.
        topBound.enabled = (boundMask & 1) != 0;
        rightBound.enabled = (boundMask & 2) != 0;
        bottomBound.enabled = (boundMask & 4) != 0;
        leftBound.enabled = (boundMask & 8) != 0;
    }

    public void Blackout(bool isEnabled) {
        // The square is never shown over an empty position.
        blackoutSquare.enabled = isEnabled && cell != null;
    }

    public bool ContainsCell(CellModel cellModel) {
        // Matches by cellModel.Equals anywhere in the chain; the string overload below compares
        // cellModel.View instead.
        for (Cell curCell = cell; curCell != null; curCell = curCell.decoratedCell) {
            if (curCell.cellModel.Equals(cellModel)) {
                return true;
            }
        }
        return false;
    }

    public bool ContainsCell(string cellView) {
        for (Cell curCell = cell; curCell != null; curCell = curCell.decoratedCell) {
            if (curCell.cellModel.View == cellView) {
                return true;
            }
        }
        return false;
    }
    
    public bool ContainsBlock(BlockModel blockModel) {
        // True if any cell in the chain reports the block model.
        for (Cell curCell = cell; curCell != null; curCell = curCell.decoratedCell) {
            if (curCell.ContainsBlock(blockModel)) {
                return true;
            }
        }
        return false;
    }
    
    public bool CanProduceBlock(BlockModel blockModel) {
        for (Cell curCell = cell; curCell != null; curCell = curCell.decoratedCell) {
            if (curCell.CanProduceBlock(blockModel)) {
                return true;
            }
        }
        return false;
    }
    
    public bool ContainsBlock(string blockView) {
        for (Cell curCell = cell; curCell != null; curCell = curCell.decoratedCell) {
            if (curCell.ContainsBlock(blockView, false)) {
                return true;
            }
        }
        return false;
    }

    public void HideFromCurrentSector() {
        // Moves the position off screen by 9000 on every axis; each hide must be paired with one
        // ShowInCurrentSector, since the offsets add.
        transform.position = transform.position + new Vector3(9000, 9000, 9000);
    }

    public void ShowInCurrentSector() {
        transform.position = transform.position - new Vector3(9000, 9000, 9000);
    }

    public void TryGenerateCarpet() {
        // Runs only when CarpetCellModel allows a carpet here and the cycle controller exists. It
        // takes the first CarpetCellModel from the bank and builds a cell from it, then installs
        // it as the top cell's decorated cell. The value returned by that call is set as the
        // carpet's own decorated cell. CellChanged receives the current top cell rather than a
        // replaced one.
        if (!CarpetCellModel.CanGenerateCarpetInto(this)) {
            return;
        }
        if (InGameCycleController == null) {
            return;
        }
        List<object> models = InGameCycleController.CellModelBank.GetModels(typeof(CarpetCellModel));
        CarpetCellModel cm = models[0] as CarpetCellModel;
        Cell carpet = CellFactory.createCell(cm);
        Cell oldBot = cell.SetDecoratedCell(carpet);
        carpet.SetDecoratedCell(oldBot);
        if (CellChanged != null) {
            CellChanged(this, cell);
        }
    }

    void Awake() {
        // Handlers are subscribed once per Awake; OnDisable removes them.
        inputReceiver.MouseDownReceived += OnMouseDownReceived;
        inputReceiver.MouseDragReceived += OnMouseDragReceived;
        inputReceiver.MouseUpReceived += OnMouseUpReceived;
        inputReceiver.MouseEnterReceived += OnMouseEnterReceived;
        inputReceiver.MouseExitReceived += OnMouseExitReceived;
    }

    void OnDestroyCellEvent(Cell cellSender) {
        // A destroyed cell with an inner cell hands the position to that inner cell through
        // SetCell. Otherwise every block in its block chain is destroyed and the position is
        // emptied. The sender is unsubscribed first so SetCell's own unsubscribe is harmless.
        cellSender.DestroyEventHandler -= OnDestroyCellEvent;
        if (cellSender.decoratedCell != null) {
            SetCell(cellSender.decoratedCell);
        }
        else {
            for (Block block = cellSender.block; block != null; block = block.decoratedBlock) {
                block.destroySelf(false);
            }
            SetCell(null);
        }
      
    }

    void OnMouseDownReceived(PollingGridInputReceiver receiver, PollingPlayerGridInputController.KnownTouch touchInfo) {
        // The top block gets the touch first, then listeners of onTouchDownEvent.
        if (cell != null && cell.block != null) {
            cell.block.onTouchDown();
        }
        if (onTouchDownEvent != null) {
            onTouchDownEvent(this);
        }
    }

    void OnMouseDragReceived(PollingGridInputReceiver receiver, PollingPlayerGridInputController.KnownTouch touchInfo) {
        // Drag and enter go only to listeners; the block is not told.
        if (onTouchDragEvent != null) {
            onTouchDragEvent(this);
        }
    }

    void OnMouseUpReceived(PollingGridInputReceiver receiver, PollingPlayerGridInputController.KnownTouch touchInfo) {
        if (cell != null && cell.block != null) {
            cell.block.onTouchUp();
        }
        if (onTouchUpEvent != null) {
            onTouchUpEvent(this);
        }
    }

    void OnMouseEnterReceived(PollingGridInputReceiver receiver, PollingPlayerGridInputController.KnownTouch touchInfo) {
        if (onTouchEnterEvent != null) {
            onTouchEnterEvent(this);
        }
    }

    void OnMouseExitReceived(PollingGridInputReceiver receiver, PollingPlayerGridInputController.KnownTouch touchInfo) {
        if (cell != null && cell.block != null) {
            cell.block.OnTouchExit();
        }
        if (onTouchExitEvent != null) {
            onTouchExitEvent(this);
        }
    }

    /// <summary>
    /// Returns the innermost cell of the chain, or null for an empty position.
    /// </summary>
    public Cell GetLastDecoratedCell() {
        if (cell == null) {
            return null;
        }
        Cell curCell = cell;
        while (curCell.decoratedCell != null) {
            curCell = curCell.decoratedCell;
        }
        return curCell;
    }
    
    public Cell GetCellDecorator(Cell decoratedCell) {
        // Returns the cell whose decoratedCell is the given one, or null if none is found. The top
        // cell itself gives null, while passing null returns the innermost cell.
        Cell curCell = this.cell;
        while (curCell != null && curCell.decoratedCell != decoratedCell) {
            curCell = curCell.decoratedCell;
        }
        return curCell;
    }

    void OnDisable() {
        // Clears the cell directly, not through SetCell: the grid is not notified, and the cell
        // keeps its parent and its cellPosition back-link. Listeners still get CellChanged with
        // the old cell.
        if (cell != null) {
            cell.DestroyEventHandler -= OnDestroyCellEvent;
            Cell oldCell = cell;
            cell = null;
            if (CellChanged != null) {
                CellChanged(this, oldCell);
            }
        }
        
        if (inputReceiver != null) {
            inputReceiver.MouseDownReceived -= OnMouseDownReceived;	
            inputReceiver.MouseDragReceived -= OnMouseDragReceived;	
            inputReceiver.MouseUpReceived -= OnMouseUpReceived;
            inputReceiver.MouseEnterReceived -= OnMouseEnterReceived;
            inputReceiver.MouseExitReceived -= OnMouseExitReceived;
        }
    }
}
