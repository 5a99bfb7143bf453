/*
 * A popup for editing the per-column block generation queues of the edited level. Start clones one
 * column per grid column of the edited level and seeds each column from the existing queue
 * settings, where those exist. Block clicks reach the selected column through AddModelToCurrent,
 * and SelectColumn keeps exactly the clicked column selected. OK builds a new
 * GenerationQueuesModel from the columns' lists and writes it into the facade's in-game settings
 * before closing.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Assets.scripts.inGame;
using Assets.Modules.utils;
using Assets.Modules.utils.singletone;
using Assets.Modules.PopupManager;
using Assets.scripts.Match3Editor.InGameEditor4;

namespace Assets.scripts.Match3Editor.Popup {
    public class GenerationQueuesPopup:BaseNGUIPopup {

        [SerializeField] UIGrid columnsGrid;
        [SerializeField] GenerationQueuesColumn columnExample;
        GenerationQueuesColumn[] columns;

        internal void AddModelToCurrent(BlockModel model) {
            // Adds the model to every selected column; if no column is selected, nothing happens.
            for (int i = 0; i < columns.Length; ++i) {
                if (columns[i].Selected) {
                    columns[i].AddModel(model);
                }
            }
        }

        protected override void Start() {
            var facade = (InGameEditorFacade)SceneComponentProvider.GetComponent(typeof(InGameEditorFacade));

            // One column per grid column, e.g. a grid 8 wide gets 8 columns.
            columns = new GenerationQueuesColumn[facade.grid.Width];
            for (int i = 0; i < columns.Length; ++i) {
                columns[i] = NGUITools.AddChild(columnsGrid.gameObject, columnExample.gameObject).GetComponent<GenerationQueuesColumn>();
                columns[i].gameObject.SetActive(true);
            }
            columnsGrid.Reposition();

            var queuesModel = facade.inGameSettings.queues;
            for (int j = 0; j < columns.Length; ++j) {
                // Columns with no stored views stay empty. This happens when queues or views are
                // null, or when fewer view lists are stored than there are columns, e.g. 6 stored
                // lists for 8 columns leaves the last two empty.
                if(queuesModel != null && queuesModel.views != null && queuesModel.views.Length > j) {
                    columns[j].Init(queuesModel.views[j]);
                }
            }


            // base.Start is called only after the columns exist and have been seeded.
            base.Start();
        }

        internal void SelectColumn(GenerationQueuesColumn generationQueuesColumn) {
            for (int i = 0; i < columns.Length; ++i) {
                if (columns[i] == generationQueuesColumn) {
                    columns[i].Selected = true;
                } else {
                    columns[i].Selected = false;
                }
            }
        }

        public void OnOK() {
            var queues = new GenerationQueuesModel();
            queues.views = new List<string>[columns.Length];
            for (int i=0; i<columns.Length; ++i) {
                // Stores each column's live Queue list itself rather than a copy.
                queues.views[i] = columns[i].Queue;
            }

            var facade = (InGameEditorFacade)SceneComponentProvider.GetComponent(typeof(InGameEditorFacade));

            facade.inGameSettings.queues = queues;
            onCloseButton();            
        }
    }
}
