/*
 * On Awake, destroys this UI block unless the editor's current game is in allowedGames. It then
 * re-lays out the parent UIGrid so no gap is left.
 */
using Assets.Modules.utils;
using Assets.Modules.utils.singletone;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GameRestrictedBlock : MonoBehaviour {

    [SerializeField]
    private Match3Editor.ServerApi.ServerApiSettings.Game[] allowedGames;

    private void Awake()
    {
        var manager = (EditorGEManager)SceneComponentProvider.GetComponent(typeof(EditorGEManager));
        bool isAllowed = false;
        // LOCAL is treated as TROPICAL_FOREST; this rewrites the shared manager's currentGame, not
        // a local copy.
        if (manager.currentGame == Match3Editor.ServerApi.ServerApiSettings.Game.LOCAL)
        {
            manager.currentGame = Match3Editor.ServerApi.ServerApiSettings.Game.TROPICAL_FOREST;
        }
        foreach (var game in allowedGames)
        {
            if (game == manager.currentGame)
            {
                isAllowed = true;
                break;
            }
        }
        if (!isAllowed)
        {
            // Destroy takes effect at the end of the frame, so the transform and parent are still
            // reachable below.
            Destroy(gameObject);
            if (transform != null && transform.parent != null && transform.parent.gameObject != null)
            {
                var parent = transform.parent.gameObject;
                var grid = parent.GetComponent<UIGrid>();
                // Runs on CoroutineRunner.ImmortalInstance because coroutines on this object would
                // stop when it is destroyed. The parent may lack a UIGrid; RepositionGrid checks
                // for null.
                CoroutineRunner.ImmortalInstance.StartCoroutine(RepositionGrid(grid));
            }
        }
    }
    private IEnumerator RepositionGrid(UIGrid grid)
    {
        // Waits three frames so the removed block is gone before the grid recomputes its layout.
        yield return new WaitForFrames(3);
        if (grid != null)
        {
            grid.Reposition();
        }
    }
}
