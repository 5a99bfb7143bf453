/*
 * Edits element generation settings in a popup. Each allowed view is shown either as an editable
 * row, if the settings already generate it, or as a preview in the available grid. Start builds a
 * view-to-layout map from brushes and then loads the settings. LoadSettings rebuilds both grids
 * from the settings object. Selecting a preview turns it into a row, and deleting a row turns it
 * back into a preview, so a view sits in one grid at a time. SaveSettings copies the rows back
 * into the settings, and the OK, normalize and default buttons each save before doing anything
 * else.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Modules.utils.singletone;
using Assets.scripts.Match3Editor.InGameEditor4;
using UnityEngine;
using UnityEngine.Serialization;

namespace Assets.scripts.Match3Editor.Popup
{
	public class GenerationSettingsPopup : Assets.Modules.PopupManager.BaseNGUIPopup
	{
		[SerializeField] public string[] allowedViews;
		[SerializeField] UIGrid availableGrid;
		[SerializeField] UIGrid rowsGrid;
		[SerializeField] GenerationSettingsRow row;
		[SerializeField] GeneratedElementPreview preview;
		[SerializeField] [FormerlySerializedAs("maxSameInColumn")] UIInput maxSameInColumn;
		[SerializeField] UIToggle limitTargetGeneration;
		GenerationSettings settings;
		Dictionary<string, ElementLayout> layouts;
		Dictionary<string, GenerationSettingsRow> rows;

		protected override void Start()
		{
			BrushSelector selector = SceneComponentProvider.GetComponent(typeof (BrushSelector)) as BrushSelector;
			layouts = new Dictionary<string, ElementLayout>();
			// A view with no brush gets no layout here, so LoadSettings warns and skips it and
			// AddRow refuses it.
			for (int i = 0; i < allowedViews.Length; i++)
			{
				Brush brush = selector.GetBrush(null, allowedViews[i], null);
				if (brush != null)
				{
					layouts[allowedViews[i]] = brush.GetLayout();
				}
			}

			InGameEditorFacade facade =
				SceneComponentProvider.GetComponent(typeof (InGameEditorFacade)) as InGameEditorFacade;
			settings = facade.inGameSettings.genSettings;
			// LoadSettings reads layouts, so it must run after the loop above has filled them.
			LoadSettings();
			base.Start();
		}

		void LoadSettings()
		{
			rows = new Dictionary<string, GenerationSettingsRow>();
			// Clearing both grids first lets LoadSettings run again after normalize or defaults
			// without duplicating rows or previews.
			NGUITools.DestroyChildren(rowsGrid.transform);
			NGUITools.DestroyChildren(availableGrid.transform);
			List<string> views = settings.GeneratedViews;
			for (int k = 0; k < allowedViews.Length; k++)
			{
				if (views.Contains(allowedViews[k]))
				{
					AddRow(allowedViews[k]);
				}
				else
				{
					if (!layouts.ContainsKey(allowedViews[k]))
					{
						Debug.LogWarning("No view in layouts: " + allowedViews[k]);
						continue;
					}
					AddPreview(layouts[allowedViews[k]]);
				}
			}

			// The settings value maxSameInARow is shown in the maxSameInColumn field.
			maxSameInColumn.value = settings.maxSameInARow.ToString();
			limitTargetGeneration.value = settings.limitTargetsGeneration;
			rowsGrid.Reposition();
			availableGrid.Reposition();
		}

		void AddRow(string v)
		{
			if (!layouts.ContainsKey(v))
			{
				Debug.LogWarning("Trying add row but there's no layout for : " + v);
				return;
			}

			GenerationSettingsRow newRow =
				NGUITools.AddChild(rowsGrid.gameObject, row.gameObject).GetComponent<GenerationSettingsRow>();
			NGUITools.SetActive(newRow.gameObject, true);
			newRow.SetLayout(layouts[v]);
            newRow.Init(settings.GetChances(v), settings.GetMaxOnGrid(v));
			newRow.Deleted += OnRowDelete;
			// rows is keyed by view, and a view added again replaces its earlier entry.
			rows[v] = newRow;
			rowsGrid.Reposition();
		}

		void OnRowDelete(GenerationSettingsRow row)
		{
			// The method returns right after the removal, because continuing a foreach over Keys
			// after removing from the dictionary would throw.
			foreach (var r in rows.Keys)
			{
				if (rows[r] == row)
				{
					row.Deleted -= OnRowDelete;
					// The deleted view goes back to the available grid as a preview, so it can be
					// added again.
					AddPreview(layouts[r]);
					rows.Remove(r);
					NGUITools.Destroy(row.gameObject);
					rowsGrid.Reposition();
					return;
				}
			}
		}

		void AddPreview(ElementLayout elementLayout)
		{
			GeneratedElementPreview preview =
				NGUITools.AddChild(availableGrid.gameObject, this.preview.gameObject).GetComponent<GeneratedElementPreview>();
			NGUITools.SetActive(preview.gameObject, true);
			preview.SetLayout(elementLayout);
			preview.Selected += OnPreviewSelected;
			availableGrid.Reposition();
		}

		void OnPreviewSelected(GeneratedElementPreview sender)
		{
			sender.Selected -= OnPreviewSelected;
			// The preview is replaced by a row for its view, which AddRow builds from the view's
			// layout and current settings.
			AddRow(sender.GetView());
			NGUITools.Destroy(sender.gameObject);
			availableGrid.Reposition();
		}

		void SaveSettings()
		{
			List<string> generatedViews = new List<string>();
			foreach (string key in rows.Keys)
			{
				settings.SetChances(key, rows[key].GetSettings());
                settings.SetMaxOnGrid(key, rows[key].GetMaxOnGrid());
				// Chances and max-on-grid are stored for every row, but only rows with a known
				// layout are listed as generated views.
				if (layouts.ContainsKey(key))
				{
					generatedViews.Add(key);
				}
			}

			settings.GeneratedViews = generatedViews;
			// int.Parse throws on a value that is not a whole number, so the remaining settings
			// are not written.
			settings.maxSameInARow = int.Parse(maxSameInColumn.value);
			settings.limitTargetsGeneration = limitTargetGeneration.value;
		}

		public void OnOK()
		{
			SaveSettings();
			InGameEditorFacade facade =
				SceneComponentProvider.GetComponent(typeof (InGameEditorFacade)) as InGameEditorFacade;
			facade.inGameSettings.genSettings = settings;
			// Normalize runs after the assignment, on the values SaveSettings just wrote.
			settings.Normalize();
			onCloseButton();
		}

		public void OnNormalizeButton()
		{
			SaveSettings();
			settings.Normalize();
			// Reloading rebuilds the rows so they show the normalized values.
			LoadSettings();
		}

		public void OnDefaultButton()
		{
			SaveSettings();
			// The saved values are recounted by the settings object and then loaded back into the
			// grids.
			settings.RecountChances();
			LoadSettings();
		}
	}
}
