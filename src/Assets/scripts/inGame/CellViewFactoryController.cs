/*
 * Maps view type strings to CellViewFactory instances taken from an inspector-filled list, and
 * asks the matching factory to create a view.
 */
using System.Collections.Generic;
using Assets.scripts.inGame.gridElement.cells.view;
using UnityEngine;

namespace Assets.scripts.inGame
{
		public class CellViewFactoryController : MonoBehaviour
		{
				public List<CellViewFactory> _cellViewFactories;

				private Dictionary<string, CellViewFactory> _cellViewFactoryMap;

				private Dictionary<string, CellViewFactory> cellViewFactoryMap {
						get {
								// The map is built once, on first access. Later changes to
								// _cellViewFactories are not picked up, and two factories with the
								// same cellViewType make Dictionary.Add throw.
								if (_cellViewFactoryMap == null) {
										_cellViewFactoryMap = new Dictionary<string, CellViewFactory> ();
										_cellViewFactories.ForEach (cvFactory => {
												_cellViewFactoryMap.Add (cvFactory.cellViewType, cvFactory); });
								}
								return _cellViewFactoryMap;
						}
				}

				public CellView createCellView (string cellViewType)
				{
						CellViewFactory cellViewFactory;
						// An unknown type logs an error and returns null rather than throwing.
						if (!cellViewFactoryMap.TryGetValue (cellViewType, out cellViewFactory)) {
								Debug.LogError (string.Format ("cellViewFactoryMap has not {0}!", cellViewType));
								return null;
						}
						return cellViewFactory.createCellView ();
				}

		}
}
