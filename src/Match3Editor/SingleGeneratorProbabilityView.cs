/*
 * One element's row in a generator: it shows the element's icon, a probability field and a
 * max-on-grid field, and raises DeleteButtonClicked when its delete button is pressed. Both
 * properties parse and format the text fields directly, and each returns a sentinel value when its
 * field is missing.
 */
using Assets.scripts.Match3Editor.InGameEditor4;
using System;
using UnityEngine;
namespace Match3Editor
{
    public class SingleGeneratorProbabilityView : MonoBehaviour
    {
        public event System.Action<SingleGeneratorProbabilityView> DeleteButtonClicked;

        public UITable table;
        public GameObject layoutPos;
        public UIInput probabilityInput;
        public UIInput maxOnGridInput;
        public UIButton deleteButton;
        [NonSerialized]
        public string elementName;
        public float Probability {
            get {
                if (probabilityInput == null) {
                    // NaN means there is no field. Text that fails to parse reads as 0, because
                    // TryParse writes 0 on failure.
                    return float.NaN;
                }
                float result = 0f;
                float.TryParse(probabilityInput.value, out result);
                return result;
            }
            set {
                if (probabilityInput == null || float.IsNaN(value))
                    return;
                // The value is stored with two decimals, so 0.3333 becomes "0.33" and reads back
                // as 0.33.
                probabilityInput.value = value.ToString("0.00");
            }
        }
        public int MaxOnGrid {
            get {
                if (maxOnGridInput == null) {
                    return int.MinValue;
                }
                int result = -1;
                // A failed parse yields 0, not the -1 set above, because TryParse overwrites its
                // out value.
                int.TryParse(maxOnGridInput.value, out result);
                return result;
            }
            set {
                if (maxOnGridInput == null)
                    return;

                maxOnGridInput.value = value.ToString();
                // int.MinValue marks that there is no limit to edit, so the field is hidden; the
                // text is still written first.
                if (value == int.MinValue) {
                    maxOnGridInput.gameObject.SetActive(false);
                }
            }
        }


        public void SetProbabilityView(string elementName, ElementLayout elementLayout, float probability, int maxOnGrid, bool showDeleteButton)
        {
            this.elementName = elementName;
            if (layoutPos != null && elementLayout != null) {
                NGUITools.AddChild(layoutPos, elementLayout.gameObject);
            }
            Probability = probability;
            MaxOnGrid = maxOnGrid;
            if (deleteButton != null) {
                deleteButton.gameObject.SetActive(showDeleteButton);
            }
            table.Reposition();
        }
        public void OnDeleteButtonClicked()
        {
            if (DeleteButtonClicked != null)
                DeleteButtonClicked(this);
        }
    }
}
