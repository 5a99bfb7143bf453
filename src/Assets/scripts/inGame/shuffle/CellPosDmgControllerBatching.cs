/*
 * Damages a fixed group of controllers together and raises allCellPosDmgControllersDestroyedEvent
 * once every one has raised its finish event, or at once when the group is empty.
 * damageAllCellPosDmgControllers copies the group into an active list, subscribes to each finish
 * event and only then damages them all. The finish handler removes the sender and fires the event
 * when the list is empty.
 */
using System;
using System.Collections.Generic;
using Assets.scripts.inGame.blockChain;
using UnityEngine;

namespace Assets.Scripts.inGame.shuffle
{
    public class CellPosDmgControllerBatching
    {
        /// <summary>
        /// Held by reference, so changes the caller makes to the list show up in the next damage
        /// pass.
        /// </summary>
        private readonly List<CellPositionDamagingController> cellPosDmgControllers; 
        
        private List<CellPositionDamagingController> activeCellPosDmgControllers;
        
        public event Action<CellPosDmgControllerBatching> allCellPosDmgControllersDestroyedEvent;

        public CellPosDmgControllerBatching(List<CellPositionDamagingController> cellPosDmgControllers)
        {
            if (cellPosDmgControllers == null)
            {
                throw new ArgumentNullException("cellPosDmgControllers");    
            }
            this.cellPosDmgControllers = cellPosDmgControllers;
        }

        public void damageAllCellPosDmgControllers()
        {
            // A fresh copy per pass, so finishing controllers can be removed without touching the
            // group list.
            activeCellPosDmgControllers = new List<CellPositionDamagingController>(cellPosDmgControllers);

            if (activeCellPosDmgControllers.Count > 0)
            {
                activeCellPosDmgControllers.ForEach(delegate(CellPositionDamagingController cpDmgController)
                {
                    cpDmgController.FinishQueueDamagingEventHandler += onFinishCellPosDmgControllerDamagingEvent;
                });

                // Iterated over a copy, because a finish handler removing from the active list
                // while ForEach enumerates it would throw.
                new List<CellPositionDamagingController>(activeCellPosDmgControllers).ForEach(
                    delegate(CellPositionDamagingController queue) {
                        queue.Damage();
                    }
                );
            }
            else if (allCellPosDmgControllersDestroyedEvent != null)
            {
                allCellPosDmgControllersDestroyedEvent(this);
            }
        }

        /// <summary>
        /// Returns true when any cell of the controllers, or any cell in its decorated chain, has
        /// the cell model type "carpetCell".
        /// </summary>
        private bool CheckCarpetNecesity(List<CellPositionDamagingController> controllers) 
        {
            for (int j = controllers.Count - 1; j >= 0; j--) 
            {
                List<CellPosition> cellPositions = controllers[j].CellPositions;
                for (int i = cellPositions.Count - 1; i >= 0; i--) 
                {
                    Cell current = cellPositions[i].cell;
                    while(current != null) 
                    {
                        if (current.cellModel.Type == "carpetCell")
                            return true;

                        current = current.decoratedCell;
                    }
                }
            }

            return false;
        }

        private void onFinishCellPosDmgControllerDamagingEvent(CellPositionDamagingController sender)
        {
            // Unsubscribing means a repeated finish event from the same controller is not counted
            // again.
            sender.FinishQueueDamagingEventHandler -= onFinishCellPosDmgControllerDamagingEvent;

            activeCellPosDmgControllers.Remove(sender);
            
            if (activeCellPosDmgControllers.Count <= 0 && allCellPosDmgControllersDestroyedEvent != null)
            {
                allCellPosDmgControllersDestroyedEvent(this);
            }
        }
    }
}
