/*
 * Toggles a chooser panel: showing only activates it, while hiding reactivates the iso field and
 * deactivates the panel.
 */
using UnityEngine;

public class IsoFieldChooseObject : MonoBehaviour
{
    public Assets.Scripts.Lobby.IsoFieldController field;

    public void ShowChooseObject()
    {
        gameObject.SetActive(true);
    }

    public void HideChooseObject()
    {
        field.gameObject.SetActive(true);
        gameObject.SetActive(false);
    }
}
