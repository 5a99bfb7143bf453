/*
 * Edits one bear's area on the level grid: marked cells live in the area model's parallel
 * AllowedCols/AllowedRows lists, and each one is mirrored by a BearMarker. Init rebuilds the
 * markers from the model and relinks a bear that is already drawn. While editing, each grid touch
 * toggles a cell, and validation then recolours the markers and the valid label. A static field
 * allows only one item to edit at a time. DrawOnThisAllocation and EraseBear place or clear the
 * bear element through the brushes and keep BearCol/BearRow in step.
 */
using UnityEngine;
using System.Collections.Generic;
using Assets.Scripts.Utils.MVVMUtils;

	namespace Assets.scripts.Match3Editor.InGameEditor4
	{
	public class BearItem : MonoBehaviour
	{
		public UILabel sizeLabel;
		public UILabel validLabel;

		public BearMarker bearMarker;

		/// <summary>
		/// Shared by all items, so starting a new edit can stop the previous one.
		/// </summary>
		static BearItem currentEditingBear;

		//Model
		Assets.scripts.inGame.BearCellAreaModel model;

		CellPositionLayout drawedCellPos;

		Dictionary<CellPositionLayout, BearMarker> cellPositions = new Dictionary<CellPositionLayout, BearMarker>();
		bool showMarkers = true;

		DependentElementLayoutBrush dependentBrush;
		Brush bearBrush;	
		CleanerBrush cleanerBrush;

		static EditorGrid Grid
		{
			get
			{
				return Assets.Modules.utils.singletone.SceneComponentProvider.GetComponent(typeof(EditorGrid)) as EditorGrid;
			}
		}

		public int BearWidth
		{
			get
			{
				return model.BearWidth;
			}
		}
		public int BearHeight
		{
			get
			{
				return model.BearHeight;
			}
		}
		public bool IsValid
		{
			get
			{
				return ValidateThis();
			}
		}


		public Assets.scripts.inGame.BearCellAreaModel AreaModel 
		{
			get { return model; }
		}

		public bool ShowMarkers
		{
			get
			{
				return showMarkers;
			}
			set
			{
				showMarkers = value;
				SwitchMarkers(showMarkers);
			}
		}

		public void Init(int bWidth, int bHeight, Assets.scripts.inGame.BearCellAreaModel areaModel, Brush bearBrush, CleanerBrush cleanerBrush, DependentElementLayoutBrush dependentBrush)
		{
			this.bearBrush = bearBrush;
			this.cleanerBrush = cleanerBrush;
			this.dependentBrush = dependentBrush;

			this.model = areaModel;
			model.BearWidth = bWidth;
			model.BearHeight = bHeight;

			// Index a describes one cell in both lists. A missing cell is removed from both lists
			// and a is stepped back, so the entry that shifted into slot a is still checked.
			for (int a = 0; a < model.AllowedCols.Count; a++)
			{
				CellPositionLayout cp = Grid[model.AllowedCols[a], model.AllowedRows[a]];
				if (cp == null)
				{
					Assets.modules.Toast.Toast.LogWithConsole("cellPos doesnt exist, removing", Assets.modules.Toast.Toast.LogLevel.Error, 4);
					model.AllowedCols.RemoveAt(a);
					model.AllowedRows.RemoveAt(a);
					a--;
				}
				else
				{
					AddMarker(cp);
				}
			}

			if (model.BearRow != -1 && model.BearCol != -1)//Не пустой бир
			{
				CellPositionLayout cp = Grid[model.BearCol, model.BearRow];

				// Only a bear cell of exactly this width and height at the stored cell is linked;
				// otherwise drawedCellPos stays null and an error is logged.
				bool foundNeededBearCell = false;
				if (cp != null)
				foreach (ElementLayout el in cp.ElementLayouts)
				{
					Assets.scripts.inGame.BearCellModel bearCellModel = el.GetModel() as Assets.scripts.inGame.BearCellModel;
					if (bearCellModel != null)
					{
						if (bearCellModel.width == model.BearWidth && bearCellModel.height == model.BearHeight)
						{
							drawedCellPos = cp;
							foundNeededBearCell = true;
							break;
						}
					}
				}

				if (!foundNeededBearCell)
				{
					Assets.modules.Toast.Toast.LogWithConsole("BearCell linked in Area not found r: " + model.BearRow + " c: " + model.BearCol, Assets.modules.Toast.Toast.LogLevel.Error, 4);
				}
				
			}

			ValidateThis();
			sizeLabel.text = BearWidth + "x" + BearHeight;
			gameObject.SetActive(true);
		}

		/// <summary>
		/// Any earlier bear is erased first, and a negative row marks an empty allocation. If the
		/// brush refuses the cell, false is returned with the old bear already gone and the
		/// coordinates left at -1.
		/// </summary>
		public bool DrawOnThisAllocation(Assets.scripts.inGame.BearCellAllocator.Allocation allocation)
		{
			this.EraseBear();

			int col;
			int row;
			allocation.GetLeftMostTopMostCoords(Grid.Width, out col, out row);

			if (row < 0)
			{
				Assets.modules.Toast.Toast.LogWithConsole("wat? allocation is empty?", Assets.modules.Toast.Toast.LogLevel.Error, 4);
				return false;
			}

			CellPositionLayout cp = Grid[col, row];
			if (bearBrush.Draw(cp))
			{
				drawedCellPos = cp;
				model.BearCol = drawedCellPos.Column;
				model.BearRow = drawedCellPos.Row;
				return true;
			}

			return false;
		}

		public void EraseBear()
		{
			if (drawedCellPos == null)
			{
				return;
			}

			cleanerBrush.Draw(drawedCellPos);
			drawedCellPos = null;
			model.BearRow = -1;
			model.BearCol = -1;
		}

		public void SetValidLabel(bool isValid)
		{
			if (isValid)
			{
				validLabel.color = Color.white;
				validLabel.text = "valid";
			}
			else
			{
				validLabel.color = Color.red;
				validLabel.text = "whoops";
			}
		}

		/// <summary>
		/// Stopping the current editor first also covers a second click on the same item, so
		/// OnGridTouch is never subscribed twice.
		/// </summary>
		public void OnEditButtonClick()
		{
			if (currentEditingBear != null)
			{
				currentEditingBear.StopEdit();
			}

			currentEditingBear = this;
			Grid.OnTouch += OnGridTouch;

			sizeLabel.color = Color.yellow;

			foreach (KeyValuePair<CellPositionLayout, BearMarker> pair in cellPositions)
			{
				pair.Value.IsEditing = true;	
			}

		}

		public void StopEdit()
		{
			// Grid can be null here; the static field and the markers are still reset.
			if (Grid != null)
			{
				Grid.OnTouch -= OnGridTouch;
			}
			currentEditingBear = null;

			sizeLabel.color = Color.white;

			foreach (KeyValuePair<CellPositionLayout, BearMarker> pair in cellPositions)
			{
				pair.Value.IsEditing = false;
			}
		}

		void OnDisable()
		{
			if (currentEditingBear == this)
			{
				StopEdit();
			}
		}

		public void SwitchMarkers(bool toShow)
		{
			foreach (KeyValuePair<CellPositionLayout, BearMarker> pair in cellPositions)
			{
				pair.Value.gameObject.SetActive(toShow);
			}
		}

		public void RemoveItem()
		{
			foreach (KeyValuePair<CellPositionLayout, BearMarker> pair in cellPositions)
			{
				if (pair.Value != null)
				{
					GameObject.Destroy(pair.Value.gameObject);
				}

			}

			GameObject.Destroy(gameObject);
		}

		#region private methods

		void AddCellPos(CellPositionLayout cp)
		{
			dependentBrush.Draw(cp);

			model.AllowedCols.Add(cp.Column);
			model.AllowedRows.Add(cp.Row);

			AddMarker(cp);
		}

		/// <summary>
		/// Dictionary.Add throws if the cell is already marked. The new marker follows the show
		/// setting, and it looks active only if this item is active in the hierarchy.
		/// </summary>
		void AddMarker(CellPositionLayout cp)
		{
			cellPositions.Add(cp, NGUITools.AddChild(cp.gameObject, bearMarker.gameObject).GetComponent<BearMarker>());
			cellPositions[cp].gameObject.SetActive(showMarkers);
			cellPositions[cp].IsEditing = gameObject.activeInHierarchy;
		}

		/// <summary>
		/// Only the first matching index is removed from both lists; a cell that is not listed
		/// changes nothing.
		/// </summary>
		void RemoveCellPos(CellPositionLayout cp)
		{
			for (int a = 0; a < model.AllowedCols.Count; a++)
			{
				if (model.AllowedCols[a] == cp.Column && model.AllowedRows[a] == cp.Row)
				{
					model.AllowedRows.RemoveAt(a);
					model.AllowedCols.RemoveAt(a);
					RemoveMarker(cp);
					return;
				}
			}
		}

		void RemoveMarker(CellPositionLayout cp)
		{
			GameObject.Destroy(cellPositions[cp].gameObject);
			cellPositions.Remove(cp);
		}

		/// <summary>
		/// The dependent brush draws only if the cell's layer is free, but the cell is marked
		/// either way.
		/// </summary>
		void OnGridTouch(CellPositionLayout cp)
		{
			if (cellPositions.ContainsKey(cp))
			{
				RemoveCellPos(cp);
			}
			else
			{
				AddCellPos(cp);
			}

			ValidateThis();
		}

		/// <summary>
		/// An empty area is invalid. The call comes before &amp;&amp; so that every cell is checked
		/// and recoloured even after one has failed.
		/// </summary>
		bool ValidateThis()
		{
			bool global = true;

			if (cellPositions.Count == 0)
			{
				global = false;
			}

			foreach (KeyValuePair<CellPositionLayout, BearMarker> pair in cellPositions)
			{
				global = ValidateSingleCellPosition(pair.Key) && global;
			}


			SetValidLabel(global);
			return global;
		}

		/// <summary>
		/// A cell is valid when some fully marked rectangle contains it, either BearWidth wide by
		/// BearHeight tall or turned 90 degrees. Offset (x, y) places cellPos at that spot in the
		/// rectangle, and the rectangle counts as full when the marked cells inside equal its area.
		/// Example: width 2, height 1, cell at column 3: x = 0 tests columns 3 to 4, and x = 1
		/// tests columns 2 to 3.
		/// </summary>
		bool ValidateSingleCellPosition(CellPositionLayout cellPos)
		{
			//---------------- top bottom

			for (int y = 0; y < BearHeight; y++)
			{

				for (int x = 0; x < BearWidth; x++)
				{
					int metCellPos = 0;

					foreach (KeyValuePair<CellPositionLayout, BearMarker> pair in cellPositions)
					{
						CellPositionLayout cp = pair.Key;
						if (cp.Column >= cellPos.Column - x && cp.Column <= cellPos.Column + BearWidth - 1 - x
							&& cp.Row >= cellPos.Row - y && cp.Row <= cellPos.Row + BearHeight - 1 - y)
						{
							metCellPos++;
						}

					}

					if (metCellPos == BearHeight * BearWidth)
					{
						cellPositions[cellPos].IsValid = true;
						return true;
					}
				}
			}
			//---------------- sides

			for (int xx = 0; xx < BearWidth; xx++)
			{

				for (int yy = 0; yy < BearHeight; yy++)
				{
					int metCellPos = 0;

					foreach (KeyValuePair<CellPositionLayout, BearMarker> pair in cellPositions)
					{
						CellPositionLayout cp = pair.Key;
						if (cp.Column >= cellPos.Column - yy && cp.Column <= cellPos.Column + BearHeight - 1 - yy
							&& cp.Row >= cellPos.Row - xx && cp.Row <= cellPos.Row + BearWidth - 1 - xx)
						{
							metCellPos++;
						}

					}

					if (metCellPos == BearHeight * BearWidth)
					{
						cellPositions[cellPos].IsValid = true;
						return true;
					}
				}
			}

			cellPositions[cellPos].IsValid = false;
			return false;
		}
		#endregion
	}
}
