using Assets.Modules.PopupManager;
using Assets.modules.utils.Json;
using UnityEngine;

/// <summary>
/// The terms of use shown at the first start. The text comes from the server's answer when it
/// holds one under "text", else the prefab's text stays. Accepting stores TermsOfUse.PrefKey, so
/// the popup is not shown again.
/// </summary>
public class GDPRStartPopup : BaseNGUIPopup
{
    [SerializeField]
    private UILabel textLabel;

    public void Init(string answer)
    {
        if (string.IsNullOrEmpty(answer) || textLabel == null)
        {
            return;
        }

        JSONNode json = JSON.Parse(answer);
        if (json is JSONClass && (json as JSONClass).ContainsKey("text"))
        {
            textLabel.text = json["text"].Value;
        }
    }

    public void OnAcceptButton()
    {
        PlayerPrefs.SetString(TermsOfUse.PrefKey, "1");
        PlayerPrefs.Save();
        onCloseButton();
    }
}
