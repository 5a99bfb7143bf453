/*
 * Instantiates a cell from a prefab and binds it to a cell model. For the model's View string it
 * attaches a view built by CellViewFactoryController, then moves the cell to a named layer.
 */
using System;
using UnityEngine;

using Assets.modules.utils.Json;
using Assets.scripts.inGame.gridElement.cells.view;

namespace Assets.scripts.inGame
{
		public class CellFactory : MonoBehaviour
		{
				public string _cellType;
				public CellViewFactoryController _cellViewFactoryController;
				public Cell _cellPrefab;

				public Action<Cell> cellCreatedEvent;
		
		
				public string layerName = "ingameGrid";

				public string cellType {
						get {
								return _cellType;
						}
				}

				public Cell createCell (CellModel cellModel)
				{
						Cell cell = Instantiate (_cellPrefab);
						cell.SetCellModel (cellModel);
				
						// No view is built when View is null or empty. An unknown view name makes
						// the controller return null, and the cell is then returned without a
						// view.
						if (!string.IsNullOrEmpty (cellModel.View)) {
								var cellView = _cellViewFactoryController.createCellView (cellModel.View);
								if (cellView != null) {
										cellView.transform.parent = cell.transform;
										cellView.transform.localPosition = Vector3.zero;
										cellView.setModel (cell);
								}
						}
				
						GameObjectUtils.MoveToLayer (cell.transform, LayerMask.NameToLayer (layerName));
				
						return cell;
				}
		}
}
