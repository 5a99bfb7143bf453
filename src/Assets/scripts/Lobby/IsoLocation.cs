/*
 * Manages a location subtree of static iso objects. Loading rebuilds the state views under each
 * static object. Unloading first removes views that no state references and then unloads each
 * state. Nested locations are processed recursively in both directions. Editor-style helpers
 * relink state views to sprite renderers by child order and check that composite objects share
 * their members' state lists. Loading runs in Awake when loadOnStart is set, and Start registers
 * the default sprite material when one is assigned.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.Lobby
{
    public class IsoLocation : MonoBehaviour
    {
        public const string basePath = "/_iso_common/Bundles/";
        public bool loadOnStart = false;

        public Material spritesDefaultMaterial;

        public void Awake()
        {
            if (loadOnStart)
                LoadLocation();
        }

        public void Start()
        {
            if (spritesDefaultMaterial != null)
            {
                // Both the material and the controller instance are optional; registration is
                // skipped if either is missing.
                var feController = FXController.Instance;
                if (feController != null)
                    feController.RegisterRuntimeMaterial(spritesDefaultMaterial);
            }
        }

        public virtual void Validate()
        {
            // By default only active components are returned, at any depth, and this object's own
            // component is included.
            var statics = GetComponentsInChildren<IsoStaticObject>();
            foreach (var isoItemStatic in statics)
            {
                isoItemStatic.OnValidate();
            }
        }

        public virtual void LoadLocation()
        {
            // GetComponentsInChildren also returns this component, so the self check prevents
            // endless recursion; nested locations load before this location's own static objects.
            var locations = GetComponentsInChildren<IsoLocation>();
            foreach (var isoLocation in locations)
            {
                if (isoLocation != this)
                    isoLocation.LoadLocation();

            }
            var staticObjects = GetComponentsInChildren<IsoStaticObject>();
            for(int i = 0; i < staticObjects.Length;i++)
            {
                var isoItemStatic = staticObjects[i];
                if (isoItemStatic == null)
                    continue;
                var stateList = isoItemStatic.StateList;
                if (stateList == null)
                    continue;
                
                // Existing views, inactive ones included, are destroyed before the states load, so
                // a reload does not stack a second set. DestroyImmediate removes them at once,
                // whereas Destroy would leave them present while Load runs.
                var stateViews = isoItemStatic.transform.GetComponentsInChildren<IsoStaticStateView>(true);
                foreach (var stateView in stateViews)
                {
                    DestroyImmediate(stateView.gameObject);
                }
                
                for (int j=0; j < stateList.Count; j++)
                {
                    stateList[j].Load(staticObjects[i].transform);
                }
            }
        }

        public virtual void UnloadLocation()
        {
            // Views referenced by no state in this subtree are destroyed before any state is
            // unloaded.
            RemoveUnlinkedViews();
            var locations = GetComponentsInChildren<IsoLocation>();
            foreach (var isoLocation in locations)
            {
                if (isoLocation != this)
                    isoLocation.UnloadLocation();

            }
            var staticObjects = GetComponentsInChildren<IsoStaticObject>();
            foreach (var isoItemStatic in staticObjects)
            {
                var stateList = isoItemStatic.StateList;
                if (stateList == null)
                    continue;
                for (int j = 0; j < stateList.Count; j++)
                {
                    stateList[j].Unload();
                }
            }
        }

        public void AddStatesBehaviours()
        {
        }

        public void IsoObjectConflicts()
        {
        }

        public void FixLinks()
        {
            // Only direct children are inspected; deeper static objects are reached through nested
            // locations, which fix their own links.
            for (int i = 0; i < transform.childCount; i++)
            {
                var isoStatic = transform.GetChild(i).GetComponent<IsoStaticObject>();
                var isoLocation = transform.GetChild(i).GetComponent<IsoLocation>();
                if (isoLocation != null)
                    isoLocation.FixLinks();
                if (isoStatic == null)
                    continue;

                // State j is linked to the j-th sprite renderer, inactive included, whose parent
                // is the static object. For example, states [open, closed] with child renderers R0
                // and R1 give open -> R0 and closed -> R1. Renderers on grandchildren are ignored.
                for (int j = 0; j < isoStatic.StateList.Count; j++)
                {
                    var views = GetComponentsInChildren<SpriteRenderer>(true);
                    var viewIndex = 0;
                    for (int t = 0; t < views.Length; t++)
                    {
                        if (views[t].transform.parent != isoStatic.transform)
                            continue;
                        if (viewIndex == j)
                        {
                            // An existing view reference is kept and only its main renderer is
                            // replaced; a missing one is taken from the renderer's GameObject.
                            if (isoStatic.StateList[j].view == null)
                                isoStatic.StateList[j].view = views[t].GetComponent<IsoStaticStateView>();
                            isoStatic.StateList[j].view.mainRenderer = views[t];
                            break;
                        }
                        viewIndex++;
                    }

                    if (isoStatic.StateList[j].view == null)
                        Debug.LogError("State view is null", isoStatic);
                }

            }
        }
        public virtual void SaveLocation() {
            
        }

        /// <summary>
        /// Checks every composite under this location: each group member must be non-null and have
        /// the same number of states, with the same names in the same order. Every mismatch is
        /// logged and the scan continues, so one call reports all problems; the result is false if
        /// any was found.
        /// </summary>
        private bool CheckCompositeObjectStates() {
    	    bool isConsistent = true;
    		
    	    CompositeIsoStaticObject[] compositeObjects = GetComponentsInChildren<CompositeIsoStaticObject>();
    	    foreach (CompositeIsoStaticObject compositeObject in compositeObjects) {
    		    List<StateOfISO> compositeObjectStateList = compositeObject.StateList;
    		    foreach (AbstractIsoStaticObject groupObject in compositeObject.GroupObjects) {
    			    if (groupObject == null) {
    				    isConsistent = false;
    				    Debug.LogError("group object is null " + compositeObject.Name, compositeObject);
    				    continue;
    			    }

    			    List<StateOfISO> stateList = groupObject.StateList;
    			    // On a count mismatch the name comparison is skipped, since indexing the
    			    // shorter list would go out of range.
    			    if (compositeObjectStateList.Count != stateList.Count) {
    				    isConsistent = false;
    				    Debug.LogError("Inconsistent amount of states, " + compositeObjectStateList.Count + " (" + compositeObject.Name + ") " + stateList.Count + " (" + groupObject.Name + ")", compositeObject);
    				    continue;
    			    }
    			    
    			    for (int i = 0; i < compositeObjectStateList.Count; i++) {
    				    if (compositeObjectStateList[i].name != stateList[i].name) {
    					    isConsistent = false;
    					    Debug.LogError("State names doesnt match, " + compositeObjectStateList[i].name + " (" + compositeObject.Name + ") " + stateList[i].name + " (" + groupObject.Name + ")", compositeObject);
    				    }
    			    }
    		    }
    	    }

    	    return isConsistent;
        }

        public void UncompromisingSaveLocation() {
        }

        public void RemoveUnlinkedViews() {
    	    // Both searches include inactive objects, so views of hidden states count as linked
    	    // and hidden orphans are removed too.
    	    IsoStaticStateView[] allChildViews = GetComponentsInChildren<IsoStaticStateView>(true);
    	    IsoStaticObject[] allStaticItems = GetComponentsInChildren<IsoStaticObject>(true);
    	    List<IsoStaticStateView> referencedViews = new List<IsoStaticStateView>();
    	    foreach (var staticItem in allStaticItems)
            {
                foreach (StateOfISO state in staticItem.StateList)
                {
                    if (state.view != null)
                    {
                        referencedViews.Add(state.view);
                    }
                }
            }
            foreach (var childView in allChildViews)
            {
                // A view can already compare equal to null if it sat under another view's
                // GameObject that was destroyed earlier in this loop, because Unity reports
                // destroyed objects as null.
                if (referencedViews.Contains(childView) || childView == null)
                {
                    continue;
                }

                Debug.Log("Find unlinked state :: " + childView.gameObject.name + " :: Destroying");
                DestroyImmediate(childView.gameObject);
            }
        }
        

    }
}
