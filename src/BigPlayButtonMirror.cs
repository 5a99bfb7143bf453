/*
 * Forwards a click to one play button in the scene, either the chest button or the big button,
 * chosen once in Start by a serialized flag, so another object can trigger that button.
 */
using Assets.Modules.utils.singletone;
using PixelCrushers.DialogueSystem;
using UnityEngine;

public class BigPlayButtonMirror : MonoBehaviour {
    [SerializeField]
    private bool useChestPlayButton;

    private BigPlayButton btn;
    private ChestPlayButton chestButton;
   // Use this for initialization
    void Start()
    {
        if (useChestPlayButton)
        {
            chestButton = SceneComponentProvider.GetComponent(typeof(ChestPlayButton)) as ChestPlayButton;
        }
        else
        {
            btn = SceneComponentProvider.GetComponent(typeof(BigPlayButton)) as BigPlayButton;
        }
	}

    /// <summary>
    /// Calls HardClick on whichever button Start looked up. It does nothing if the lookup found
    /// nothing or Start has not run yet.
    /// </summary>
    public void PlayClick()
    {
        if (btn != null)
        {
            btn.HardClick();
        }
        if (chestButton != null)
        {
            chestButton.HardClick();
        }
    }
}
