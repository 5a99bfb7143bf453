using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.DebugTools
{
    /// <summary>
    /// A list of buttons, one per given name, built from a template button; a click hands the
    /// button's name to the callback. Each fill replaces the buttons of the previous one.
    /// </summary>
    public class DebugButtonsContainer : MonoBehaviour
    {
        public UITable table;
        public UIButton baseButton;

        private readonly List<GameObject> buttons = new List<GameObject>();

        public void FillAndShow(string[] names, Action<string> onClick)
        {
            Clear();
            gameObject.SetActive(true);

            for (int i = 0; i < names.Length; i++)
            {
                string buttonName = names[i];
                GameObject button = NGUITools.AddChild(table.gameObject, baseButton.gameObject);
                button.name = buttonName;
                button.SetActive(true);
                button.GetComponentInChildren<UILabel>().text = buttonName;
                button.GetComponent<UIButton>().onClick.Add(new EventDelegate(() => onClick(buttonName)));
                buttons.Add(button);
            }
            table.Reposition();
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }

        private void Clear()
        {
            for (int i = 0; i < buttons.Count; i++)
            {
                // Hidden at once, so the table does not lay them out before they are destroyed.
                buttons[i].SetActive(false);
                Destroy(buttons[i]);
            }
            buttons.Clear();
        }
    }
}
