/*
 * Base class for boosts aimed at a grid cell. While active, it listens to touch down, enter and
 * exit events on every cell position of the current sector. It remembers the last hovered cell and
 * drives the showHelp, updateHelp and hideHelp hooks as that cell changes. Update makes a mouse
 * release apply OnTouchUp to the remembered cell, and an optional cursor follows the mouse while
 * dragging. Deactivation reverses the subscriptions, removes the cursor and hides help.
 */
using UnityEngine;

using System.Collections.Generic;
using Assets.scripts.inGame.gridElement.blocks;
using Assets.scripts.inGame.blockChain;
using Assets.Modules.utils.singletone;
using Assets.scripts.inGame.InGameCycleController;
using Assets.Scripts.inGame.grid;

public abstract class LocalBoost : Boost {

    public Assets.Scripts.inGame.grid.InGameGrid grid;
    public Transform boostCursorPrefab;
    public bool isDragable;

    protected Transform boostCursor;
    protected CellPosition _lastCellPos;

    public ShuffleInGameCycleController _inGameCycleController {
        get {
            return SceneComponentProvider.GetComponent(typeof(ShuffleInGameCycleController)) as ShuffleInGameCycleController;
        }
    }

    override protected void onActivate() {
        base.onActivate();
        subscribeOnCellTouch();
        // The cursor exists only for draggable boosts that have a prefab, and Update positions it
        // only when it exists.
        if (isDragable && boostCursorPrefab != null) {
            boostCursor = Instantiate(boostCursorPrefab);
        }
        showHelp();
    }

    override protected void onDeactivate() {
        base.onDeactivate();
        unsubscribeOnCellTouch();
        if (boostCursor != null) {
            Destroy(boostCursor.gameObject);
            boostCursor = null;
        }
        // Passing null hides help for the last cell and clears the remembered cell.
        updateLastCell(null);
    }

    /// <summary>
    /// The cursor is placed at the mouse's world point with z forced to 0. A release over no
    /// remembered cell breaks a draggable boost; a non-draggable boost stays active.
    /// </summary>
    virtual protected void Update() {
        if (isActive && boostCursor != null) {
            Vector3 pos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
            boostCursor.transform.position = new Vector3(pos.x, pos.y, 0);
        }
        if (isActive && Input.GetMouseButtonUp(0)) {
            if (_lastCellPos != null) {
                OnTouchUp(_lastCellPos);
            } else {
                if (isDragable) {
                    breakeSelf();
                }
            }
        }
    }

    private void OnTouchDownEvent(CellPosition cellPos) {
        // Touches on cells that GridInputController reports as locked never reach the subclass
        // hooks.
        if (!_inGameCycleController.GridInputController.isLock(cellPos)) {
            OnTouchDown(cellPos);
        }        
    }

    virtual protected void OnTouchDown(CellPosition cellPos) {}

    private void OnTouchUpEvent(CellPosition cellPos) {
        if (!_inGameCycleController.GridInputController.isLock(cellPos)) {
            OnTouchUp(cellPos);
        }
    }

    virtual protected void OnTouchUp(CellPosition cellPos) {}

    /// <summary>
    /// Enter and exit are ignored while inactive, so hovering before activation does not set
    /// _lastCellPos.
    /// </summary>
    private void OnTouchEnterEvent(CellPosition cellPos) {
        if (!_inGameCycleController.GridInputController.isLock(cellPos)) {
            if (!isActive) {
                return;
            }
            updateLastCell(cellPos);
            OnTouchEnter(cellPos);
        }        
    }

    virtual protected void OnTouchEnter(CellPosition cellPos) {}

    private void OnTouchExitEvent(CellPosition cellPos) {
        if (!_inGameCycleController.GridInputController.isLock(cellPos)) {
            if (!isActive) {
                return;
            }
            updateLastCell(null);
            OnTouchExit(cellPos);
        }
    }

    virtual protected void OnTouchExit(CellPosition cellPos) { }

    virtual protected void showHelp() {}

    virtual protected void updateHelp(CellPosition cellPos, CellPosition prevCellPos) {}

    virtual protected void hideHelp(CellPosition prevCellPos) {}

    /// <summary>
    /// Walks the sector that is current at this moment. unsubscribeOnCellTouch walks the sector
    /// current at its own call, so both must see the same sector for the handlers to be removed.
    /// </summary>
    private void subscribeOnCellTouch() {
        List<CellPosition> allCellpositions = grid.currentSector.allCellPositionList;
        for (int i = allCellpositions.Count - 1; i >= 0; i--) {
            CellPosition cellpos = allCellpositions[i];

            cellpos.onTouchDownEvent += OnTouchDownEvent;
            cellpos.onTouchEnterEvent += OnTouchEnterEvent;
            cellpos.onTouchExitEvent += OnTouchExitEvent;
        }
    }

    private void unsubscribeOnCellTouch() {
        List<CellPosition> allCellpositions = grid.currentSector.allCellPositionList;
        for (int i = allCellpositions.Count - 1; i >= 0; i--) {
            CellPosition cellpos = allCellpositions[i];
            cellpos.onTouchDownEvent -= OnTouchDownEvent;
            cellpos.onTouchEnterEvent -= OnTouchEnterEvent;
            cellpos.onTouchExitEvent -= OnTouchExitEvent;
        }
    }

    /// <summary>
    /// Re-entering the same cell does nothing. A new cell triggers updateHelp with the previous
    /// cell, and null triggers hideHelp for the previous cell before it is cleared.
    /// </summary>
    private void updateLastCell(CellPosition cellPos) {
        if (cellPos == _lastCellPos) { return; }

        if (cellPos != null) {
            updateHelp(cellPos, _lastCellPos);
        } else {
            hideHelp(_lastCellPos);
        }

        _lastCellPos = cellPos;
    }
}
