/*
 * Swaps between the iso field and a size menu. ReCreateField rebuilds the field from the width and
 * height inputs; int.Parse throws on non-integer text, which leaves the menu open.
 */
using UnityEngine;

public class IsoFieldMenuController : MonoBehaviour
{
    public Assets.Scripts.Lobby.IsoFieldController field;
    public UIInput wInput;
    public UIInput hInput;

    public void ShowMenu()
    {
        field.gameObject.SetActive(false);
        gameObject.SetActive(true);
    }

    public void HideMenu()
    {
        field.gameObject.SetActive(true);
        gameObject.SetActive(false);
    }

    public void ReCreateField()
    {
        field.RecreateField(int.Parse(wInput.value), int.Parse(hInput.value));
        HideMenu();
    }
}
