/*
 * Flags NGUI grids and tables for repositioning by setting repositionNow on each one listed in
 * grids and tables. When selfAndChildren is set, it also flags every UIGrid and UITable found by
 * GetComponentsInChildren, which includes this object itself and inactive children. This runs only
 * from OnEnable, and only if repositionOnEnable is on.
 */
using UnityEngine;

public class ContainerRepositionComponent : MonoBehaviour
{
    [Header("Reposition targets")]
    public bool selfAndChildren;

    public UIGrid[] grids;

    public UITable[] tables;    
    
    [Header("Reposition modes")]
    public bool repositionOnEnable;

    private void OnEnable()
    {
        if (repositionOnEnable)
        {
            DoReposition();
        }
    }
    
    private void DoReposition()
    {
        for (int i = 0; i < grids.Length; i++)
        {
            grids[i].repositionNow = true;
        }

        for (int i = 0; i < tables.Length; i++)
        {
            tables[i].repositionNow = true;
        }

        if (selfAndChildren)
        {
            var grids = GetComponentsInChildren<UIGrid>(true);
            for (int i = 0; i < grids.Length; i++)
            {
                grids[i].repositionNow = true;
            }

            var tables = GetComponentsInChildren<UITable>(true);
            for (int i = 0; i < tables.Length; i++)
            {
                tables[i].repositionNow = true;
            }
        }        
    }
}
