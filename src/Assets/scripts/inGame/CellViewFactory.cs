/*
 * Builds cell views by instantiating the prefab set on the component; subclasses override
 * createCellView to load or place views differently.
 */
using Assets.scripts.inGame.gridElement.blocks.view;
using Assets.scripts.inGame.gridElement.cells.view;
using UnityEngine;

namespace Assets.scripts.inGame {
    public class CellViewFactory : MonoBehaviour {

        /// <summary>
        /// Backs the read-only cellViewType property and is set in the inspector.
        /// </summary>
        public string _cellViewType;
        public string cellViewType {
            get {
                return _cellViewType;
            }
        }

        public CellView _cellViewPrefab;

        public virtual CellView createCellView() {
            var newCellView = Instantiate(_cellViewPrefab) as CellView;
            return newCellView;
        }
    }
}
