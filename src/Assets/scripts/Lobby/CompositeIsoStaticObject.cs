/*
 * Keeps a group of field objects in one shared state: Init restores the current, bought and
 * building state from user data, and GetSaveData writes them back. A build either runs through
 * ShowBuildingView to BuildGroupObjects at once, or first loads a building object in
 * BuildByObject, which later sets StartGroupObjectsBuilding. BuildGroupObjects starts each group
 * object's own build and then calls SetState, which moves the composite and the group objects that
 * are not building yet to the new index. Queries and view calls such as loading, visibility and
 * rushing are answered from the composite's own building object when it has one, otherwise from
 * its group objects.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.modules.utils;
using Assets.modules.utils.Json;
using Assets.Modules.utils.singletone;
using UnityEngine;

namespace Assets.Scripts.Lobby
{
    /// <summary>
    /// A group of static objects that change state together: the player picks, buys and builds a
    /// state of the composite, and every group object takes the state of the same index. The
    /// group objects keep their own views; the composite has no view of its own, its states only
    /// carry the names, prices and build settings.
    /// </summary>
    public class CompositeIsoStaticObject : AbstractIsoStaticObject
    {
        [Header("Список состояний")]
        [SerializeField]
        protected List<StateOfISO> stateList = new List<StateOfISO>();

        [Header("Объекты группы")]
        [SerializeField]
        protected List<AbstractIsoStaticObject> groupObjects = new List<AbstractIsoStaticObject>();

        /// <summary>
        /// Index into stateList; Init sets it only when the saved index or name falls inside the
        /// list, otherwise it keeps its previous value.
        /// </summary>
        protected int currentStateInd;

        /// <summary>
        /// Index of the state being built, -1 when none; SetState and Init reset it to -1.
        /// </summary>
        private int buildState = -1;
        /// <summary>
        /// Unix time stamp at which the build began, -1 while nothing is built; it is saved as a
        /// string under buildStartedAt.
        /// </summary>
        private int buildStartTimeStamp = -1;
        /// <summary>
        /// Kept from ShowBuildingView so BuildGroupObjects, which may run later once the building
        /// object completes, can pass it to each group object; -1 leaves their own build times in
        /// use.
        /// </summary>
        private float buildOverrideDuration = -1f;
        private bool isBuildingObjectLoading;
        private bool startGroupObjectsBuilding;
        private StateOfISO previewState;
        /// <summary>
        /// Created by BuildByObject and destroyed by SetState once the new state is taken.
        /// </summary>
        private IsoStaticBuildingObject buildingObject;
        private bool unloadingLocked;

        public List<AbstractIsoStaticObject> GroupObjects
        {
            get { return groupObjects; }
        }

        public override List<StateOfISO> StateList
        {
            get { return stateList; }
        }

        public override int CurrentStateInd
        {
            get { return currentStateInd; }
        }

        public override int BuildingStateInd
        {
            get { return buildState; }
        }

        public override bool CanBeRushed
        {
            get
            {
                if (buildingObject != null)
                {
                    return buildingObject.CanBeRushed;
                }
                // The composite's own building object decides alone; only without one can a
                // rushable group object make the composite rushable.
                return groupObjects.Exists(o => o != null && o.CanBeRushed);
            }
        }

        public override bool IsBuildingObjectLoading
        {
            get { return isBuildingObjectLoading || groupObjects.Exists(o => o != null && o.IsBuildingObjectLoading); }
        }

        public override bool IsBulding
        {
            // True while the composite has a build state or while any group object is still
            // building, which lasts after SetState has already cleared buildState.
            get { return buildState >= 0 || groupObjects.Exists(o => o != null && o.IsBulding); }
        }

        /// <summary>
        /// The composite's own building object while it is shown, otherwise the first one a group
        /// object shows.
        /// </summary>
        public override IsoStaticBuildingObject BuildingObject
        {
            get
            {
                if (buildingObject != null)
                {
                    return buildingObject;
                }
                for (int i = 0; i < groupObjects.Count; i++)
                {
                    if (groupObjects[i] != null && groupObjects[i].BuildingObject != null)
                    {
                        return groupObjects[i].BuildingObject;
                    }
                }
                return null;
            }
        }

        public override StateOfISO PreviewState
        {
            get { return previewState; }
        }

        public override bool UnloadingLocked
        {
            get { return unloadingLocked; }
            set
            {
                unloadingLocked = value;
                // Pushed to the group so the camera cannot unload their state views while the
                // composite is locked.
                ForEachGroupObject(o => o.UnloadingLocked = value);
            }
        }

        /// <summary>
        /// Set when the composite's building object is completed: the group objects then build the
        /// state themselves, each with its own build animation.
        /// </summary>
        public bool StartGroupObjectsBuilding
        {
            get { return startGroupObjectsBuilding; }
            set
            {
                startGroupObjectsBuilding = value;
                if (value)
                {
                    // Setting false only clears the flag; setting true builds the group at once,
                    // and SetState inside that build clears the flag again.
                    BuildGroupObjects();
                }
            }
        }

        public override void Show(bool showAnim)
        {
            base.Show(showAnim);
            ForEachGroupObject(o => o.Show(showAnim));
        }

        public override void Hide()
        {
            base.Hide();
            ForEachGroupObject(o => o.Hide());
        }

        public override void Init(IsoModel model)
        {
            base.Init(model);
            IsoModelUserData d = model.UserData as IsoModelUserData;

            string stName = d.StateName;
            // A saved name wins over a saved index; an unknown name gives -1 and fails the range
            // check below.
            int stInd = string.IsNullOrEmpty(stName) ? d.StateInd : IndexOfState(stName);
            if (stInd >= 0 && stInd < stateList.Count)
            {
                currentStateInd = stInd;
            }
            else
            {
                DebugConsole.Log("Failed to set state, object: " + Name + " state: " + stName + " " + d.StateInd);
            }

            string[] boughtStateNames = d.BoughtStateNames;
            if (boughtStateNames != null)
            {
                for (int i = 0; i < boughtStateNames.Length; i++)
                {
                    int ind = IndexOfState(boughtStateNames[i]);
                    if (ind >= 0)
                    {
                        // Names that no longer match a state are skipped.
                        stateList[ind].alreadyBought = true;
                    }
                }
            }

            buildStartTimeStamp = d.BuildStartedAt;
            string buildStName = d.BuildStateName;
            buildState = string.IsNullOrEmpty(buildStName) ? d.BuildStateInd : IndexOfState(buildStName);
            // A build of the state already current is dropped; an unknown name already gives -1.
            // Example: current 2, saved build 2 gives -1, so no build is resumed.
            if (buildState >= stateList.Count || buildState == currentStateInd)
            {
                buildState = -1;
            }
            if (buildState >= 0)
            {
                // fromInit true resumes the saved build with the state's own build time and no
                // callback.
                ShowBuildingView(true, -1f, null);
            }
        }

        public override JSONNode GetSaveData()
        {
            JSONNode saveData = base.GetSaveData();

            // Index 0 is not written, so a save without stName stands for the first state.
            // Example: states base and gold with index 1 current write stName gold.
            if (currentStateInd > 0)
            {
                saveData.Add("stName", stateList[currentStateInd].name);
            }

            JSONArray boughtStates = new JSONArray();
            for (int i = 0; i < stateList.Count; i++)
            {
                if (stateList[i].alreadyBought)
                {
                    boughtStates.Add(stateList[i].name);
                }
            }
            if (boughtStates.Count > 0)
            {
                saveData.Add("stNameBought", boughtStates);
            }

            if (buildStartTimeStamp >= 0)
            {
                // Written as a string, like the stamp GetStateModifications adds.
                saveData.Add("buildStartedAt", buildStartTimeStamp.ToString());
            }
            if (buildState >= 0)
            {
                saveData.Add("buildStName", stateList[buildState].name);
            }
            return saveData;
        }

        /// <summary>
        /// The composite's own modification followed by those of every group object, so buying a
        /// state stores it for the whole group.
        /// </summary>
        public override List<UDModification> GetStateModifications(string stateName, bool isBuilding)
        {
            // Built on the current save data, so the modification keeps the present state, bought
            // list and build fields and then adds the requested ones.
            JSONNode saveData = GetSaveData();
            if (isBuilding)
            {
                saveData.Add("buildStName", stateName);
                saveData.Add("buildStartedAt", TimeUtils.GetUnixTimeStamp().ToString());
            }
            else
            {
                saveData.Add("stName", stateName);
            }

            // The requested state is added to the bought list once, even when it is already there.
            JSONArray boughtStates = saveData.ContainsKey("stNameBought") ? saveData["stNameBought"].AsArray : new JSONArray();
            bool alreadyBought = false;
            for (int i = 0; i < boughtStates.Count; i++)
            {
                if (boughtStates[i].Value == stateName)
                {
                    alreadyBought = true;
                    break;
                }
            }
            if (!alreadyBought)
            {
                boughtStates.Add(stateName);
            }
            saveData.Add("stNameBought", boughtStates);

            List<UDModification> md = new List<UDModification>();
            // The composite's modification comes first; each group object then adds its own list
            // for the same state name, so nested composites add theirs in turn.
            md.Add(((IsoModelUserData)Model.UserData).CreateModification(saveData.ToString()));
            for (int i = 0; i < groupObjects.Count; i++)
            {
                if (groupObjects[i] != null)
                {
                    md.AddRange(groupObjects[i].GetStateModifications(stateName, isBuilding));
                }
            }
            return md;
        }

        public override void ShowPreview(string stateName)
        {
            int ind = IndexOfState(stateName);
            if (ind < 0)
            {
                return;
            }
            // The composite only records the preview; the group objects show it with their own
            // views.
            previewState = stateList[ind];
            ForEachGroupObject(o => o.ShowPreview(stateName));
        }

        public override void StartCustomize()
        {
            // Locking before the group starts customizing keeps every state view loaded for the
            // previews.
            UnloadingLocked = true;
            ForEachGroupObject(o => o.StartCustomize());
            if (hideOthersOnCustomize)
                HideDependsObjects();
        }

        public override void StopCustomize()
        {
            // Cleared before the group stops customizing, and unloading is unlocked only
            // afterwards.
            previewState = null;
            ForEachGroupObject(o => o.StopCustomize());
            UnloadingLocked = false;
            if (hideOthersOnCustomize)
                ShowDependsObjects();
        }

        public override void SetBuildState(int buildStateInd)
        {
            buildState = buildStateInd;
            // A negative index clears the build; any other starts the clock now, before
            // ShowBuildingView runs.
            buildStartTimeStamp = buildState >= 0 ? TimeUtils.GetUnixTimeStamp() : -1;
        }

        /// <summary>
        /// A state built with a building object shows that object first and builds the group once
        /// it is completed; any other state is built by the group objects at once.
        /// </summary>
        public override void ShowBuildingView(bool fromInit, float overrideDuration, Action<AbstractIsoStaticObject> onBuildStarted)
        {
            // Also guards against ShowBuildingView being called without SetBuildState, and against
            // an index set outside the list.
            if (buildState < 0 || buildState >= stateList.Count)
            {
                DebugConsole.Log("Wrong buildState, obj = " + Name + " buildState = " + buildState);
                return;
            }

            buildOverrideDuration = overrideDuration;
            // Only states of the building-object type wait for a building object; other types skip
            // straight to the group build.
            if (stateList[buildState].buildingType == IsoBuildingObjectFactory.BuildType.buildingObject)
            {
                StartCoroutine(BuildByObject(onBuildStarted));
                return;
            }

            StartGroupObjectsBuilding = true;
            // In this branch the callback runs after the group has already started building and
            // the composite has taken the state.
            onBuildStarted?.Invoke(this);
        }

        public override void RushBuilding()
        {
            // Zeroes the saved start time before either the building object or the group is
            // rushed.
            buildStartTimeStamp = 0;
            // A building object that cannot be rushed passes the rush on to the group objects.
            if (buildingObject != null && buildingObject.CanBeRushed)
            {
                buildingObject.Rush();
                return;
            }
            ForEachGroupObject(o => o.RushBuilding());
        }

        public override void ShowRushPopup()
        {
            if (buildingObject != null)
            {
                // The field controller shows the popup for the composite's own building object.
                BaseIsoFieldController.Instance.ShowRushPopup(this, buildingObject);
                return;
            }
            for (int i = 0; i < groupObjects.Count; i++)
            {
                if (groupObjects[i] != null && groupObjects[i].IsBulding)
                {
                    // Only the first group object that is building shows its popup.
                    groupObjects[i].ShowRushPopup();
                    return;
                }
            }
            Debug.LogError(Name + " is not building, cant show rush popup for it");
        }

        public override void OnHold()
        {
            ObjectClicker.Instance.OnHoldIsoStatic(this);
        }

        public override void LoadMainState()
        {
            // The composite has no view to load, so state loading and unloading are passed to the
            // group objects only.
            ForEachGroupObject(o => o.LoadMainState());
        }

        public override void UnloadUselessStates(bool unloadCurrent = false)
        {
            ForEachGroupObject(o => o.UnloadUselessStates(unloadCurrent));
        }

        public override void LoadAllSelectableStates()
        {
            ForEachGroupObject(o => o.LoadAllSelectableStates());
        }

        public override bool isVisibleByMainCamera(Vector3 cameraPos, float radius)
        {
            // The composite's own position is not used; any visible group object makes the whole
            // composite visible.
            return groupObjects.Exists(o => o != null && o.isVisibleByMainCamera(cameraPos, radius));
        }

        /// <summary>
        /// Group objects that are not in the new state yet take it too.
        /// </summary>
        protected override bool SetState(int newStateInd, bool enable = true)
        {
            StateOfISO prevState = CurrentStateSilent;
            // Callers are expected to pass a valid index; SetStateByInd and SetStateByName check
            // it before calling here.
            currentStateInd = newStateInd;
            // Taking a state marks it bought, so GetBuildModification prices it at zero
            // afterwards.
            stateList[newStateInd].alreadyBought = true;
            buildState = -1;
            buildStartTimeStamp = -1;
            // The flag is cleared without calling the setter, so no new group build starts from
            // here.
            startGroupObjectsBuilding = false;
            if (buildingObject != null)
            {
                // The building object is no longer needed once the state is taken.
                Destroy(buildingObject.gameObject);
                buildingObject = null;
            }

            ForEachGroupObject(o =>
            {
                // A group object still building this state takes it when its build ends.
                if (o.CurrentStateInd != newStateInd && o.BuildingStateInd != newStateInd)
                {
                    o.SetStateByInd(newStateInd, enable);
                }
            });

            // Raised after the group has switched, so listeners see the final state of the whole
            // group.
            SendOnStateChangedEvent(prevState);
            return true;
        }

        protected override void OnAwake()
        {
            base.OnAwake();
            // Links each group object to this composite so TopParent of any member leads up here.
            ForEachGroupObject(o => o.compositeParent = this);
        }

        private IEnumerator BuildByObject(Action<AbstractIsoStaticObject> onBuildStarted)
        {
            // Keeps IsBuildingObjectLoading true for the whole asynchronous load of the building
            // object.
            isBuildingObjectLoading = true;

            IsoBuildingObjectFactory factory = SceneComponentProvider.GetComponent(typeof(IsoBuildingObjectFactory)) as IsoBuildingObjectFactory;
            if (factory != null)
            {
                // The building object is looked up by the name of the state being built; the
                // coroutine wrapper keeps the result the factory produces.
                CoroutineWithData cd = new CoroutineWithData(this, factory.GetIsoBuildingObject(this, stateList[buildState].name));
                yield return cd.coroutine;
                // A result of another type gives null and so takes the group-build path below.
                buildingObject = cd.result as IsoStaticBuildingObject;
            }

            isBuildingObjectLoading = false;

            // Without a building object the group builds at once.
            if (buildingObject == null)
            {
                StartGroupObjectsBuilding = true;
            }
            else
            {
                // The building object then drives the wait and later sets
                // StartGroupObjectsBuilding on this composite.
                buildingObject.StartCompositeBuilding(this);
            }
            // The callback runs once the building object is loaded or the group has started
            // building.
            onBuildStarted?.Invoke(this);
        }

        /// <summary>
        /// Every group object builds the composite's build state; the composite then takes that
        /// state and is saved with its group.
        /// </summary>
        private void BuildGroupObjects()
        {
            if (buildState < 0 || buildState >= stateList.Count)
            {
                // Returns quietly when no valid build state is set, as when the flag is set after
                // SetState has cleared it.
                return;
            }

            // Index and name are kept here because SetState below resets buildState to -1.
            int targetState = buildState;
            string stateName = stateList[targetState].name;
            ForEachGroupObject(o =>
            {
                // A group object already building this state, as after a load, goes on with it.
                if (o.CurrentStateInd != targetState && o.BuildingStateInd != targetState)
                {
                    // Passes on the override duration stored by ShowBuildingView and no callback.
                    o.StartBuilding(stateName, buildOverrideDuration, null);
                }
            });

            // The composite takes the state at once, while each group object takes it only when
            // its own build ends.
            SetState(targetState);

            IsoSaveManager saveManager = IsoSaveManager.Instance;
            if (saveManager != null)
            {
                // Both the composite and every group object are saved, so the stored data matches
                // the state each now holds.
                saveManager.RequestObjectSaving(this, true);
                ForEachGroupObject(o => saveManager.RequestObjectSaving(o, true));
            }
        }

        private void ForEachGroupObject(Action<AbstractIsoStaticObject> action)
        {
            for (int i = 0; i < groupObjects.Count; i++)
            {
                // Empty entries in the group list are skipped by every group-wide call.
                if (groupObjects[i] != null)
                {
                    action(groupObjects[i]);
                }
            }
        }
    }
}
