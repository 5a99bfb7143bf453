/*
 * Shows one editable row of generation settings: chance inputs spawned into a grid, plus a
 * max-on-grid field. Init rebuilds the chance inputs from a list, GetSettings and GetMaxOnGrid
 * read them back, and the delete button raises Deleted so the owning popup can remove the row.
 */
using System;
using System.Collections.Generic;
using Assets.scripts.Match3Editor.InGameEditor4;
using UnityEngine;

namespace Assets.scripts.Match3Editor.Popup
{
	public class GenerationSettingsRow : MonoBehaviour
	{
		public event Action<GenerationSettingsRow> Deleted;

		[SerializeField] UIInput chanceFieldPrefab;
		[SerializeField] UIInput MaxOnGrid;
		[SerializeField] UIGrid grid;
		public void Init(List<float> chances, int maxOnGrid)
		{
			for (int i = 0; i < grid.transform.childCount; i++)
			{
				Transform child = grid.transform.GetChild(i);
				UIInput input = child.GetComponent<UIInput>();
				if (input != null)
				{
					NGUITools.Destroy(input.gameObject);
					// Stepping i back keeps the next child from being skipped when the destroyed
					// one leaves the child list.
					i--;
				}
			}

			Transform last = null;
			for (int i = 0; i < chances.Count; i++)
			{
				GameObject child = NGUITools.AddChild(grid.gameObject, chanceFieldPrefab.gameObject);
				NGUITools.SetActive(child, true);
				UIInput input = child.GetComponent<UIInput>();
				// Each chance is shown with two decimals, so 0.3333 shows as "0.33", and
				// GetSettings reads back the rounded value.
				input.value = String.Format("{0:f2}", chances[i]);
				last = child.transform;
			}

			grid.Reposition();
			UIWidget ownWidget = grid.GetComponent<UIWidget>();
			if (ownWidget != null && last != null)
			{
				// The widget's right edge is anchored to the last chance field with a 5 pixel
				// offset, so it stretches with the number of chances.
				ownWidget.rightAnchor.Set(last, 1, 5);
			}
            MaxOnGrid.value = maxOnGrid.ToString();
		}

        public int GetMaxOnGrid()
        {
            int max;
            if(int.TryParse(this.MaxOnGrid.value, out max)) {
                return max;
            } else {
                // -1 stands for a field that does not parse as an integer.
                return -1;
            }
        }

		public List<float> GetSettings()
		{
			List<float> result = new List<float>();
			for (int i = 0; i < grid.transform.childCount; i++)
			{
				Transform child = grid.transform.GetChild(i);
				UIInput input = child.GetComponent<UIInput>();
				if (input != null)
				{
					double val;
					if (double.TryParse(input.value, out val))
					{
						result.Add((float) val);
					}
					else
					{
						// An unparseable chance becomes 0, so the list still holds one entry per
						// input field in grid order.
						result.Add(0);
					}
				}
			}

			return result;
		}

		internal void SetLayout(ElementLayout v)
		{
			NGUITools.AddChild(gameObject, v.gameObject);
		}

		public void OnDeleteButton()
		{
			if (Deleted != null)
			{
				Deleted(this);
			}
		}
	}
}
