using System.Collections.Generic;
using UnityEngine;

namespace Match3Editor
{
    /// <summary>
    /// Tab moves the focus to the next input field under this object, in hierarchy order, and from
    /// the last one back to the first. SetTabNavigation collects the fields again after fields were
    /// added or removed.
    /// </summary>
    public class SimpleTabNavigationSetter : MonoBehaviour
    {
        private readonly List<UIInput> inputs = new List<UIInput>();

        public void SetTabNavigation()
        {
            inputs.Clear();
            inputs.AddRange(GetComponentsInChildren<UIInput>());
        }

        private void Start()
        {
            SetTabNavigation();
        }

        private void Update()
        {
            if (inputs.Count == 0 || !Input.GetKeyDown(KeyCode.Tab))
            {
                return;
            }

            GameObject selected = UICamera.selectedObject;
            int index = inputs.FindIndex(i => i != null && i.gameObject == selected);
            if (index < 0)
            {
                return;
            }

            int count = inputs.Count;
            for (int step = 1; step < count; step++)
            {
                UIInput next = inputs[(index + step) % count];
                if (next != null && next.gameObject.activeInHierarchy)
                {
                    UICamera.selectedObject = next.gameObject;
                    return;
                }
            }
        }
    }
}
