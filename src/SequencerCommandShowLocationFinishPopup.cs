/*
 * Captures the middle of the screen into a texture at the end of the frame and opens the
 * location-complete popup with it. The command ends through the popup's callback, not when the
 * popup opens.
 */
using System.Collections;
using Assets.Modules.PopupManager;
using Assets.Modules.utils;
using Assets.Modules.utils.singletone;
using UnityEngine;

public class SequencerCommandShowLocationFinishPopup : PixelCrushers.DialogueSystem.SequencerCommands.SequencerCommand
{
    private string popupResource = "CompleteLocation/CompleteLocation";
    
    public SequencerCommandShowLocationFinishPopup()
    {
    }

    private void Start()
    {
        StartCoroutine(OpenPopup());
    }

    private IEnumerator OpenPopup()
    {
        // ReadPixels reads the current render target, so waiting for end of frame lets the
        // finished frame be captured.
        yield return new WaitForEndOfFrame();

        // The size uses integer division first: with Screen.width 1000 the height is 200 and the
        // width (int)(200 × 2.16) = 432.
        var myTexture2D = new Texture2D( (int)(Screen.width / 5 * 2.16f), Screen.width / 5);
        // The rectangle is centred on the screen, and the pixels are written at the texture's
        // origin.
        myTexture2D.ReadPixels(new Rect((Screen.width - myTexture2D.width) / 2, (Screen.height - myTexture2D.height) / 2, myTexture2D.width, myTexture2D.height), 0, 0);
        myTexture2D.Apply();

        // The first callback hands the captured texture to the popup; the second callback ends the
        // command.
        Singleton<PopupManager>.Instance.OpenPopup(popupResource, p =>
        {
            (p as CompleteLocationPopup).ObjectiveInit(myTexture2D);
        }, p => Stop()); 
    }
}
