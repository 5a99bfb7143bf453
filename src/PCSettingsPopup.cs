/*
 * A settings popup with tab switching. Start writes the device ID from DeviceIDHelper into a
 * label, and CopyDeviceId puts that label's text on the clipboard.
 */
using System.Collections.Generic;
using Assets.Modules.PopupManager;
using UnityEngine;
using Assets.Modules.utils.singletone;

public class PCSettingsPopup : BaseNGUIPopup
{
    [SerializeField] private List<GameObject> tabs;
    [SerializeField] private List<GameObject> tabsButtons;
    [SerializeField] private UILabel deviceIdLabel;

    public void OpenTab(GameObject tab)
    {
        // The passed object is matched against tabsButtons, and the same index selects the tab.
        // For example, passing tabsButtons[1] hides that button, shows all other buttons, hides
        // all tabs and shows tabs[1].
        int activeTab = tabsButtons.FindIndex(t => t == tab);
        tabsButtons[activeTab].SetActive(false);
        // When there is no tab at that index, only the button is hidden.
        if (tabs.Count > activeTab)
        {
            for (int i = tabsButtons.Count - 1; i >= 0; i--)
            {
                tabsButtons[i].SetActive(true);
            }
            tabsButtons[activeTab].SetActive(false);

            for (int i = tabs.Count - 1; i >= 0; i--)
            {
                tabs[i].SetActive(false);
            }
            tabs[activeTab].SetActive(true);
        }
    }

    protected override void Start()
    {
        base.Start();
        deviceIdLabel.text = DeviceIDHelper.Get();
    }

    public void CopyDeviceId()
    {
        // Copies whatever text the label currently shows.
        UniClipboard.SetText(deviceIdLabel.text);
    } 
}
