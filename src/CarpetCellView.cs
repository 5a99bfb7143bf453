/*
 * Decides which borders, outer corners and inner corners of a carpet tile are active by checking
 * the 3 by 3 block of grid positions around it for cells whose model has the same View. A
 * neighbour counts only if its view is a CarpetCellView. When that neighbour has not yet shown its
 * corners, the change is queued on its onShowCorners and applied when it calls ShowCorners.
 * ShowCorners marks the view as shown and runs and clears the queue, so a view set up after its
 * neighbours applies its changes at once while one set up earlier waits.
 */
using Assets.scripts.inGame.gridElement.cells.view;
using System;

public class CarpetCellView : CellViewWithCornersAndBorders {

    /// <summary>
    /// Changes queued by neighbouring views that depend on this view being shown; cleared after
    /// they run once.
    /// </summary>
    public Action< CarpetCellView > onShowCorners;
    /// <summary>
    /// True once ShowCorners has run; setModel resets it.
    /// </summary>
    public bool showed;

    public override void setModel( Cell cell ) {
        base.setModel( cell );
        showed = false;
    }

    protected override void SetUpView() {
        if ( grid == null ) { // we are not ready yet.
            return;
        }
        // The centre slot is this view; the loop below fills the other eight.
        CarpetCellView[,] neighbourhood = new CarpetCellView[ 3, 3 ] { 
            { null, null, null }, 
            { null, this, null}, 
            { null, null, null}
        };
        // collecting your neighbours
        if ( cell == null ) {
            return;
        }
        CellPosition cPos = cell.cellPosition;
        // Without a cell position nothing is set up, and borders and corners keep their current
        // state.
        if ( cPos == null ) {
            return;
        }
        // j is the column offset, running from +1 down to -1, and i is the row offset, running
        // from -1 up to 1; slot [i + 1, 1 - j] is used, so the first index is the row and the
        // second runs from column +1 at 0 to column -1 at 2. Example: for a cell at column 5, row
        // 3, position (6, 2) goes into slot [0, 0].
        for ( int j = 1; j > -2; j-- ) {
            for ( int i = -1; i < 2; i++ ) {
                CellPosition cNextCellPosition = grid.GlobalGetCellPositionForced( cPos.globalCol + j, cPos.globalRow + i );
                if ( cNextCellPosition == null || cNextCellPosition.cell == null ) {
                    neighbourhood[ i + 1, -( j - 1 ) ] = null;
                } else {
                    // Walks the decoration chain and keeps the first cell whose model View matches
                    // this one; its view is cast, so a non-carpet view leaves the slot null.
                    for ( Cell cNextCell = cNextCellPosition.cell; cNextCell != null; cNextCell = cNextCell.decoratedCell ) {
                        if ( cNextCell.cellModel.View == cell.cellModel.View ) {
                            neighbourhood[ i + 1, -( j - 1 ) ] = cNextCell.view as CarpetCellView;
                            break;
                        }
                    }
                }
            }
        }
        // we got the nighbourhood of cells, now we set up corners and borders
        // borders
        if ( Borders[ 0 ] != null ) {
            // Each border faces one side: 0 is row +1 ([2, 1]), 1 is column +1 ([1, 0]), 2 is row
            // -1 ([0, 1]) and 3 is column -1 ([1, 2]). A border is shown when that side is empty;
            // otherwise it is hidden now if the neighbour is shown, or once the neighbour shows.
            if ( neighbourhood[ 2, 1 ] == null ) {
                ActivateCorner( Borders[ 0 ] );
            } else if ( !neighbourhood[ 2, 1 ].showed ) {
                neighbourhood[ 2, 1 ].onShowCorners += ( CarpetCellView v ) => {
                    DeactivateCorner( Borders[ 0 ] );
                };
            } else {
                DeactivateCorner( Borders[ 0 ] );
            }
        }
        if ( Borders[ 1 ] != null ) {
            if ( neighbourhood[ 1, 0 ] == null ) {
                ActivateCorner( Borders[ 1 ] );
            } else if ( !neighbourhood[ 1, 0 ].showed ) {
                neighbourhood[ 1, 0 ].onShowCorners += ( CarpetCellView v ) => {
                    DeactivateCorner( Borders[ 1 ] );
                };
            } else {
                DeactivateCorner( Borders[ 1 ] );
            }
        }
        if ( Borders[ 2 ] != null ) {
            if ( neighbourhood[ 0, 1 ] == null ) {
                ActivateCorner( Borders[ 2 ] );
            } else if ( !neighbourhood[ 0, 1 ].showed ) {
                neighbourhood[ 0, 1 ].onShowCorners += ( CarpetCellView v ) => {
                    DeactivateCorner( Borders[ 2 ] );
                };
            } else {
                DeactivateCorner( Borders[ 2 ] );
            }
        }
        if ( Borders[ 3 ] != null ) {
            if ( neighbourhood[ 1, 2 ] == null ) {
                ActivateCorner( Borders[ 3 ] );
            } else if ( !neighbourhood[ 1, 2 ].showed ) {
                neighbourhood[ 1, 2 ].onShowCorners += ( CarpetCellView v ) => {
                    DeactivateCorner( Borders[ 3 ] );
                };
            } else {
                DeactivateCorner( Borders[ 3 ] );
            }
        }
        // outer corners
        if ( OuterCorners[ 2 ] != null ) {
            // An outer corner is shown only when both sides it joins are empty: 2 needs row -1 and
            // column +1, 3 needs row -1 and column -1, 0 needs row +1 and column -1, and 1 needs
            // column +1 and row +1. It is set at once and never queued.
            if ( neighbourhood[ 0, 1 ] == null && neighbourhood[ 1, 0 ] == null ) {
                ActivateCorner( OuterCorners[ 2 ] );
            } else {
                DeactivateCorner( OuterCorners[ 2 ] );
            }
        }
        if ( OuterCorners[ 3 ] != null ) {
            if ( neighbourhood[ 0, 1 ] == null && neighbourhood[ 1, 2 ] == null ) {
                ActivateCorner( OuterCorners[ 3 ] );
            } else {
                DeactivateCorner( OuterCorners[ 3 ] );
            }
        }
        if ( OuterCorners[ 0 ] != null ) {
            if ( neighbourhood[ 2, 1 ] == null && neighbourhood[ 1, 2 ] == null ) {
                ActivateCorner( OuterCorners[ 0 ] );
            } else {
                DeactivateCorner( OuterCorners[ 0 ] );
            }
        }
        if ( OuterCorners[ 1 ] != null ) {
            if ( neighbourhood[ 1, 0 ] == null && neighbourhood[ 2, 1 ] == null ) {
                ActivateCorner( OuterCorners[ 1 ] );
            } else {
                DeactivateCorner( OuterCorners[ 1 ] );
            }
        }
        // inner corners
        if ( InnerCorners[ 2 ] != null ) {
            // An inner corner is shown when its diagonal slot is empty but both adjacent sides
            // hold carpet; for corner 2, slot [0, 0] must be empty while [0, 1] and [1, 0] are
            // filled. Showing waits only on the first of the two sides that is not yet shown, and
            // the row side is checked first. When the diagonal holds an unshown carpet, hiding
            // waits for it; every other case hides the corner now.
            if ( neighbourhood[ 0, 0 ] == null && neighbourhood[ 0, 1 ] != null && neighbourhood[ 1, 0 ] != null ) {
                if ( !neighbourhood[ 0, 1 ].showed ) {
                    neighbourhood[ 0, 1 ].onShowCorners += ( CarpetCellView v ) => {
                        ActivateCorner( InnerCorners[ 2 ] );
                    };
                } else if ( !neighbourhood[ 1, 0 ].showed ) {
                    neighbourhood[ 1, 0 ].onShowCorners += ( CarpetCellView v ) => {
                        ActivateCorner( InnerCorners[ 2 ] );
                    };
                } else {
                    ActivateCorner( InnerCorners[ 2 ] );
                }
            } else if ( neighbourhood[ 0, 0 ] != null && !neighbourhood[ 0, 0 ].showed ) {
                neighbourhood[ 0, 0 ].onShowCorners += ( CarpetCellView v ) => {
                    DeactivateCorner( InnerCorners[ 2 ] );
                };
            } else {
                DeactivateCorner( InnerCorners[ 2 ] );
            }
        }
        if ( InnerCorners[ 3 ] != null ) {
            if ( neighbourhood[ 0, 2 ] == null && neighbourhood[ 0, 1 ] != null && neighbourhood[ 1, 2 ] != null ) {
                if ( !neighbourhood[ 0, 1 ].showed ) {
                    neighbourhood[ 0, 1 ].onShowCorners += ( CarpetCellView v ) => {
                        ActivateCorner( InnerCorners[ 3 ] );
                    };
                } else if ( !neighbourhood[ 1, 2 ].showed ) {
                    neighbourhood[ 1, 2 ].onShowCorners += ( CarpetCellView v ) => {
                        ActivateCorner( InnerCorners[ 3 ] );
                    };
                } else {
                    ActivateCorner( InnerCorners[ 3 ] );
                }
            } else if ( neighbourhood[ 0, 2 ] != null && !neighbourhood[ 0, 2 ].showed ) {
                neighbourhood[ 0, 2 ].onShowCorners += ( CarpetCellView v ) => {
                    DeactivateCorner( InnerCorners[ 3 ] );
                };
            } else {
                DeactivateCorner( InnerCorners[ 3 ] );
            }
        }
        if ( InnerCorners[ 0 ] != null ) {
            if ( neighbourhood[ 2, 2 ] == null && neighbourhood[ 2, 1 ] != null && neighbourhood[ 1, 2 ] != null ) {
                if ( !neighbourhood[ 2, 1 ].showed ) {
                    neighbourhood[ 2, 1 ].onShowCorners += ( CarpetCellView v ) => {
                        ActivateCorner( InnerCorners[ 0 ] );
                    };
                } else if ( !neighbourhood[ 1, 2 ].showed ) {
                    neighbourhood[ 1, 2 ].onShowCorners += ( CarpetCellView v ) => {
                        ActivateCorner( InnerCorners[ 0 ] );
                    };
                } else {
                    ActivateCorner( InnerCorners[ 0 ] );
                }
            } else if ( neighbourhood[ 2, 2 ] != null && !neighbourhood[ 2, 2 ].showed ) {
                neighbourhood[ 2, 2 ].onShowCorners += ( CarpetCellView v ) => {
                    DeactivateCorner( InnerCorners[ 0 ] );
                };
            } else {
                DeactivateCorner( InnerCorners[ 0 ] );
            }
        }
        if ( InnerCorners[ 1 ] != null ) {
            if ( neighbourhood[ 2, 0 ] == null && neighbourhood[ 1, 0 ] != null && neighbourhood[ 2, 1 ] != null ) {
                if ( !neighbourhood[ 1, 0 ].showed ) {
                    neighbourhood[ 1, 0 ].onShowCorners += ( CarpetCellView v ) => {
                        ActivateCorner( InnerCorners[ 1 ] );
                    };
                } else if ( !neighbourhood[ 2, 1 ].showed ) {
                    neighbourhood[ 2, 1 ].onShowCorners += ( CarpetCellView v ) => {
                        ActivateCorner( InnerCorners[ 1 ] );
                    };
                } else {
                    ActivateCorner( InnerCorners[ 1 ] );
                }
            } else if ( neighbourhood[ 2, 0 ] != null && !neighbourhood[ 2, 0 ].showed ) {
                neighbourhood[ 2, 0 ].onShowCorners += ( CarpetCellView v ) => {
                    DeactivateCorner( InnerCorners[ 1 ] );
                };
            } else {
                DeactivateCorner( InnerCorners[ 1 ] );
            }
        }
        updateLifeCount();
    }

    public void ShowCorners() {
        // showed is set before the queue runs, and the queue is cleared afterwards, so a second
        // call runs nothing again.
        showed = true;
        if ( onShowCorners != null ) {
            onShowCorners( this );
            onShowCorners = null;
        }
    }
}
