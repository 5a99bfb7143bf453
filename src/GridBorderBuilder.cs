/*
 * Builds the decorative frame of a level grid after water has been placed. DrawBorder walks every
 * position and compares content types with the neighbours, adding straight edges, joints, outer
 * and notch corners and random flower edges. DrawWaterBorders then frames each water position with
 * water edges and corners. Both passes read the water map of the scene's WaterViewController
 * through IsWater, so that controller's Build must have filled isWater before Build here runs.
 * Every piece is a copy of a serialized template, parented under a cell position's borders
 * transform by ActivateBorder.
 */
using Assets.scripts.inGame;
using Assets.Scripts.inGame.grid;
using Assets.Modules.utils.singletone;
using Assets.Scripts.inGame;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Templates below are only copied, never moved or changed; a template left unassigned makes
/// Instantiate throw the first time its piece is needed.
/// </summary>
public class GridBorderBuilder : GridBuilderExtension {
    /// <summary>
    /// Resolved on each Build from SceneComponentProvider; only its isWater array is used here.
    /// </summary>
    private WaterViewController waterViewController;

    /// <summary>
    /// Cached grid size, used as bounds by IsWater and IsCellInsideBorder; set at the start of
    /// Build, before either drawing pass.
    /// </summary>
    private int gridW;
    private int gridH;

    /// <summary>
    /// Straight edge templates go on a non-empty position, on the side facing a neighbour of
    /// another content type; the Extra variants are joints added where that edge continues into the
    /// next position (see DrawBorder).
    /// </summary>
    [Header("Прямые границы")]
    [SerializeField]
    private GameObject borderLineTop;
    [SerializeField]
    private GameObject borderLineBottom;
    [SerializeField]
    private GameObject borderLineLeft;
    [SerializeField]
    private GameObject borderLineRight;
    [SerializeField]
    private GameObject borderExtraTop;
    [SerializeField]
    private GameObject borderExtraBottom;
    [SerializeField]
    private GameObject borderExtraLeft;
    [SerializeField]
    private GameObject borderExtraRight;
    /// <summary>
    /// Outer corners go on a position whose side neighbour, vertical neighbour and the diagonal
    /// between them all differ from it; for example, a lone cell surrounded by empty positions gets
    /// all four.
    /// </summary>
    [Header("Внешние углы границы")]
    [SerializeField]
    private GameObject borderOutTopRight;
    [SerializeField]
    private GameObject borderOutBottomRight;
    [SerializeField]
    private GameObject borderOutTopLeft;
    [SerializeField]
    private GameObject borderOutBottomLeft;
    /// <summary>
    /// Notch corners, used both on a non-empty position whose diagonal alone differs and on an
    /// empty or water position whose two orthogonal neighbours hold cells; the flower templates
    /// after them are chosen in ActivateFlowerBorder.
    /// </summary>
    [Header("Внешние углы границы к пустой ячейке")]
    [SerializeField]
    private GameObject borderExtraOutTopRight;
    [SerializeField]
    private GameObject borderExtraOutBottomRight;
    [SerializeField]
    private GameObject borderExtraOutTopLeft;
    [SerializeField]
    private GameObject borderExtraOutBottomLeft;
    [SerializeField]
    private GameObject borderFlowersBottom1;
    [SerializeField]
    private GameObject borderFlowersBottom2;
    [SerializeField]
    private GameObject borderFlowersTop;
    [SerializeField]
    private GameObject borderFlowersLeft1;
    [SerializeField]
    private GameObject borderFlowersLeft2;
    [SerializeField]
    private GameObject borderFlowersLeftLong;
    [SerializeField]
    private GameObject borderFlowersRight1;
    [SerializeField]
    private GameObject borderFlowersRight2;
    [SerializeField]
    private GameObject borderFlowersRightLong;
    /// <summary>
    /// Water frame templates: side pieces where a water position meets a non-water one, Out corners
    /// where both adjacent sides are non-water, and In corners where both sides are water but the
    /// diagonal is not.
    /// </summary>
    [Header("Вода")]
    [SerializeField]
    private GameObject waterLeft;
    [SerializeField]
    private GameObject waterRight;
    [SerializeField]
    private GameObject waterTop;
    [SerializeField]
    private GameObject waterBottom;
    [SerializeField]
    private GameObject waterOutTopLeft;
    [SerializeField]
    private GameObject waterOutTopRight;
    [SerializeField]
    private GameObject waterOutBottomRight;
    [SerializeField]
    private GameObject waterOutBottomLeft;
    [SerializeField]
    private GameObject waterInTopLeft;
    [SerializeField]
    private GameObject waterInTopRight;
    [SerializeField]
    private GameObject waterInBottomRight;
    [SerializeField]
    private GameObject waterInBottomLeft;
    [Header("Стыки прямых границ")]
    [SerializeField]
    private bool useBorderExtra = true; // Использовать ли стыки прямых границ?
    [Header("Цветочки")]
    [SerializeField]
    private bool useFlowers = true; // Использовать ли границы-цветочки?

    /// <summary>
    /// Both passes finish within the coroutine's first step; yield break only ends it.
    /// </summary>
    public override IEnumerator Build(InGameModel inGame) {
        // Must precede both drawing passes, which read waterViewController.isWater through
        // IsWater.
        waterViewController = (WaterViewController) SceneComponentProvider.GetComponent(typeof(WaterViewController));
        gridW = grid.globalWidth;
        gridH = grid.globalHeight;
        DrawBorder();
        DrawWaterBorders();
        yield break;
    }

    /// <summary>
    /// Bounds are checked first, so lookups at -1 or at gridW/gridH report no water instead of
    /// indexing outside isWater.
    /// </summary>
    private bool IsWater(int c, int r) {
        if (c < 0 || c >= gridW || r < 0 || r >= gridH) {
            return false;
        }
        return waterViewController.isWater[c, r];
    }

    /// <summary>
    /// Visits every position once, column by column. Water and empty positions only get notch
    /// corners from SetupEmptyCellCorners. Every other position checks its eight neighbours, adds
    /// edges, joints and corners, then tries at most one flower. Edges and corners facing water are
    /// skipped here, because DrawWaterBorders frames water separately.
    /// </summary>
    private void DrawBorder() {
        InGameGrid gr = grid;

        // List order is the order in which flowers are tried on each position. Each try succeeds
        // with probability one half and the first success ends the loop, so earlier types are
        // picked more often; the first type wins half of the positions that fit it.
        List<CellPosition.BorderType> availableFlowers = new List<CellPosition.BorderType>();

        if (useFlowers) {
            availableFlowers.Add(CellPosition.BorderType.FlOWERS_BOTTOM_1);
            availableFlowers.Add(CellPosition.BorderType.FLOWERS_BOTTOM_2);
            availableFlowers.Add(CellPosition.BorderType.FLOWERS_TOP);
            availableFlowers.Add(CellPosition.BorderType.FLOWERS_LEFT_LONG);
            availableFlowers.Add(CellPosition.BorderType.FLOWERS_LEFT_1);
            availableFlowers.Add(CellPosition.BorderType.FLOWERS_LEFT_2);
            availableFlowers.Add(CellPosition.BorderType.FLOWERS_RIGHT_LONG);
            availableFlowers.Add(CellPosition.BorderType.FLOWERS_RIGHT_2);
            availableFlowers.Add(CellPosition.BorderType.FLOWERS_RIGHT_1);
        }

        // Per-side occupancy marks: a placed flower sets them on every position its edge spans, so
        // no later flower on that side overlaps it. They exist only for this call.
        bool[,] wasTop = new bool[gr.globalWidth, gr.globalHeight];
        bool[,] wasBottom = new bool[gr.globalWidth, gr.globalHeight];
        bool[,] wasLeft = new bool[gr.globalWidth, gr.globalHeight];
        bool[,] wasRight = new bool[gr.globalWidth, gr.globalHeight];

        for (int i = 0; i < gr.globalWidth; i++) {
            for (int j = 0; j < gr.globalHeight; j++) {
                // Water positions get no cell borders, only notch corners toward neighbouring
                // cells.
                if (IsWater(i, j)) {
                    SetupEmptyCellCorners(gr, i, j);
                    continue;
                }
                CellPosition.CellPositionContentType currentType = IsCellInsideBorder(i, j);
                // Only non-empty positions carry edges. An edge is drawn on this position's side
                // whenever the neighbour's content type differs and the neighbour is not water.
                if (currentType != CellPosition.CellPositionContentType.empty) {
                    CellPosition.CellPositionContentType newType = IsCellInsideBorder(i + 1, j);
                    if (currentType != newType && !IsWater(i + 1, j)) {
                        ActivateBorder(gr.GlobalGetCellPositionForced(i, j), borderLineRight);
                        // The right edge gets a joint when columns i and i+1 also differ one row
                        // lower. A vertical run of three right edges therefore gets two joints, on
                        // its two upper positions.
                        if (IsCellInsideBorder(i, j - 1) != IsCellInsideBorder(i + 1, j - 1) && useBorderExtra) {
                            ActivateBorder(gr.GlobalGetCellPositionForced(i, j), borderExtraRight);
                        }
                    }

                    newType = IsCellInsideBorder(i - 1, j);
                    if (currentType != newType && !IsWater(i - 1, j)) {
                        ActivateBorder(gr.GlobalGetCellPositionForced(i, j), borderLineLeft);
                        // Each side checks a different neighbour for its joint: left looks one row
                        // up, top one column right, bottom one column left.
                        if (IsCellInsideBorder(i, j + 1) != IsCellInsideBorder(i - 1, j + 1) && useBorderExtra) {
                            ActivateBorder(gr.GlobalGetCellPositionForced(i, j), borderExtraLeft);
                        }
                    }

                    newType = IsCellInsideBorder(i, j + 1);
                    if (currentType != newType && !IsWater(i, j + 1)) {
                        ActivateBorder(gr.GlobalGetCellPositionForced(i, j), borderLineTop);
                        if (IsCellInsideBorder(i + 1, j) != IsCellInsideBorder(i + 1, j + 1) && useBorderExtra) {
                            ActivateBorder(gr.GlobalGetCellPositionForced(i, j), borderExtraTop);
                        }
                    }

                    newType = IsCellInsideBorder(i, j - 1);
                    if (newType != currentType && !IsWater(i, j - 1)) {
                        ActivateBorder(gr.GlobalGetCellPositionForced(i, j), borderLineBottom);
                        if (IsCellInsideBorder(i - 1, j) != IsCellInsideBorder(i - 1, j - 1) && useBorderExtra) {
                            ActivateBorder(gr.GlobalGetCellPositionForced(i, j), borderExtraBottom);
                        }
                    }
                    newType = IsCellInsideBorder(i + 1, j + 1);
                    // Notch corner: only the diagonal differs while both orthogonal neighbours
                    // match, so no straight edge reaches that corner and a corner piece closes it.
                    // The same test repeats for the other three diagonals.
                    if (newType != currentType && !IsWater(i + 1, j + 1) && IsCellInsideBorder(i + 1, j) == currentType && IsCellInsideBorder(i, j + 1) == currentType) {
                        ActivateBorder(gr.GlobalGetCellPositionForced(i, j), borderExtraOutTopRight);
                    }

                    newType = IsCellInsideBorder(i - 1, j + 1);
                    if (newType != currentType && !IsWater(i - 1, j + 1) && IsCellInsideBorder(i - 1, j) == currentType && IsCellInsideBorder(i, j + 1) == currentType) {
                        ActivateBorder(gr.GlobalGetCellPositionForced(i, j), borderExtraOutTopLeft);
                    }

                    newType = IsCellInsideBorder(i - 1, j - 1);
                    if (newType != currentType && !IsWater(i - 1, j - 1) && IsCellInsideBorder(i - 1, j) == currentType && IsCellInsideBorder(i, j - 1) == currentType) {
                        ActivateBorder(gr.GlobalGetCellPositionForced(i, j), borderExtraOutBottomLeft);
                    }

                    newType = IsCellInsideBorder(i + 1, j - 1);
                    if (newType != currentType && !IsWater(i + 1, j - 1) && IsCellInsideBorder(i + 1, j) == currentType && IsCellInsideBorder(i, j - 1) == currentType) {
                        ActivateBorder(gr.GlobalGetCellPositionForced(i, j), borderExtraOutBottomRight);
                    }

                    // c picks left (-1) or right (+1), and r picks bottom (-1) or top (+1). For
                    // the top-right cell of a block with empty positions around it, c = 1 and r =
                    // 1 pass all checks and give borderOutTopRight.
                    for (int c = -1; c <= 1; c += 2) {
                        for (int r = -1; r <= 1; r += 2) {
                            if (currentType != IsCellInsideBorder(i + c, j) &&
                                currentType != IsCellInsideBorder(i, j + r) &&
                                currentType != IsCellInsideBorder(i + c, j + r) &&
                                !IsWater(i + c, j + r) && !IsWater(i + c, j) && !IsWater(i, j + r)) {
                                GameObject corner;
                                if (c < 0) {
                                    if (r < 0) {
                                        corner = borderOutBottomLeft;
                                    } else {
                                        corner = borderOutTopLeft;
                                    }
                                } else {
                                    if (r < 0) {
                                        corner = borderOutBottomRight;
                                    } else {
                                        corner = borderOutTopRight;
                                    }
                                }
                                ActivateBorder(gr.GlobalGetCellPositionForced(i, j), corner);
                            }
                        }
                    }

                    // The loop stops at the first type that TryDrawFlower places, so a position
                    // gets at most one flower.
                    for (int f = 0; f < availableFlowers.Count; f++) {
                        if (TryDrawFlower(i, j, availableFlowers[f], ref wasTop, ref wasBottom, ref wasLeft, ref wasRight)) {
                            break;
                        }
                    }
                } else {
                    // Empty non-water positions get only notch corners, as water positions do.
                    SetupEmptyCellCorners(gr, i, j);
                }
            }
        }
    }

    /// <summary>
    /// Adds a corner on an empty or water position for each diagonal where both orthogonal
    /// neighbours are hasCell and the diagonal is empty and not water. For example, cells to the
    /// left and above plus an empty top-left diagonal give borderExtraOutTopLeft. Off-grid
    /// neighbours count as empty, so positions on the grid edge only match diagonals pointing into
    /// the grid.
    /// </summary>
    private void SetupEmptyCellCorners(InGameGrid currentGrid, int i, int j) {
        for (int c = -1; c <= 1; c += 2) {
            for (int r = -1; r <= 1; r += 2) {
                if (IsCellInsideBorder(i + c, j) == CellPosition.CellPositionContentType.hasCell &&
                    IsCellInsideBorder(i, j + r) == CellPosition.CellPositionContentType.hasCell &&
                    IsCellInsideBorder(i + c, j + r) == CellPosition.CellPositionContentType.empty &&
                    !IsWater(i + c, j + r)) {
                    CellPosition.BorderType border;
                    if (c < 0) {
                        if (r < 0) {
                            border = CellPosition.BorderType.IN_BOTTOM_LEFT;
                        } else {
                            border = CellPosition.BorderType.IN_TOP_LEFT;
                        }
                    } else {
                        if (r < 0) {
                            border = CellPosition.BorderType.IN_BOTTOM_RIGHT;
                        } else {
                            border = CellPosition.BorderType.IN_TOP_RIGHT;
                        }
                    }
                    // The BorderType value only routes to the matching template; it is not stored.
                    switch (border) {
                        case CellPosition.BorderType.IN_BOTTOM_LEFT:
                            ActivateBorder(currentGrid.GlobalGetCellPositionForced(i, j), borderExtraOutBottomLeft);
                            break;
                        case CellPosition.BorderType.IN_TOP_LEFT:
                            ActivateBorder(currentGrid.GlobalGetCellPositionForced(i, j), borderExtraOutTopLeft);
                            break;
                        case CellPosition.BorderType.IN_BOTTOM_RIGHT:
                            ActivateBorder(currentGrid.GlobalGetCellPositionForced(i, j), borderExtraOutBottomRight);
                            break;
                        case CellPosition.BorderType.IN_TOP_RIGHT:
                            ActivateBorder(currentGrid.GlobalGetCellPositionForced(i, j), borderExtraOutTopRight);
                            break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Frames each water position. Every non-water side gets a water edge piece, plus a straight
    /// border line only when that neighbour position is null or has no cell. Corner pieces follow
    /// from the same neighbour tests.
    /// </summary>
    private void DrawWaterBorders() {
        for (int c = 0; c < gridW; c++) {
            for (int r = 0; r < gridH; r++) {
                if (!IsWater(c, r)) {
                    continue;
                }
                CellPosition cp = grid.GlobalGetCellPositionForced(c, r);
                // A null position is skipped before any neighbour lookups.
                if (cp == null) {
                    continue;
                }
                if (!IsWater(c - 1, r)) {
                    if (grid.GlobalGetCellPositionForced(c - 1, r) == null || grid.GlobalGetCellPositionForced(c - 1, r).cell == null) {
                        ActivateBorder(cp, borderLineLeft);
                    }
                    ActivateBorder(cp, waterLeft);
                }
                if (!IsWater(c + 1, r)) {
                    if (grid.GlobalGetCellPositionForced(c + 1, r) == null || grid.GlobalGetCellPositionForced(c + 1, r).cell == null) {
                        ActivateBorder(cp, borderLineRight);
                    }
                    ActivateBorder(cp, waterRight);
                }
                if (!IsWater(c, r + 1)) {
                    if (grid.GlobalGetCellPositionForced(c, r + 1) == null || grid.GlobalGetCellPositionForced(c, r + 1).cell == null) {
                        ActivateBorder(cp, borderLineTop);
                    }
                    ActivateBorder(cp, waterTop);
                }
                if (!IsWater(c, r - 1)) {
                    if (grid.GlobalGetCellPositionForced(c, r - 1) == null || grid.GlobalGetCellPositionForced(c, r - 1).cell == null) {
                        ActivateBorder(cp, borderLineBottom);
                    }
                    ActivateBorder(cp, waterBottom);
                }

                // Out corners need both sides that meet at that corner to be non-water; an
                // isolated water position gets all four.
                if (!IsWater(c - 1, r) && !IsWater(c, r + 1)) {
                    ActivateBorder(cp, waterOutTopLeft);
                }
                if (!IsWater(c + 1, r) && !IsWater(c, r + 1)) {
                    ActivateBorder(cp, waterOutTopRight);
                }
                if (!IsWater(c + 1, r) && !IsWater(c, r - 1)) {
                    ActivateBorder(cp, waterOutBottomRight);
                }
                if (!IsWater(c - 1, r) && !IsWater(c, r - 1)) {
                    ActivateBorder(cp, waterOutBottomLeft);
                }

                // In corners cover the concave case the Out checks miss: both sides are water, but
                // the diagonal between them is not.
                if (IsWater(c - 1, r) && IsWater(c, r + 1) && !IsWater(c - 1, r + 1)) {
                    ActivateBorder(cp, waterInTopLeft);
                }
                if (IsWater(c + 1, r) && IsWater(c, r + 1) && !IsWater(c + 1, r + 1)) {
                    ActivateBorder(cp, waterInTopRight);
                }
                if (IsWater(c + 1, r) && IsWater(c, r - 1) && !IsWater(c + 1, r - 1)) {
                    ActivateBorder(cp, waterInBottomRight);
                }
                if (IsWater(c - 1, r) && IsWater(c, r - 1) && !IsWater(c - 1, r - 1)) {
                    ActivateBorder(cp, waterInBottomLeft);
                }
            }
        }
    }

    // Проверяет, нужно ли рисовать границу с данной ячейкой (находится ли она внутри границ уровня)
    private CellPosition.CellPositionContentType IsCellInsideBorder(int c, int r) {
        // Off-grid positions count as empty, so cells on the grid's rim get outward edges and
        // corners. In-range positions are dereferenced directly, so GlobalGetCellPositionForced
        // must return a position for every in-range coordinate.
        if (c < 0 || c >= gridW || r < 0 || r >= gridH) {
            return CellPosition.CellPositionContentType.empty;
        }
        return grid.GlobalGetCellPositionForced(c, r).ContentType;
    }

    // Пытается отметить границу-цветочек
    private bool TryDrawFlower(int c, int r, CellPosition.BorderType flwrType, ref bool[,] wasTop, ref bool[,] wasBottom, ref bool[,] wasLeft, ref bool[,] wasRight) {
        InGameGrid gr = grid;
        if (flwrType == CellPosition.BorderType.FlOWERS_BOTTOM_1 || flwrType == CellPosition.BorderType.FLOWERS_BOTTOM_2) {
            var ct1 = IsCellInsideBorder(c, r);
            var ct2 = IsCellInsideBorder(c + 1, r);
            var ct3 = IsCellInsideBorder(c + 1, r - 1);
            var ct4 = IsCellInsideBorder(c, r - 1);
            // Bottom edge spanning (c, r) and (c+1, r) against the row below. The caller passes
            // only non-empty positions, so ct1 == ct2 already means c+1 is inside the grid; the &&
            // order keeps wasBottom[c + 1, r] in range.
            if (Random.Range(0, 2) == 1 && ct1 == ct2 && ct2 != ct3 && ct3 == ct4 && !wasBottom[c, r] && !wasBottom[c + 1, r]) {
                ActivateFlowerBorder(gr.GlobalGetCellPositionForced(c, r), flwrType);
                wasBottom[c + 1, r] = wasBottom[c, r] = true;
                return true;
            }
        }

        if (flwrType == CellPosition.BorderType.FLOWERS_TOP) {
            var ct1 = IsCellInsideBorder(c, r);
            var ct2 = IsCellInsideBorder(c + 1, r);
            var ct3 = IsCellInsideBorder(c, r + 1);
            var ct4 = IsCellInsideBorder(c + 1, r + 1);
            // Top edge over the same two-position span, checked against the row above.
            if (Random.Range(0, 2) == 1 && ct1 == ct2 && ct2 != ct3 && ct3 == ct4 && !wasTop[c, r] && !wasTop[c + 1, r]) {
                ActivateFlowerBorder(gr.GlobalGetCellPositionForced(c, r), flwrType);
                wasTop[c + 1, r] = wasTop[c, r] = true;
                return true;
            }
        }

        if (flwrType == CellPosition.BorderType.FLOWERS_LEFT_LONG) {
            var ct1 = IsCellInsideBorder(c, r);
            var ct2 = IsCellInsideBorder(c, r - 1);
            var ct3 = IsCellInsideBorder(c, r - 2);
            var ct4 = IsCellInsideBorder(c - 1, r);
            var ct5 = IsCellInsideBorder(c - 1, r - 1);
            var ct6 = IsCellInsideBorder(c - 1, r - 2);
            // Left edge three positions tall, running down from (c, r). ct1 == ct2 == ct3 ensures
            // rows r-1 and r-2 exist before wasLeft is indexed.
            if (Random.Range(0, 2) == 1 && ct1 == ct2 && ct2 == ct3 && ct3 != ct4 && ct4 == ct5 && ct5 == ct6 && !wasLeft[c, r] && !wasLeft[c, r - 1] && !wasLeft[c, r - 2]) {
                ActivateFlowerBorder(gr.GlobalGetCellPositionForced(c, r), flwrType);
                wasLeft[c, r - 1] = wasLeft[c, r - 2] = wasLeft[c, r] = true;
                return true;
            }
        }

        if (flwrType == CellPosition.BorderType.FLOWERS_RIGHT_LONG) {
            var ct1 = IsCellInsideBorder(c, r);
            var ct2 = IsCellInsideBorder(c, r - 1);
            var ct3 = IsCellInsideBorder(c, r - 2);
            var ct4 = IsCellInsideBorder(c + 1, r);
            var ct5 = IsCellInsideBorder(c + 1, r - 1);
            var ct6 = IsCellInsideBorder(c + 1, r - 2);
            // Mirror of the long left case, checked against column c+1.
            if (Random.Range(0, 2) == 1 && ct1 == ct2 && ct2 == ct3 && ct3 != ct4 && ct4 == ct5 && ct5 == ct6 && !wasRight[c, r] && !wasRight[c, r - 1] && !wasRight[c, r - 2]) {
                ActivateFlowerBorder(gr.GlobalGetCellPositionForced(c, r), flwrType);
                wasRight[c, r - 1] = wasRight[c, r - 2] = wasRight[c, r] = true;
                return true;
            }
        }

        if (flwrType == CellPosition.BorderType.FLOWERS_LEFT_1 || flwrType == CellPosition.BorderType.FLOWERS_LEFT_2) {
            var ct1 = IsCellInsideBorder(c, r);
            var ct2 = IsCellInsideBorder(c, r - 1);
            var ct3 = IsCellInsideBorder(c - 1, r);
            var ct4 = IsCellInsideBorder(c - 1, r - 1);
            // Two-position left edge on (c, r) and (c, r-1). LEFT_LONG is tried before this type
            // in the caller's list, so on a tall enough edge the long flower gets the first
            // chance.
            if (Random.Range(0, 2) == 1 && ct1 == ct2 && ct2 != ct3 && ct3 == ct4 && !wasLeft[c, r] && !wasLeft[c, r - 1]) {
                ActivateFlowerBorder(gr.GlobalGetCellPositionForced(c, r), flwrType);
                wasLeft[c, r - 1] = wasLeft[c, r] = true;
                return true;
            }
        }

        if (flwrType == CellPosition.BorderType.FLOWERS_RIGHT_1 || flwrType == CellPosition.BorderType.FLOWERS_RIGHT_2) {
            var ct1 = IsCellInsideBorder(c, r);
            var ct2 = IsCellInsideBorder(c, r - 1);
            var ct3 = IsCellInsideBorder(c + 1, r);
            var ct4 = IsCellInsideBorder(c + 1, r - 1);
            // Right counterpart of the two-position left case.
            if (Random.Range(0, 2) == 1 && ct1 == ct2 && ct2 != ct3 && ct3 == ct4 && !wasRight[c, r] && !wasRight[c, r - 1]) {
                ActivateFlowerBorder(gr.GlobalGetCellPositionForced(c, r), flwrType);
                wasRight[c, r - 1] = wasRight[c, r] = true;
                return true;
            }
        }

        return false;
    }

    // Отрисовывает границу
    private void ActivateBorder(CellPosition cp, GameObject border) {
        // Null positions are ignored, so callers may pass lookups that find no position.
        if (cp == null) {
            return;
        }

        GameObject bo = GameObject.Instantiate(border);
        // Assigning transform.parent keeps the copy's world position, so the template's
        // localPosition is reapplied to give the same offset relative to cp.borders.
        bo.transform.parent = cp.borders;
        bo.transform.localPosition = border.transform.localPosition;
        // The copy is activated explicitly, so templates may be kept inactive.
        bo.SetActive(true);
    }

    // Добавляет границу-цветочек
    public void ActivateFlowerBorder(CellPosition cp, CellPosition.BorderType borderType) {
        // Maps each of the nine flower types to its template; this method is public, so it can
        // also place a flower outside DrawBorder's checks.
        GameObject border = null;
        switch (borderType) {
            case CellPosition.BorderType.FlOWERS_BOTTOM_1:
                border = borderFlowersBottom1;
                break;
            case CellPosition.BorderType.FLOWERS_BOTTOM_2:
                border = borderFlowersBottom2;
                break;
            case CellPosition.BorderType.FLOWERS_TOP:
                border = borderFlowersTop;
                break;
            case CellPosition.BorderType.FLOWERS_LEFT_1:
                border = borderFlowersLeft1;
                break;
            case CellPosition.BorderType.FLOWERS_LEFT_2:
                border = borderFlowersLeft2;
                break;
            case CellPosition.BorderType.FLOWERS_LEFT_LONG:
                border = borderFlowersLeftLong;
                break;
            case CellPosition.BorderType.FLOWERS_RIGHT_1:
                border = borderFlowersRight1;
                break;
            case CellPosition.BorderType.FLOWERS_RIGHT_2:
                border = borderFlowersRight2;
                break;
            case CellPosition.BorderType.FLOWERS_RIGHT_LONG:
                border = borderFlowersRightLong;
                break;
        }
        ActivateBorder(cp, border);
    }
}
