/*
 * Creates cells by sending each CellModel to the CellFactory registered for its Type, then
 * announces each created cell through onCellCreateEvent. The lookup map is built from the
 * serialized list on first use. Later changes to that list are not picked up.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.scripts.inGame
{
    public class CellFactoryController : MonoBehaviour
    {
        public List<CellFactory> _cellFactories;

        private Dictionary<string, CellFactory> _cellFactoryMap;

        private Dictionary<string, CellFactory> cellFactoryMap
        {
            get
            {
                if (_cellFactoryMap == null)
                {
                    _cellFactoryMap = new Dictionary<string, CellFactory>();
                    // Dictionary.Add throws ArgumentException on a repeated key, so each factory
                    // needs a distinct cellType.
                    _cellFactories.ForEach(bFactory => { _cellFactoryMap.Add(bFactory.cellType, bFactory); });
                }

                return _cellFactoryMap;
            }
        }

        public event Action<Cell> onCellCreateEvent;

        public Cell createCell(CellModel cellModel)
        {
            CellFactory cellFactory;

            if (!cellFactoryMap.TryGetValue(cellModel.Type, out cellFactory))
            {
                Debug.LogError(String.Format("cellFactoryMap has not {0}!", cellModel.Type));
                // An unknown type is logged and returns null, and no event is raised.
                return null;
            }

            Cell cell = cellFactory.createCell(cellModel);

            // Subscribers see only non-null cells.
            if (cell != null && onCellCreateEvent != null)
            {
                onCellCreateEvent(cell);
            }

            return cell;
        }
    }
}
