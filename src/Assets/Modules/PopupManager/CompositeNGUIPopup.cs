/*
 * Builds a popup from part prefabs. Unless loadPartsOnDemand is set, Start launches a coroutine
 * that spawns the parts under partsParent at no more than MAX_PARTS_PER_FRAME per frame. Each
 * spawned part is parented and reset to an identity local transform, subscribed for
 * PartInitialized and then initialised through InitPart. Each part's first initialization event
 * increments partsInited, and when that count reaches the prefab count AllPartsCreated is raised
 * once with this popup. Subclasses can override InitPart and OnPartInitialized to change how parts
 * start and are counted.
 */
using System;
using System.Collections;
using UnityEngine;

namespace Assets.Modules.PopupManager
{
    public class CompositeNGUIPopup : BaseNGUIPopup
    {
        [Tooltip("Создавать части по требованию (например только если юзер нажал определенную кнопку)")]
        [HideInInspector]
        public bool loadPartsOnDemand;

        public GameObject partsParent;

        public CompositePopupPart[] partsPrefabs;

        /// <summary>
        /// Parts the coroutine spawns per frame.
        /// </summary>
        protected const int MAX_PARTS_PER_FRAME = 1;

        protected int partsInited;

        /// <summary>
        /// With an empty partsPrefabs array this is true at once, yet AllPartsCreated is never
        /// raised, because no part ever reports.
        /// </summary>
        public bool IsFullyInited => partsInited == partsPrefabs.Length;

        public event Action<CompositeNGUIPopup> AllPartsCreated;

        protected override void Start()
        {
            base.Start();
            if (!loadPartsOnDemand)
            {
                // Falls back to the popup's own GameObject, but only on this path; with
                // loadPartsOnDemand set, partsParent keeps whatever the inspector gave it.
                if (partsParent == null)
                {
                    partsParent = base.gameObject;
                }
                StartCoroutine(InstantiatePartsCoroutine());
            }
        }

        private IEnumerator InstantiatePartsCoroutine()
        {
            // The first yield delays spawning by one frame, so no part exists yet while Start and
            // other same-frame Start calls run.
            yield return null;
            int counter = 0;
            for (int i = 0; i < partsPrefabs.Length; i++)
            {
                // With the limit at 1 and three prefabs: part 0 spawns on the first resumed frame,
                // i=1 finds counter==1 and yields, part 1 spawns a frame later, and part 2 one
                // frame after that.
                if (counter == MAX_PARTS_PER_FRAME)
                {
                    counter = 0;
                    yield return null;
                }
                CompositePopupPart compositePopupPart = InstantiatePart(partsPrefabs[i], partsParent);
                // The handler is attached before InitPart, so a part whose Init raises
                // PartInitialized immediately is still counted.
                compositePopupPart.PartInitialized += OnPartInitialized;
                InitPart(compositePopupPart);
                counter++;
            }
        }

        protected static CompositePopupPart InstantiatePart(CompositePopupPart part, GameObject parent)
        {
            CompositePopupPart compositePopupPart = UnityEngine.Object.Instantiate(part);
            Transform obj = compositePopupPart.transform;
            // Assigning Transform.parent keeps the world pose, so the local position, rotation and
            // scale are reset on the following lines to line the part up with its parent.
            obj.parent = parent.transform;
            obj.localPosition = Vector3.zero;
            obj.localRotation = Quaternion.identity;
            obj.localScale = Vector3.one;
            // The part takes its parent's layer, so a camera that filters by layer draws it
            // together with the popup.
            compositePopupPart.gameObject.layer = parent.layer;
            return compositePopupPart;
        }

        protected virtual void InitPart(CompositePopupPart cpp)
        {
            cpp.Init();
        }

        protected virtual void OnPartInitialized(CompositePopupPart cpp)
        {
            // Unsubscribing first means a part that raises the event a second time does not push
            // partsInited past the prefab count.
            cpp.PartInitialized -= OnPartInitialized;
            partsInited++;
            // The equality check raises the completion event on exactly the call that reaches the
            // prefab count, not on any later one.
            if (partsInited == partsPrefabs.Length)
            {
                OnAllPartsInitialized();
            }
        }

        private void OnAllPartsInitialized()
        {
            if (this.AllPartsCreated != null)
            {
                this.AllPartsCreated(this);
            }
        }
    }
}
