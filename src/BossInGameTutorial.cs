using UnityEngine;

public class BossInGameTutorial: InGameTutorial
{
	GameObject bossContainer;
    int lastLayer;
    Transform lastParent;

    protected override void Start()
    {
        base.Start();

    }

    /// <summary>
    /// Sets the layer on the object and, recursively, on every descendant.
    /// </summary>
    void ChangeLayer(GameObject obj, int layer)
    {
        obj.layer = layer;
        if (obj.transform.childCount == 0)
        {
            return;
        }
        foreach (Transform item in obj.transform)
        {
            ChangeLayer(item.gameObject, layer);
        }
    }

    /// <summary>
    /// Restores the boss container's parent and layer. Toggling it off and on around the layer
    /// change makes its components rerun their enable logic.
    /// </summary>
    public override void AnimationEnd()
    {
        base.AnimationEnd();
        bossContainer.transform.parent = lastParent;
        bossContainer.SetActive(false);
        ChangeLayer(bossContainer, lastLayer);
        bossContainer.SetActive(true);
    }
}
