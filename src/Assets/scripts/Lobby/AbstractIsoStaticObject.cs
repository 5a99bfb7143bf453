using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.Lobby
{
    /// <summary>
    /// Base for the static objects of the iso field: an object shown in one of its named states,
    /// which the player can buy, build and customize. A state is addressed by its index in
    /// StateList or by its name. A composite object can hold others; compositeParent points from a
    /// member to the composite that holds it.
    /// </summary>
    public abstract class AbstractIsoStaticObject : IsoFieldObject
    {
        [Header("Скрывать зависимые объекты при кастомизации")]
        public bool hideOthersOnCustomize;

        /// <summary>
        /// Set by the composite object that holds this one; null for a top object.
        /// </summary>
        [NonSerialized]
        public CompositeIsoStaticObject compositeParent;

        /// <summary>
        /// Raised after the current state changed, with the previous state, the new state and the
        /// object.
        /// </summary>
        public event Action<StateOfISO, StateOfISO, AbstractIsoStaticObject> OnStateChanged;

        public abstract List<StateOfISO> StateList { get; }

        public abstract int CurrentStateInd { get; }

        /// <summary>
        /// -1 while nothing is being built.
        /// </summary>
        public abstract int BuildingStateInd { get; }

        public abstract bool CanBeRushed { get; }

        public abstract bool IsBuildingObjectLoading { get; }

        public abstract bool IsBulding { get; }

        public abstract IsoStaticBuildingObject BuildingObject { get; }

        public abstract StateOfISO PreviewState { get; }

        /// <summary>
        /// While locked, the camera does not load or unload the states of this object.
        /// </summary>
        public abstract bool UnloadingLocked { get; set; }

        /// <summary>
        /// The current state; an index outside StateList is logged and gives null.
        /// </summary>
        public virtual StateOfISO CurrentState
        {
            get
            {
                StateOfISO state = CurrentStateSilent;
                if (state == null)
                {
                    DebugConsole.Log("Current state is out of range, object: " + Name + " stateInd: " + CurrentStateInd, LogType.Error);
                }
                return state;
            }
        }

        /// <summary>
        /// Same as CurrentState without the log.
        /// </summary>
        public StateOfISO CurrentStateSilent
        {
            get
            {
                List<StateOfISO> states = StateList;
                int ind = CurrentStateInd;
                if (states == null || ind < 0 || ind >= states.Count)
                {
                    return null;
                }
                return states[ind];
            }
        }

        /// <summary>
        /// The outermost composite holding this object, or the object itself.
        /// </summary>
        public AbstractIsoStaticObject TopParent
        {
            get
            {
                AbstractIsoStaticObject top = this;
                while (top.compositeParent != null)
                {
                    top = top.compositeParent;
                }
                return top;
            }
        }

        public override bool OccupyTiles
        {
            get
            {
                StateOfISO state = CurrentStateSilent;
                return state != null ? state.occupyTiles : base.OccupyTiles;
            }
        }

        public override bool IsInteractableByClick
        {
            get
            {
                StateOfISO state = CurrentStateSilent;
                return state != null && state.isInteractableByClick;
            }
        }

        public override bool IsInteractableByHold
        {
            get
            {
                StateOfISO state = CurrentStateSilent;
                return state != null && state.isInteractableByHold;
            }
        }

        public override bool IsInteractableByIdle
        {
            get
            {
                StateOfISO state = CurrentStateSilent;
                return state != null && state.isInteractableByIdle;
            }
        }

        public abstract void ShowPreview(string stateName);

        public abstract void StartCustomize();

        public abstract void StopCustomize();

        public abstract void SetBuildState(int buildStateInd);

        /// <summary>
        /// Shows the build of the state set by SetBuildState. fromInit is true when a saved build
        /// is resumed; overrideDuration above zero replaces the state's own build time.
        /// </summary>
        public abstract void ShowBuildingView(bool fromInit, float overrideDuration, Action<AbstractIsoStaticObject> onBuildStarted);

        public abstract void RushBuilding();

        public abstract void ShowRushPopup();

        /// <summary>
        /// The user data modifications that store the given state as bought, and as current or,
        /// when isBuilding, as being built.
        /// </summary>
        public abstract List<UDModification> GetStateModifications(string stateName, bool isBuilding);

        protected abstract bool SetState(int newStateInd, bool enable = true);

        public int IndexOfState(string stateName)
        {
            List<StateOfISO> states = StateList;
            for (int i = 0; i < states.Count; i++)
            {
                if (states[i].name == stateName)
                {
                    return i;
                }
            }
            return -1;
        }

        public bool SetStateByName(string stateName, bool enable = true)
        {
            int ind = IndexOfState(stateName);
            if (ind < 0)
            {
                DebugConsole.Log("Unknown state name, object: " + Name + " stateName: " + stateName);
                return false;
            }
            return SetState(ind, enable);
        }

        public bool SetStateByInd(int stateInd, bool enable = true)
        {
            if (stateInd < 0 || stateInd >= StateList.Count)
            {
                DebugConsole.Log("State index is out of range, object: " + Name + " stateInd: " + stateInd);
                return false;
            }
            return SetState(stateInd, enable);
        }

        /// <summary>
        /// Starts building the named state; false when the object has no such state.
        /// onBuildStarted gets the object once the build is shown.
        /// </summary>
        public bool StartBuilding(string stateName, float overrideDuration, Action<AbstractIsoStaticObject> onBuildStarted)
        {
            int ind = IndexOfState(stateName);
            if (ind < 0)
            {
                DebugConsole.Log("Can't build unknown state, object: " + Name + " stateName: " + stateName);
                return false;
            }
            SetBuildState(ind);
            ShowBuildingView(false, overrideDuration, onBuildStarted);
            return true;
        }

        /// <summary>
        /// What the player pays and which modifications store the state: a state already bought
        /// costs nothing. False when the object has no such state.
        /// </summary>
        public bool GetBuildModification(string stateName, bool isBuild, out List<UDModification> modifications, out int price)
        {
            modifications = null;
            price = -1;
            int ind = IndexOfState(stateName);
            if (ind < 0)
            {
                return false;
            }
            StateOfISO state = StateList[ind];
            price = state.alreadyBought ? 0 : state.cost;
            modifications = GetStateModifications(stateName, isBuild);
            return true;
        }

        /// <summary>
        /// Loads the view of the current state if it is not loaded yet.
        /// </summary>
        public virtual void LoadMainState()
        {
            StateOfISO state = CurrentStateSilent;
            if (state != null && state.isInitialized && !state.isLoaded)
            {
                state.Load(transform, true);
            }
        }

        /// <summary>
        /// Unloads the views of the states that are neither current nor being built; with
        /// unloadCurrent the current one goes too. States without a prefab path cannot be loaded
        /// again and are kept.
        /// </summary>
        public virtual void UnloadUselessStates(bool unloadCurrent = false)
        {
            if (UnloadingLocked)
            {
                return;
            }
            List<StateOfISO> states = StateList;
            for (int i = 0; i < states.Count; i++)
            {
                if ((i == CurrentStateInd && !unloadCurrent) || i == BuildingStateInd)
                {
                    continue;
                }
                if (states[i].isInitialized && states[i].isLoaded)
                {
                    states[i].Unload();
                }
            }
        }

        /// <summary>
        /// Loads, without showing, the views of every state the player can pick, for the
        /// customize previews.
        /// </summary>
        public virtual void LoadAllSelectableStates()
        {
            List<StateOfISO> states = StateList;
            for (int i = 0; i < states.Count; i++)
            {
                if (states[i].isSelectableByPlayer && states[i].isInitialized && !states[i].isLoaded)
                {
                    states[i].Load(transform, false);
                }
            }
        }

        /// <summary>
        /// True when the object is within radius of the camera position on the screen plane.
        /// </summary>
        public virtual bool isVisibleByMainCamera(Vector3 cameraPos, float radius)
        {
            Vector3 thisPos = transform.position;
            thisPos.z = cameraPos.z;
            return Vector3.Magnitude(thisPos - cameraPos) < radius;
        }

        protected void SendOnStateChangedEvent(StateOfISO prevState)
        {
            if (OnStateChanged != null)
            {
                OnStateChanged(prevState, CurrentStateSilent, this);
            }
        }
    }
}
