using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Walks the player through ImageSelectUI: the arrow first points at an option to pick; once one
/// is picked it points at the accept button, which the tutorial enables. The options' own toggles
/// are off meanwhile, so a tap on an option picks it through the tutorial.
/// </summary>
public class ImageSelectTutorial : MonoBehaviour
{
    public Transform arrow;
    public UILabel hintLabel;
    public string selectHintTag = "selectui_tutorial_select";
    public string acceptHintTag = "selectui_tutorial_accept";

    private ImageSelectUI selectUI;

    public void ShowTutorial(ImageSelectUI selectUI, List<OptionView> options)
    {
        this.selectUI = selectUI;
        gameObject.SetActive(true);

        // The first shown option that is not picked yet.
        for (int i = 0; i < options.Count; i++)
        {
            if (options[i].gameObject.activeSelf && !options[i].toggle.value)
            {
                PointAt(options[i].transform, selectHintTag);
                return;
            }
        }
        OnSelectionChanged(null);
    }

    public void OnSelectionChanged(OptionView option)
    {
        if (selectUI == null)
        {
            return;
        }
        // Checking the toggle calls back here through ImageSelectUI, then with the toggle set.
        if (option != null && !option.toggle.value)
        {
            option.toggle.value = true;
            return;
        }
        selectUI.acceptButton.isEnabled = true;
        PointAt(selectUI.acceptButton.transform, acceptHintTag);
    }

    public void OnAcceptClicked()
    {
        selectUI = null;
        gameObject.SetActive(false);
    }

    private void PointAt(Transform target, string hintTag)
    {
        if (arrow != null)
        {
            arrow.position = target.position;
        }
        if (hintLabel != null)
        {
            hintLabel.text = Localization.Get(hintTag);
        }
    }
}
