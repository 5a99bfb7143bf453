/*
 * Checks the editor grid for gravity loops. It first stores one gravity value per cell in an array
 * indexed by row then column, then from every cell follows the gravity search direction step by
 * step until the walk leaves the grid or returns to a cell it already visited. Each loop found is
 * logged with its visited cells, and a single toast reports that cycles exist.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.inGame.grid;
using Assets.scripts.Match3Editor.InGameEditor4;
using Assets.Scripts.Utils.MVVMUtils;
using UnityEngine;
using Toast = Assets.modules.Toast;

public class GravityChecker : MonoBehaviour {

    public EditorGrid grid;

    public void CheckGravityCycles() {
        var dirs = new int[grid.Height,grid.Width];
        var cells = grid.GetComponentsInChildren<Assets.scripts.Match3Editor.InGameEditor4.CellPositionLayout>();

        foreach (var cell in cells) {
            var ee = cell.GetComponentsInChildren<Assets.scripts.Match3Editor.InGameEditor4.ElementLayout>();
            // Cells without a gravity model keep 0, and if several elements carry one, the last
            // one found wins.
            var gdir = 0;
            foreach (var e in ee) {
                var m = e.GetComponent<Assets.Scripts.Utils.MVVMUtils.MonoBehavioursModelProvider>();
                if (m == null) { continue;}
                var g = m.Model as GravityCellModel;
                if (g == null) { continue; }
                gdir = (int)g.gravitydir;
            }
            dirs[cell.Row, cell.Column] = gdir;
        }

        var cycleFound = false;
        for (int ix = 0; ix < dirs.GetLength(0); ix++) {
            for (int jx = 0; jx < dirs.GetLength(1); jx++) {
                var startPUnch = new IntVector2(jx, ix);
                var prevPunches = new HashSet<IntVector2>();
                // The walk stops only by leaving the grid or by revisiting a cell, so the visited
                // set bounds it to at most Width × Height steps.
                while ((startPUnch.x >= 0 && startPUnch.x < dirs.GetLength(1))
                    && (startPUnch.y >= 0 && startPUnch.y < dirs.GetLength(0))) {
                    
                    var contains = false;
                    foreach (var p in prevPunches) {
                        contains = contains || p.Equals(startPUnch);
                    }
                    if (contains) {
                        cycleFound = true;
                        var th = "Found cycle : \n";
                        foreach (var p in prevPunches) {
                            th += "c : " + p.x + " :r :" + p.y + "\n";
                        }
                        Debug.LogError(th);
                        // Leaves only this walk; the scan continues from the next start cell, so
                        // one loop is reported once for each start cell that leads into it.
                        break;
                    }
                    prevPunches.Add(new IntVector2(startPUnch));
                    startPUnch = startPUnch + InGameGrid.gravityToSearchDir[dirs[startPUnch.y, startPUnch.x]];
                }
            }
        }

        if (cycleFound) {
            Toast.Toast.LogWithConsole("Found cycles", Toast.Toast.LogLevel.Error, 2);
        }
    }
}
