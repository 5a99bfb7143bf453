/*
 * Skip ends the current Dialogue System conversation through DialogueManager.StopConversation.
 */
using Assets.Modules.utils.singletone;
using PixelCrushers.DialogueSystem;
using UnityEngine;

public class SkipConversationButton : MonoBehaviour {
	public void Skip(){
        DialogueManager.StopConversation();
    }
}
