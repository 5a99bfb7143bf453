/*
 * Manages the editor panel's list of bear items, one per placed bear area, and checks whether they
 * can all fit on the grid together. Items are added from a popup of "WxH" sizes. They are rebuilt
 * from saved area models when the grid exists, and each is linked to the brush whose bear model
 * has the same size. Validation asks BearCellAllocator for a placement within MAX_ALLOWED_ATTEMPTS
 * tries. On success it draws each bear at its allocated spot; otherwise it erases them all.
 * Setting BearAreaModels defers the rebuild until the EditorGrid reports it has been created.
 */
using Assets.Modules.utils.singletone;
using Assets.modules.Toast;
using Assets.scripts.inGame;
using Assets.Scripts.Utils.MVVMUtils;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.scripts.Match3Editor.InGameEditor4
{
    public class BearsEditor : MonoBehaviour
    {
        /// <summary>
        /// An allocation counts as found only if it took fewer attempts than this.
        /// </summary>
        public const int MAX_ALLOWED_ATTEMPTS = 10;

        public UIPopupList addPopupList;
        public BearItem bearItem;
        public UITable table;
        public UILabel validateLabel;

        public LayerCanvasTrigger layerCanvasTrigger;

        public CleanerBrush cleanerBrush;
        public DependentElementLayoutBrush dependentBrush;
        public Brush[] bearBrushes;

        /// <summary>
        /// Models waiting to be turned into items once the grid exists; cleared after
        /// InitFromExisting uses them.
        /// </summary>
        List<BearCellAreaModel> initModels = null;

        private List<BearItem> bearItems = new List<BearItem>();

        public List<BearCellAreaModel> BearAreaModels
        {
            // Returns null as soon as any item is invalid, so callers get either a full list or
            // nothing. With no items it returns an empty list, and each model is a clone, so
            // callers cannot change the items' own models.
            get
            {
                for (int i = 0; i < bearItems.Count; i++)
                {
                    if (!bearItems[i].IsValid)
                        return null;
                }
                var list = new List<BearCellAreaModel>();
                for (int i = 0; i < bearItems.Count; i++)
                {
                    list.Add(bearItems[i].AreaModel.Clone() as BearCellAreaModel);
                }
                return list;
            }
            set
            {
                // Unsubscribing first means repeated assignments before the grid is built leave
                // only one pending handler.
                initModels = value;
                Grid.GridCreated -= OnGridCreated;
                if (Grid.IsCreated)
                    InitFromExisting();
                else
                    Grid.GridCreated += OnGridCreated;
            }
        }

        private static EditorGrid Grid
        {
            get { return SceneComponentProvider.GetComponent(typeof(EditorGrid)) as EditorGrid; }
        }

        /// <summary>
        /// Parses the popup value such as "2x3" into w = 2, h = 3 and picks the first brush whose
        /// bear model has that size. The new item starts with a fresh area model and opens in edit
        /// mode at once.
        /// </summary>
        public void OnAddButtonClick()
        {
            var wh = addPopupList.value.Split('x');
            var w = int.Parse(wh[0]);
            var h = int.Parse(wh[1]);
            for (int i = 0; i < bearBrushes.Length; i++)
            {
                var model = bearBrushes[i].GetComponentInChildren<MonoBehavioursModelProvider>()
                    .GetModel(typeof(BearCellModel)) as BearCellModel;
                if (model.width == w && model.height == h)
                {
                    var bearItem = AddBearItem(w, h, new BearCellAreaModel(), bearBrushes[i]);
                    bearItem.OnEditButtonClick();
                    return;
                }
            }
            Toast.LogWithConsole(string.Format("Model not found, width: {0} height: {1}", w, h), Toast.LogLevel.Error, 4);
        }

        public void OnRemoveButtonClick()
        {
            // The pressed remove button sits directly under the item's object, so its parent
            // identifies which item to drop.
            var go = UIButton.current.transform.parent.gameObject;
            for (int i = 0; i < bearItems.Count; i++)
            {
                if (bearItems[i].gameObject == go)
                {
                    // The bear is erased from the grid before the item is removed, so no drawing
                    // is left behind.
                    bearItems[i].EraseBear();
                    bearItems[i].RemoveItem();
                    bearItems.RemoveAt(i);
                    table.Reposition();
                    return;
                }
            }
        }

        public void OnValidateButtonClick()
        {
            ValidateAll();
        }

        /// <summary>
        /// Fails early if any item is invalid. Otherwise it passes the items' own area models, in
        /// list order, to the allocator together with the grid width. The result is read by the
        /// same index, so res[i] belongs to bearItems[i]. Every failure path erases all drawn
        /// bears, so the grid never keeps part of an old allocation.
        /// </summary>
        public bool ValidateAll()
        {
            for (int i = 0; i < bearItems.Count; i++)
            {
                if (!bearItems[i].IsValid)
                {
                    validateLabel.text = "there are some bad cells";
                    validateLabel.color = Color.red;
                    for (int j = 0; j < bearItems.Count; j++)
                    {
                        bearItems[j].EraseBear();
                    }
                    return false;
                }
            }
            var list = new BearCellAreaModel[bearItems.Count];
            for (int i = 0; i < bearItems.Count; i++)
            {
                list[i] = bearItems[i].AreaModel;
            }
            int attempts;
            var res = BearCellAllocator.GetSomeAllocation(
                list, Grid.Width, MAX_ALLOWED_ATTEMPTS, out attempts);
            // For example, 3 attempts counts as good, while reaching 10 counts as failure even if
            // a result came back.
            if (attempts < MAX_ALLOWED_ATTEMPTS)
            {
                validateLabel.text = string.Format("good {0} attempts", attempts);
                validateLabel.color = Color.white;
                for (int i = 0; i < bearItems.Count; i++)
                {
                    if (!bearItems[i].DrawOnThisAllocation(res[i]))
                        Toast.LogWithConsole("Failed to draw bear", Toast.LogLevel.Error, 4);
                }
                return true;
            }
            else
            {
                validateLabel.text = string.Format("nope {0} attempts", attempts);
                validateLabel.color = Color.red;
                for (int i = 0; i < bearItems.Count; i++)
                {
                    bearItems[i].EraseBear();
                }
                return false;
            }
        }

        #region mono

        void Start()
        {
            validateLabel.text = "validate me";
            validateLabel.color = Color.red;
            InitPopupList();
            // Marker visibility of every item then follows the layer toggle.
            layerCanvasTrigger.ValueChanged += OnLayerCanvasTriggerChanged;
        }

        /// <summary>
        /// Repositions the table each time the panel is shown, so the item layout is refreshed.
        /// </summary>
        private void OnEnable()
        {
            table.Reposition();
        }

        void OnLayerCanvasTriggerChanged(LayerCanvasTrigger lct)
        {
            for (int i = 0; i < bearItems.Count; i++)
            {
                bearItems[i].ShowMarkers = lct.Value;
            }
        }

        #endregion

        /// <summary>
        /// Writes entries in the same "WxH" form that OnAddButtonClick splits on 'x'.
        /// </summary>
        void InitPopupList()
        {
            for (int i = 0; i < bearBrushes.Length; i++)
            {
                var bearModel = bearBrushes[i].GetComponentInChildren<MonoBehavioursModelProvider>()
                    .GetModel(typeof(BearCellModel)) as BearCellModel;
                addPopupList.AddItem(bearModel.width + "x" + bearModel.height);
            }
        }

        /// <summary>
        /// Instantiates the item template under the table and registers it, so later validation and
        /// removal see it.
        /// </summary>
        BearItem AddBearItem(int w, int h, BearCellAreaModel bearAreaModel, Brush bearBrush)
        {
            var bi = NGUITools.AddChild(table.gameObject, bearItem.gameObject).GetComponent<BearItem>();
            bi.Init(w, h, bearAreaModel, bearBrush, cleanerBrush, dependentBrush);
            bearItems.Add(bi);
            table.Reposition();
            return bi;
        }

        /// <summary>
        /// A one-shot handler: it removes itself before rebuilding, so a later grid creation does
        /// not rebuild from models already consumed.
        /// </summary>
        void OnGridCreated(EditorGrid g)
        {
            g.GridCreated -= OnGridCreated;
            InitFromExisting();
        }

        /// <summary>
        /// Clears all current items first, iterating backwards so RemoveAt does not shift indices
        /// still to be visited. With no pending models it stops there, leaving an empty list. Each
        /// model is skipped with an error toast if it has no bear position, if that grid cell holds
        /// no BearCellModel layout, or if no brush has the same width and height. The model is
        /// cloned before being handed to the item.
        /// </summary>
        void InitFromExisting()
        {
            validateLabel.text = "validate me";
            validateLabel.color = Color.red;
            for (int i = bearItems.Count - 1; i >= 0; i--)
            {
                bearItems[i].RemoveItem();
                bearItems.RemoveAt(i);
            }
            if (initModels == null) return;

            for (int i = 0; i < initModels.Count; i++)
            {
                BearCellModel bearModel = null;
                if (initModels[i].BearCol < 0 || initModels[i].BearRow < 0)
                {
                    Toast.LogWithConsole("BearArea wasnt linked to bear", Toast.LogLevel.Error, 4);
                    continue;
                }
                // The bear's size is read from the layout placed on the grid at the linked column
                // and row, not from the area model.
                var layouts = Grid[initModels[i].BearCol, initModels[i].BearRow].ElementLayouts;
                foreach (var layout in layouts)
                {
                    var model = layout.GetModel();
                    if (model != null && model is BearCellModel)
                    {
                        bearModel = model as BearCellModel;
                        break;
                    }
                }
                if (bearModel == null)
                {
                    Toast.LogWithConsole("No BearCell in r: " + initModels[i].BearCol + " c: " + initModels[i].BearRow, Toast.LogLevel.Error, 4);
                    continue;
                }

                Brush bearBrush = null;
                for (int j = 0; j < bearBrushes.Length; j++)
                {
                    var model = bearBrushes[j].GetModel() as BearCellModel;
                    if (model != null && model.width == bearModel.width
                        && model.height == bearModel.height)
                    {
                        bearBrush = bearBrushes[j];
                        break;
                    }
                }

                if (bearBrush == null)
                {
                    Toast.LogWithConsole("Cant find brush w: " + bearModel.width + " h: " + bearModel.height, Toast.LogLevel.Error, 4);
                    continue;
                }

                AddBearItem(bearModel.width, bearModel.height, initModels[i].Clone() as BearCellAreaModel, bearBrush);
            }
            // Dropping the models means a later call only clears the list unless new models are
            // assigned.
            initModels = null;
        }
    }
}
