/*
 * On Start, shifts the scene's dialogue UI 10000 units left, then shifts it back by the same
 * amount after timeout through CoroutineRunner.DelayedCall. Both moves are relative, so any other
 * position change made meanwhile is kept.
 */
using UnityEngine;
using UnityEngine.Assertions;
using PixelCrushers.DialogueSystem;
using Assets.scripts.Controllers;
using Assets.Modules.utils;
using Assets.Modules.utils.singletone;

public class DialogueUIHider : MonoBehaviour
{
    [SerializeField]
    private float timeout;

    void Start()
    {
        Hide();
    }

    private void Hide()
    {
        AbstractDialogueUI dialogueUi = (AbstractDialogueUI)SceneComponentProvider.GetComponent(typeof(AbstractDialogueUI));
        var transfrom = dialogueUi.transform;
        transfrom.position += new Vector3(-10000, 0, 0);

        CoroutineRunner.Instance.DelayedCall(Show, timeout);
    }

    private void Show()
    {
        AbstractDialogueUI dialogueUi = (AbstractDialogueUI)SceneComponentProvider.GetComponent(typeof(AbstractDialogueUI));
        var transfrom = dialogueUi.transform;
        transfrom.position += new Vector3(10000, 0, 0);
    }
}
