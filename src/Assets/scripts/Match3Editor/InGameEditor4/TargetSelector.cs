/*
 * Maintains a palette of element previews and a list of goal targets built from them. After a
 * delayed start, WaitAndInit reads each prefab's view name and creates one preview per prefab.
 * Clicking a preview creates a target for that element. Holding Ctrl adds the element to whichever
 * target is being edited. Previews whose elements belong to a target are hidden and shown again
 * when that target is deleted. Layout changes are followed by a deferred grid reposition.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts.Utils.MVVMUtils;
using Assets.Modules.utils;
using Assets.scripts.inGame;
using System;

namespace Assets.scripts.Match3Editor.InGameEditor4
{
    public class TargetSelector : MonoBehaviour
    {

        [SerializeField]
        private UIGrid targetGrid;
        [SerializeField]
        private Target targetPrefab;

        /// <summary>
        /// Indexes line up with elementNames: the view name at index i belongs to prefab i.
        /// </summary>
        [SerializeField]
        private ElementLayout[] elementLayoutPrefabs;
        /// <summary>
        /// Names of views, corresponding concrete elements use when creating a new target
        /// </summary>
        private string[] elementNames;

        [SerializeField]
        private UIGrid targetPreviewGrid;
        [SerializeField]
        private TargetPreview targetPreviewPrefab;

        /// <summary>
        /// Records the view names each target was built from, so the matching previews can be shown
        /// again on delete.
        /// </summary>
        private Dictionary<Target, List<string>> targets = new Dictionary<Target, List<string>>();
        private List<TargetPreview> previews = new List<TargetPreview>();
        /// <summary>
        /// These two maps link a view name and its preview in both directions. For a repeated view,
        /// only the first preview is entered.
        /// </summary>
        private Dictionary<string, TargetPreview> previewsByElementViews = new Dictionary<string, TargetPreview>();
        private Dictionary<TargetPreview, string> elementViewsByPreviews = new Dictionary<TargetPreview, string>();

        public IEnumerable<Target> Targets
        {
            get { return targets.Keys; }
        }

        private void Awake()
        {
            // Setup is deferred into WaitAndInit, started on CoroutineRunner.ImmortalInstance
            // rather than on this component.
            CoroutineRunner.ImmortalInstance.StartCoroutine(WaitAndInit());
        }

        private void OnEnable()
        {
            // Lays the grids out again whenever the selector is re-enabled.
            if (targetPreviewGrid != null)
            {
                targetPreviewGrid.Reposition();
            }

            if (targetGrid != null)
            {
                targetGrid.Reposition();
            }
        }

        private IEnumerator WaitAndInit()
        {
            // Everything below runs only after this WaitForFrames(3) yield, so elementNames stays
            // null until then.
            yield return new WaitForFrames(3);

            var names = new List<String>();
            // Missing prefab slots get string.Empty instead of being skipped, so Array.IndexOf on
            // elementNames still returns prefab indexes.
            foreach (var layout in elementLayoutPrefabs)
            {
                if (layout == null || layout.gameObject == null)
                {
                    names.Add(string.Empty);
                    continue;
                }

                var provider = layout.GetComponent<MonoBehavioursModelProvider>();
                // The view name comes from the BlockModel when the provider's Model is one, and
                // otherwise from the CellModel.
                names.Add((provider.Model as BlockModel) != null ? ((BlockModel) provider.GetModel(typeof (BlockModel))).View
                    : ((CellModel) provider.GetModel(typeof (CellModel))).View);
            }

            elementNames = names.ToArray();

            foreach (var prefab in elementLayoutPrefabs)
            {
                if (prefab == null || prefab.gameObject == null)
                {
                    continue;
                }
                var targetPreview = NGUITools.AddChild(targetPreviewGrid.gameObject, targetPreviewPrefab.gameObject).GetComponent<TargetPreview>();
                // Each preview gets its own instance of the element, created under this selector
                // and handed to the preview.
                var element = NGUITools.AddChild(gameObject, prefab.gameObject).GetComponent<ElementLayout>();
                targetPreview.Init(element);
                targetPreview.Selected += OnTargetPreviewSelected;
                previews.Add(targetPreview);

                var model = element.GetComponent<MonoBehavioursModelProvider>().Model;
                string view = model is BlockModel ? ((BlockModel)model).View : ((CellModel)model).View;
                // A preview with a repeated view is still created and kept in previews, but it is
                // left out of both lookup maps.
                if (previewsByElementViews.ContainsKey(view))
                {
                    Debug.LogWarning("Duplicate view " + view + " in TargetSelector");
                }
                else
                {
                    previewsByElementViews.Add(view, targetPreview);
                    elementViewsByPreviews.Add(targetPreview, view);
                }

            }

            CoroutineRunner.ImmortalInstance.RunCoroutine(RepositionGrids());
        }

        void OnTargetPreviewSelected(TargetPreview sender)
        {
            // Ctrl-click appends the element to each target whose IsEditing is set;
            // OnTargetEditRequest keeps at most one set. A plain click creates a new target from
            // this element alone.
            string elementName = elementViewsByPreviews[sender];

            //Add preview to targets selected with ctrl
            if (Input.GetKey("left ctrl") || Input.GetKey("right ctrl"))
            {
                foreach (Target target in Targets)
                {
                    if (target.IsEditing)
                    {
                        int index = Array.IndexOf(elementNames, elementName);

                        if (index < 0)
                        {
                            Debug.LogWarning(string.Format("can not find elementLayout by elementName | elementName:{0}", elementName));
                        }

                        previewsByElementViews[elementName].gameObject.SetActive(false);
                        targets[target].Add(elementName);
                        var element = NGUITools.AddChild(gameObject, elementLayoutPrefabs[index].gameObject).GetComponent<ElementLayout>();
                        target.AddElement(element);
                    }
                }
            }
            else
            {
                AddTarget(elementName);
            }
        }

        /// <summary>
        /// Adds a new target with amount 10 for specified element
        /// </summary>
        public void AddTarget(string elementName)
        {
            // Twenty progress slots, each spanning 0 to 1.
            var minTargetProgress = new float[20];
            var maxTargetProgress = new float[20];
            for(var i = 0; i < 20; i++)
            {
                minTargetProgress[i] = 0;
                maxTargetProgress[i] = 1;
            }
            var target = AddTarget(new string[] { elementName }, 10, minTargetProgress, maxTargetProgress);
            if (target != null)
            { 
                 target.Recount();
            }
        }

        /// <summary>
        /// Names missing from elementNames are logged and skipped. If a name has no preview, or its
        /// prefab slot is null, the partly built target is destroyed and null is returned. Each
        /// used element's preview is hidden, so it can't be picked again while the target exists.
        /// The list stored in targets keeps every name passed in.
        /// </summary>
        public Target AddTarget(string[] elements, int amount, float[] minTargetProgress, float[] maxTargetProgress)
        {
            Target target = NGUITools.AddChild(targetGrid.gameObject, targetPrefab.gameObject).GetComponent<Target>();
            List<ElementLayout> elementLayouts = new List<ElementLayout>();

            //Hide previews and create new instances for each element
            foreach (var element in elements)
            {
                int index = Array.IndexOf(elementNames, element);

                if (index < 0)
                {
                    Debug.LogWarning(string.Format("can not find elementLayout by elementName | elementName:{0}", element));
                    continue;
                }

                if (!previewsByElementViews.ContainsKey(element))
                {
                    Debug.LogWarning(string.Format("can not find preview for view:{0}", element));
                    Destroy(target.gameObject);
                    return null;
                }
                previewsByElementViews[element].gameObject.SetActive(false);

                if (elementLayoutPrefabs[index] == null)
                {
                    Debug.LogWarning("No layout for " + index);
                    Destroy(target.gameObject);
                    return null;
                }

                var elementLayout = NGUITools.AddChild(gameObject, elementLayoutPrefabs[index].gameObject).GetComponent<ElementLayout>();

                elementLayouts.Add(elementLayout);
            }

            target.Init(elementLayouts.ToArray());
            target.Amount = amount;
            target.MinTargetProgress = minTargetProgress;
            target.MaxTargetProgress = maxTargetProgress;
         
            targets.Add(target, new List<string>(elements));
            target.DeleteRequest += OnTargetDeleteRequest;
            target.EditRequest += OnTargetEditRequest;

            CoroutineRunner.Instance.RunCoroutine(RepositionGrids());

            return target;
        }

        IEnumerator RepositionGrids()
        {
            // Waits two frames before repositioning, because Unity's Destroy only takes effect at
            // the end of the frame, and objects removed this frame would otherwise still be laid
            // out.
            yield return null;
            yield return null;
            if (targetPreviewGrid != null)
            {  
                targetPreviewGrid.Reposition();
            }

            if (targetGrid != null)
            {
                targetGrid.Reposition();
            }
        }

        public void DeleteAllTargets()
        {
            // The keys are copied because each delete removes its own entry from targets.
            List<Target> targetsCopy = new List<Target>(targets.Keys);
            foreach (var target in targetsCopy)
            {
                OnTargetDeleteRequest(target);
            }
        }

        void OnTargetEditRequest(Target sender)
        {
            foreach (var target in Targets)
            {
                // Makes editing exclusive: only the sender ends up with IsEditing set.
                target.IsEditing = target == sender;
            }
        }

        void OnTargetDeleteRequest(Target sender)
        {
            // Unsubscribes before destroying, so the deleted target's events no longer reach this
            // selector.
            sender.DeleteRequest -= OnTargetDeleteRequest;
            sender.EditRequest -= OnTargetEditRequest;

            targetGrid.RemoveChild(sender.transform);
            Destroy(sender.gameObject);

            // Shows again the previews of the deleted target's elements, skipping names with no
            // preview.
            foreach(var element in targets[sender])
            {
                if (previewsByElementViews.ContainsKey(element))
                {
                    previewsByElementViews[element].gameObject.SetActive(true);
                }
            }
            targets.Remove(sender);

            CoroutineRunner.Instance.RunCoroutine(RepositionGrids());
        }

        /// <summary>
        /// Deletes previews with 0 childs
        /// </summary>
        public void Update()
        {
            // Each frame, destroys every preview whose first child has no children of its own.
            // Destroyed previews are removed from the list after the loop, because the list can't
            // change while it is being enumerated. Grids are relaid only when something was
            // destroyed.
            bool update = false;
            var toDestroy = new List<TargetPreview>();
            foreach (TargetPreview preview in previews)
            {
                var child = preview.transform.GetChild(0);
                if (child == null || child.childCount == 0)
                {
                    Destroy(preview.gameObject);
                    toDestroy.Add(preview);
                    update = true;
                }
            }

            foreach(var preview in toDestroy)
            {
                previews.Remove(preview);
            }

            if (update)
            {
                CoroutineRunner.Instance.RunCoroutine(RepositionGrids());
            }
        }
        
    }
}
