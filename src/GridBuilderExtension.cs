/*
 * Base for components that add to the grid while a level is built. Subclasses implement Build as a
 * coroutine over the level model, and the grid is fetched once and cached.
 */
using Assets.Modules.utils.singletone;
using Assets.Scripts.inGame.grid;
using Assets.scripts.inGame;
using System.Collections;
using UnityEngine;

/// <summary>
/// Интерфейс расширения для построителя.
/// </summary>
public abstract class GridBuilderExtension : MonoBehaviour
{
    private InGameGrid gridCached;
    protected InGameGrid grid
    {
        get { return gridCached ?? (gridCached = (InGameGrid)SceneComponentProvider.GetComponent(typeof(InGameGrid))); }
    }

    public abstract IEnumerator Build(InGameModel inGame);
}
