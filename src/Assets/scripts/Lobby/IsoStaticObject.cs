/*
 * Drives a lobby map object that can be shown in one of several visual states. It picks which
 * state's view is active, animates switches between states while customizing or building, and
 * saves the chosen, bought and in-progress states as JSON. Init restores state from model user
 * data and may resume a build through ShowBuildingView. SetState is where a state index is
 * committed: it clears build progress and unloads the previous state's view. A build either hands
 * off to an IsoStaticBuildingObject loaded from a factory, or plays the appear animation (fall,
 * alpha, cross alpha, rise or Spine) chosen by the target state's BuildType. The animation
 * coroutines share isAppearAnimPlaying, previewState and isCustomizing with StartCustomize and
 * StopCustomize, so OnCustomizeCompleted runs only once customizing has ended and no appear
 * animation is playing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.modules.Sounds;
using Assets.modules.utils;
using Assets.modules.utils.Json;
using Assets.Modules.utils;
using Assets.Modules.utils.singletone;
using Assets.Scripts.Lobby;
using global::Lobby;
using IsoTools;
using IsoTools.Internal;
using Spine.Unity;
using UnityEngine;



namespace Assets.Scripts.Lobby
{
    /// <summary>
    /// State-switching lobby object whose states come from the serialized stateList.
    /// currentStateInd indexes that list, and buildState holds the index of a state being built, or
    /// -1 when there is none.
    /// </summary>
    public class IsoStaticObject : AbstractIsoStaticObject
    {
        /// <summary>
        /// Name passed to SpineAnimationLoader.LoadAnimation by ShowSpineAppearAnim. The animation
        /// named by spineAnimationName is played with the skin named after the target state.
        /// </summary>
        public string spineObjName;
        public string spineAnimationName;
        /// <summary>
        /// Ordered states. currentStateInd, buildState and the index fields read by Init all refer
        /// to positions in this list, so reordering entries changes which state those saved indices
        /// select.
        /// </summary>
        [Header("Список состояний")]
        [SerializeField]
        protected List<StateOfISO> stateList = new List<StateOfISO>();
        /// <summary>
        /// Filled in by MakeCollider from this GameObject, or added there if missing.
        /// </summary>
        public PolygonCollider2D isoCollider;

        public bool showBuildingBark = true;

        /// <summary>
        /// Index of the active state. In this class it is written by SetState, and reset to 0 by
        /// RefreshUpgradeLevel when out of range.
        /// </summary>
        protected int currentStateInd;

        /// <summary>
        /// True between StartCustomize and StopCustomize. While it is set, SetState leaves views
        /// alone and does not unload the previous state, so previews can keep switching between
        /// loaded states.
        /// </summary>
        private bool isCustomizing;
        /// <summary>
        /// Set when an appear animation actually starts and cleared in OnAppearAnimCompleted.
        /// StopCustomize holds back OnCustomizeCompleted while it is true.
        /// </summary>
        private bool isAppearAnimPlaying;
        /// <summary>
        /// True while BuildByObject waits for the factory coroutine to return a building object.
        /// </summary>
        private bool isBuildingObjectLoading;
        /// <summary>
        /// State shown during customizing but not committed. It is null until the first preview and
        /// is reset to null by StopCustomize.
        /// </summary>
        private StateOfISO previewState;
        /// <summary>
        /// Construction object obtained from the factory in BuildByObject. SetState completes it
        /// with the previous state and drops the reference.
        /// </summary>
        private IsoStaticBuildingObject buildingObject;
        /// <summary>
        /// Unix timestamp from TimeUtils for when the pending build began, -1 when no build is
        /// pending, and 0 after RushBuilding.
        /// </summary>
        private int buildStartTimeStamp = -1;
        /// <summary>
        /// Index into stateList of the state being built; -1 means no build is pending.
        /// </summary>
        private int buildState = -1;

        /// <summary>
        /// Backing field for UnloadingLocked. StartCustomize sets it and OnCustomizeCompleted
        /// clears it.
        /// </summary>
        protected bool _unloadingLocked;



        public override StateOfISO CurrentState
        {
            get { return base.CurrentState; }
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

        /// <summary>
        /// False whenever no building object is held, which includes the time while one is still
        /// loading.
        /// </summary>
        public override bool CanBeRushed
        {
            get
            {
                if (BuildingObject != null)
                {
                    return BuildingObject.CanBeRushed;
                }
                return false;
            }
        }

        public override bool IsBuildingObjectLoading
        {
            get { return isBuildingObjectLoading; }
        }

        /// <summary>
        /// Like CanBeRushed, it reports false until BuildByObject has stored a building object.
        /// </summary>
        public override bool IsBulding
        {
            get
            {
                if (BuildingObject != null)
                {
                    return BuildingObject.IsBuilding;
                }
                return false;
            }
        }

        public override IsoStaticBuildingObject BuildingObject
        {
            get { return buildingObject; }
        }

        public override StateOfISO PreviewState
        {
            get { return previewState; }
        }

        public override bool UnloadingLocked
        {
            get { return _unloadingLocked; }
            set { _unloadingLocked = value; }
        }

        /// <summary>
        /// Shows only the current state's view. An out-of-range index falls back to state 0, every
        /// state is disabled, and then the current view is activated. The IsoObject stays enabled
        /// if the state either draws or occupies tiles. The list must hold at least one state.
        /// </summary>
        public virtual void RefreshUpgradeLevel()
        {
            if (CurrentStateInd >= stateList.Count)
            {
                currentStateInd = 0;
            }

            DisableAllStates();
            StateOfISO state = stateList[CurrentStateInd];

            if (stateList[CurrentStateInd].view != null)
            {
                stateList[CurrentStateInd].view.gameObject.SetActive(true);
            }

            if (isoObject != null)
            {
                isoObject.enabled = state.isDrawing || state.occupyTiles;
            }
        }

        /// <summary>
        /// Does nothing more if the base call still leaves hidden above zero. With showAnim, every
        /// renderer, inactive children included, fades to full alpha over the shared
        /// dependableAlphaDuration. Without it, sprites get their alpha set directly and every
        /// renderer is enabled at once.
        /// </summary>
        public override void Show(bool showAnim)
        {
            base.Show(showAnim);
            if (hidden > 0)
            {
                return;
            }

            Renderer[] thisRenderers = gameObject.GetComponentsInChildren<Renderer>(true);

            foreach (Renderer thisRenderer in thisRenderers)
            {
                if (thisRenderer is ParticleSystemRenderer)
                {
                    (thisRenderer as ParticleSystemRenderer).enabled = true;
                }

                if (showAnim)
                {
                    // Cancelling first stops a fade still running from Hide from competing with
                    // this fade-in.
                    LeanTween.cancel(thisRenderer.gameObject, true);
                    LeanTween.alpha(thisRenderer.gameObject, 1f, ImageSelectUI.instance.dependableAlphaDuration)
                        .setEase(ImageSelectUI.instance.dependableAlphaCurve);
                    // The renderer is enabled at the start of the fade so the rising alpha can be
                    // seen.
                    thisRenderer.enabled = true;
                }
                else
                {
                    if ((thisRenderer as SpriteRenderer) != null)
                    {
                        SpriteRenderer thisSprite = (thisRenderer as SpriteRenderer);
                        thisSprite.color = new Color(thisSprite.color.r, thisSprite.color.g, thisSprite.color.b, 255);
                    }

                    thisRenderer.enabled = true;
                }
            }
        }

        /// <summary>
        /// Starts a fade to zero on each renderer but disables it in the same call, so the object
        /// vanishes at once. The tweened alpha then sits at zero, which is the starting point for a
        /// later animated Show.
        /// </summary>
        public override void Hide()
        {
            base.Hide();
            Renderer[] thisRenderers = gameObject.GetComponentsInChildren<Renderer>(true);

            foreach (Renderer thisRenderer in thisRenderers)
            {
                if (thisRenderer is ParticleSystemRenderer)
                {
                    (thisRenderer as ParticleSystemRenderer).enabled = false;
                }

                LeanTween.cancel(thisRenderer.gameObject, true);
                LeanTween.alpha(thisRenderer.gameObject, 0f, ImageSelectUI.instance.dependableAlphaDuration)
                    .setEase(ImageSelectUI.instance.dependableAlphaCurve);
                thisRenderer.enabled = false;
            }
        }

        /// <summary>
        /// Sizes the IsoObject to cover the views of all states. It takes the screen-space bounding
        /// box over every view (view position plus or minus its renderer's extents), converts the
        /// box corners to iso coordinates, rounds the origin and sets the size from the opposite
        /// corners. For example, views at x=0 with extent 2 and at x=1 with extent 1 give minX=-2
        /// and maxX=2. An empty list changes nothing.
        /// </summary>
        public virtual void FitIsoObjectToSprite()
        {
            if (stateList.Count == 0)
            {
                return;
            }
            float minX = float.MaxValue;
            float maxX = float.MinValue;
            float minY = float.MaxValue;
            float maxY = float.MinValue;
            // A state without a view or main renderer throws inside the loop. The exception is
            // logged and the IsoObject is left untouched.
            try
            {
                for (int i = 0; i < stateList.Count; i++)
                {
                    float tmp = (stateList[i].view.transform.position.x - stateList[i].view.mainRenderer.bounds.extents.x);
                    if (tmp < minX)
                    {
                        minX = tmp;
                    }

                    tmp = (stateList[i].view.transform.position.x + stateList[i].view.mainRenderer.bounds.extents.x);
                    if (tmp > maxX)
                    {
                        maxX = tmp;
                    }

                    tmp = (stateList[i].view.transform.position.y - stateList[i].view.mainRenderer.bounds.extents.y);
                    if (tmp < minY)
                    {
                        minY = tmp;
                    }

                    tmp = (stateList[i].view.transform.position.y + stateList[i].view.mainRenderer.bounds.extents.y);
                    if (tmp > maxY)
                    {
                        maxY = tmp;
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e, this);
                return;
            }
            // The bottom-left and bottom-right screen corners supply the origin's iso X and Y, and
            // the top-right and top-left corners supply the far X and Y.
            float x00 = IsoTools.IsoWorld.Instance.ScreenToIso(new Vector2(minX, minY)).x;
            float y00 = IsoTools.IsoWorld.Instance.ScreenToIso(new Vector2(maxX, minY)).y;
            float x10 = IsoTools.IsoWorld.Instance.ScreenToIso(new Vector2(maxX, maxY)).x;
            float y10 = IsoTools.IsoWorld.Instance.ScreenToIso(new Vector2(minX, maxY)).y;

            // Only the origin is rounded to whole units. The size below is measured from the
            // unrounded values, so it keeps its fraction.
            isoObject.positionXY = new Vector2(Mathf.RoundToInt(x00), Mathf.RoundToInt(y00));
            isoObject.sizeX = x10 - x00;
            isoObject.sizeY = y10 - y00;
        }

        /// <summary>
        /// Moves every state view to the screen point under the middle of the IsoObject's footprint
        /// and resets its scale to 1. The middle is the position plus half of size X and Y; half of
        /// Z is dropped when the offset vector is built.
        /// </summary>
        public virtual void CenterSprites()
        {
            Vector3 halfIsoObjSize = isoObject.sizeXY * 0.5f;
            Vector3 center0 = IsoTools.IsoWorld.Instance.IsoToScreen(isoObject.position + new Vector3(halfIsoObjSize.x, halfIsoObjSize.y));
            foreach (var stateOfIsoT in stateList)
            {
                stateOfIsoT.view.transform.localScale = Vector3.one;
                stateOfIsoT.view.transform.position = center0;
            }
        }

        /// <summary>
        /// Builds a 2D polygon matching the outline of the IsoObject's box as drawn on screen. The
        /// collider and IsoObject are looked up on this GameObject when they are unassigned, and
        /// the collider is added if it is still missing. There is no such fallback for the
        /// IsoObject.
        /// </summary>
        public virtual void MakeCollider()
        {
            if (isoCollider == null)
            {
                isoCollider = GetComponent<PolygonCollider2D>();
            }

            if (isoCollider == null)
            {
                isoCollider = gameObject.AddComponent<PolygonCollider2D>();
            }

            if (isoObject == null)
            {
                isoObject = GetComponent<IsoObject>();
            }

            IsoWorld isoWorld = isoObject.isoWorld;
            Vector3 isoObjectSize = isoObject.size;
            // Six corners of the iso box, projected relative to the iso origin and listed in order
            // around the silhouette, form a single path.
            Vector2[] isoObjectPoints = new Vector2[]
            {
                isoWorld.IsoToScreen(Vector3.zero), isoWorld.IsoToScreen(IsoUtils.Vec3FromY(isoObjectSize.y)),
                isoWorld.IsoToScreen(IsoUtils.Vec3FromYZ(isoObjectSize.y, isoObjectSize.z)),
                isoWorld.IsoToScreen(isoObjectSize), isoWorld.IsoToScreen(IsoUtils.Vec3FromXZ(isoObjectSize.x, isoObjectSize.z)),
                isoWorld.IsoToScreen(IsoUtils.Vec3FromX(isoObjectSize.x))
            };
            isoCollider.SetPath(0, isoObjectPoints);
        }

        /// <summary>
        /// Shows the state named stateName without committing it. Names that match no state are
        /// ignored.
        /// </summary>
        public override void ShowPreview(string stateName)
        {
            foreach (StateOfISO stateOfIsoT in StateList)
            {
                if (stateOfIsoT.name != stateName)
                {
                    continue;
                }
                // On the first preview, choosing the current state only records it as the preview,
                // and the check below then returns without animating.
                if (previewState == null && (stateOfIsoT == CurrentState))
                {
                    previewState = stateOfIsoT;
                }

                if (stateOfIsoT == previewState)
                {
                    return;
                }
                // The animation starts from the previous preview, or from the committed state if
                // nothing was previewed. The first-customize animation is used when that starting
                // state is not selectable by the player.
                StateOfISO prevState = previewState != null ? previewState : CurrentState;
                previewState = stateOfIsoT;
                EnableState(previewState);
                ShowCustomizeAnim(previewState, prevState, !prevState.isSelectableByPlayer);
                return;
            }
        }

        /// <summary>
        /// Records which state is to be built. A non-negative index stamps the start time with now
        /// and a negative one clears it. Nothing is shown until ShowBuildingView is called.
        /// </summary>
        public override void SetBuildState(int buildStateInd)
        {
            buildState = buildStateInd;
            if (buildState >= 0)
            {
                buildStartTimeStamp = TimeUtils.GetUnixTimeStamp();
            }
            else
            {
                buildStartTimeStamp = -1;
            }
        }

        /// <summary>
        /// Starts showing the build of buildState. An out-of-range index is logged and cleared.
        /// overrideDuration values of 0 or less mean the state's own buildSeconds is used, and
        /// fromInit is passed on to the building object.
        /// </summary>
        public override void ShowBuildingView(bool fromInit, float overrideDuration, Action<AbstractIsoStaticObject> onBuildStarted)
        {
            if (buildState < 0 || buildState >= StateList.Count)
            {
                DebugConsole.Log("Wrong buildState, obj = " + Name + " buildState = " + buildState);
                buildState = -1;
                return;
            }

            StateOfISO currentState = CurrentState;
            StateOfISO buildingState = StateList[buildState];

            // Running tweens on both the current and the target view are cancelled so they cannot
            // fight the build transition.
            if (buildingState != null && buildingState.view != null && buildingState.view.IsTweening)
            {
                buildingState.view.CancelTweens();
            }

            if (currentState != null && currentState.view != null && currentState.view.IsTweening)
            {
                currentState.view.CancelTweens();
            }


            // Targets of type buildingObject load a construction object asynchronously. Every
            // other type switches state at once and reports the start synchronously.
            if (buildingState.buildingType == IsoBuildingObjectFactory.BuildType.buildingObject)
            {
                StartCoroutine(BuildByObject(fromInit, onBuildStarted));
            }
            else
            {
                ShowStateSwitch(overrideDuration);

                onBuildStarted?.Invoke(this);
            }
        }

        /// <summary>
        /// Asks the scene's IsoBuildingObjectFactory for a construction object for the build
        /// state's name. If there is no factory, the factory yields nothing, or the result is not
        /// an IsoStaticBuildingObject, it falls back to ShowStateSwitch with the default duration,
        /// so the state still changes. onBuildStarted is invoked on every path.
        /// </summary>
        private IEnumerator BuildByObject (bool fromInit, Action<AbstractIsoStaticObject> onBuildStarted)
        {
            // The loading flag is cleared on every path once loading ends.
            isBuildingObjectLoading = true;

            IsoBuildingObjectFactory factory = SceneComponentProvider.GetComponent(typeof(IsoBuildingObjectFactory)) as IsoBuildingObjectFactory;
            if(factory == null)
            {
                isBuildingObjectLoading = false;
                ShowStateSwitch(-1f);
                onBuildStarted?.Invoke(this);
                yield break;
            }

            // The factory's result is read from cd.result once its coroutine has finished.
            CoroutineWithData cd = new CoroutineWithData(this, factory.GetIsoBuildingObject(this, StateList[buildState].name));
            yield return cd.coroutine;

            if (cd.result == null)
            {
                isBuildingObjectLoading = false;
                ShowStateSwitch(-1f);
                onBuildStarted?.Invoke(this);
                yield break;
            }

            buildingObject = cd.result as IsoStaticBuildingObject;
            isBuildingObjectLoading = false;

            // buildState is checked again because it can change during the wait. SetState, for
            // one, resets it to -1.
            if (buildingObject != null && buildState >= 0 && buildState < StateList.Count)
            {
                if (isoObject != null)
                {
                    isoObject.enabled = true;
                }

                // Build time is rounded to whole units before StartBuilding; 12.6 becomes 13. The
                // saved start time and the state's rush cost are passed along with it.
                int buildTime = Mathf.RoundToInt(StateList[buildState].buildSeconds);
                buildingObject.StartBuilding(this, buildStartTimeStamp, buildTime, StateList[buildState].rushCost, fromInit);

                onBuildStarted?.Invoke(this);
            }
            else
            {
                ShowStateSwitch(-1f);
                onBuildStarted?.Invoke(this);
            }
        }

        /// <summary>
        /// Commits buildState through SetState and plays the appear animation named by that state's
        /// buildingType.
        /// </summary>
        private void ShowStateSwitch(float overrideDuration)
        {
            if (buildState < 0 || buildState >= StateList.Count)
            {
                Debug.LogError("Attempt to build with state = " + buildState + " for object " + Name);
                return;
            }

            // The current state is captured before SetState so the animation can transition out of
            // it.
            StateOfISO currentState = CurrentState;
            StateOfISO buildingState = StateList[buildState];
            // For example, overrideDuration -1 with buildSeconds 3 gives 3, and an override of 0.5
            // gives 0.5. Only the alpha and crossAlpha branches use this value.
            float duration = overrideDuration > 0f ? overrideDuration : buildingState.buildSeconds;

            // When the build target is already current, the state is committed without animation
            // and completion runs at once.
            if (buildingState == currentState)
            {
                SetState(buildState);
                buildState = -1;
                OnAppearAnimCompleted();
                return;
            }

            // SetState resets buildState to -1 itself, so each case reads StateList[buildState]
            // only before calling it.
            switch (StateList[buildState].buildingType)
            {
                // This type reaches here only when BuildByObject got no building object, so the
                // state is set without animation.
                case IsoBuildingObjectFactory.BuildType.buildingObject:
                    DebugConsole.Log("There is no building object for " + Name + " state " + StateList[buildState].name, LogType.Error, true);
                    SetState(buildState);
                    buildState = -1;
                    break;
                case IsoBuildingObjectFactory.BuildType.fall:
                    SetState(buildState);
                    // Skipped when the player was previewing this same state, because it is
                    // already on screen. Animators on the preview and the new state are switched
                    // off before the animation starts.
                    if (previewState == null || previewState != CurrentState)
                    {
                        if (previewState != null)
                        {
                            SetActiveChildreAnimator(previewState, false);
                        }
                        SetActiveChildreAnimator(CurrentState, false);
                        CoroutineRunner.Instance.RunCoroutine(ShowFallAppearAnim(CurrentState, currentState));
                    }
                    buildState = -1;
                    break;
                case IsoBuildingObjectFactory.BuildType.alpha:
                    SetState(buildState);
                    if (previewState == null || previewState != CurrentState)
                    {
                        if (previewState != null)
                        {
                            SetActiveChildreAnimator(previewState, false);
                        }
                        SetActiveChildreAnimator(CurrentState, false);
                        CoroutineRunner.Instance.RunCoroutine(ShowAlphaAppearAnim(CurrentState, currentState, duration));
                    }
                    buildState = -1;
                    break;
                case IsoBuildingObjectFactory.BuildType.crossAlpha:
                    SetState(buildState);
                    if (previewState == null || previewState != CurrentState)
                    {
                        if (previewState != null)
                        {
                            SetActiveChildreAnimator(previewState, false);
                        }
                        SetActiveChildreAnimator(CurrentState, false);
                        CoroutineRunner.Instance.RunCoroutine(ShowCrossAlphaAppearAnim(CurrentState, currentState, duration));
                    }
                    buildState = -1;
                    break;
                case IsoBuildingObjectFactory.BuildType.crossRiseAlpha:
                    SetState(buildState);
                    if (previewState == null || previewState != CurrentState)
                    {
                        if (previewState != null)
                        {
                            SetActiveChildreAnimator(previewState, false);
                        }
                        SetActiveChildreAnimator(CurrentState, false);
                        CoroutineRunner.Instance.RunCoroutine(ShowRiseAlphaAppearAnim(CurrentState, currentState));
                    }
                    buildState = -1;
                    break;
                // The Spine branch leaves animators alone; ShowSpineAppearAnim hides the state's
                // sprite itself.
                case IsoBuildingObjectFactory.BuildType.SpineAnim:
                    SetState(buildState);
                    if (previewState == null || previewState != CurrentState)
                    {
                        CoroutineRunner.Instance.RunCoroutine(ShowSpineAppearAnim(CurrentState, currentState));
                    }
                    buildState = -1;
                    break;
                default:
                    SetState(buildState);
                    buildState = -1;
                    break;
            }

        }

        /// <summary>
        /// Restores this object from IsoModelUserData after the base init. Names take priority over
        /// indices for the current, bought and build states. Reading a legacy index that is not the
        /// default sets needRequestSaving: a current index above 0, any bought index, or a build
        /// index of 0 or more. The object and all its composite parents are then queued for saving,
        /// so GetSaveData writes the data in name form.
        /// </summary>
        public override void Init(IsoModel model)
        {
            base.Init(model);
            IsoModelUserData d = model.UserData as IsoModelUserData;
            var stList = StateList;

            // The migration runs before any field of d is read, so the migrated values are the
            // ones applied.
            TmpIsoMigrationManager.TryApplyIsoMigration(this, d);

            bool needRequestSaving = false;

            string stName = d.StateName;
            if (!string.IsNullOrEmpty(stName))
            {
                if(!SetStateByName(stName))
                {
                    DebugConsole.Log("Failed to set state, object: " + Name + " stateName: " + stName);
                }
            }
            else
            {
                int stInd = d.StateInd;
                if (!SetStateByInd(stInd))
                {
                    DebugConsole.Log("Failed to set state, object: " + Name + " stateInd: " + d.StateInd);
                }

                if (stInd > 0)
                {
                    needRequestSaving = true;
                }
            }

            string[] boughtSateNames = d.BoughtStateNames;

            if (boughtSateNames != null)
            {
                for (int i = 0; i < boughtSateNames.Length; i++)
                {
                    int stateInd = IndexOfState(boughtSateNames[i]);
                    if (stateInd < 0)
                    {
                        DebugConsole.Log("Unknown bought state name, object: " + Name + " stateName: " + boughtSateNames[i]);
                    }
                    else
                    {
                        stList[stateInd].alreadyBought = true;
                    }
                }
            }
            else
            {
                var boughtSateInds = d.BoughtStateInds;

                for (int i = 0; i < boughtSateInds.Length; i++)
                {
                    if (boughtSateInds[i] < 0 || boughtSateInds[i] >= stList.Count)
                    {
                        DebugConsole.Log("Bought state index is out of range, object: " + Name + " stateInd: " + boughtSateInds[i]);
                    }
                    else
                    {
                        stList[boughtSateInds[i]].alreadyBought = true;
                    }
                }
                if (boughtSateInds.Length > 0)
                {
                    needRequestSaving = true;
                }
            }


            buildStartTimeStamp = d.BuildStartedAt;

            buildState = 0;
            string buildStName = d.BuildStateName;
            if (!string.IsNullOrEmpty(buildStName))
            {
                int stateInd = IndexOfState(buildStName);
                // An unknown name leaves buildState negative, so no build is resumed below.
                if (stateInd < 0)
                {
                    DebugConsole.Log("Unknown build state name, object: " + Name + " stateName: " + buildStName);
                }
                buildState = stateInd;
            }
            else
            {
                buildState = d.BuildStateInd;
                if (buildState > -1)
                {
                    needRequestSaving = true;
                }
            }

            // A saved build whose target is already the current state counts as finished and is
            // dropped. Otherwise the build view is restored with fromInit set and no callback.
            if (buildState >= 0)
            {
                if (buildState != currentStateInd)
                {
                    ShowBuildingView(true, -1, null);
                }
                else
                {
                    buildState = -1;
                }
            }

            if (needRequestSaving)
            {
                IsoSaveManager inst = IsoSaveManager.Instance;
                inst.RequestObjectSaving(this, true);
                CompositeIsoStaticObject parent = compositeParent;
                // Each composite ancestor is saved as well, walking up until compositeParent is
                // null.
                while (parent != null)
                {
                    inst.RequestObjectSaving(parent, true);
                    parent = parent.compositeParent;
                }

            }
        }

        /// <summary>
        /// Extends the base save data. stName is written only when the state index is above 0, so
        /// state 0 is stored by leaving it out. stNameBought lists the name of each bought state.
        /// buildStartedAt is written as a string when it is not negative, and buildStName when a
        /// build is pending. For example, current index 2 with states 0 and 2 bought and no build
        /// gives stName plus a two-name stNameBought.
        /// </summary>
        public override JSONNode GetSaveData()
        {
            JSONNode saveData = base.GetSaveData();

            if (CurrentStateInd > 0)
            {
                saveData.Add("stName", CurrentState.name);
            }

            JSONArray boughtStates = new JSONArray();

            var stList = StateList;
            for (int i = 0; i < stList.Count; i++)
            {
                if (stList[i].alreadyBought)
                {
                    boughtStates.Add(stList[i].name);
                }
            }

            if (boughtStates.Count > 0)
            {
                saveData.Add("stNameBought", boughtStates);
            }

            if (buildStartTimeStamp >= 0)
            {
                saveData.Add("buildStartedAt", buildStartTimeStamp.ToString());
            }

            if (buildState >= 0)
            {
                saveData.Add("buildStName", stList[buildState].name);
            }

            return saveData;
        }

        /// <summary>
        /// Notifies the field controller whenever the current index differs from buildState.
        /// </summary>
        public void OnBuildCompleted()
        {
            if (CurrentStateInd != buildState)
            {
                IsoFieldController.OnIsoStaticBuildingCompleted(this);
            }
        }

        /// <summary>
        /// A start time of 0 is what GetSaveData stores afterwards. Only a building object that is
        /// still building is asked to rush.
        /// </summary>
        public override void RushBuilding()
        {
            buildStartTimeStamp = 0;
            if (buildingObject != null && buildingObject.IsBuilding)
            {
                buildingObject.Rush();
            }
        }

        /// <summary>
        /// Logs and returns when there is no building object or it is no longer building.
        /// </summary>
        public override void ShowRushPopup()
        {
            if (buildingObject == null ||!buildingObject.IsBuilding)
            {
                Debug.LogError(Name + " is not building, cant show rush popup for it");
                return;
            }
            
            buildingObject.ShowRushPopup();
        }

        /// <summary>
        /// Locks unloading while customizing and loads every selectable state so previews can
        /// switch without waiting. Dependent objects are hidden when hideOthersOnCustomize is set.
        /// StopCustomize undoes this.
        /// </summary>
        public override void StartCustomize()
        {
            isCustomizing = true;
            UnloadingLocked = true;
            LoadAllSelectableStates();
            if (hideOthersOnCustomize)
                HideDependsObjects();
        }

        /// <summary>
        /// Re-enables the committed state. If no build is pending and a preview was shown, it
        /// animates from the preview back to the current state. It also animates when the two are
        /// the same but the state defines a finish-customize animation.
        /// </summary>
        public override void StopCustomize()
        {
            EnableState(CurrentState);

            if (BuildingStateInd == -1 && previewState != null)
            {
                if (previewState != CurrentState || CurrentState.finishCustomizeType != IsoBuildingObjectFactory.BuildType.unknown)
                {
                    ShowCustomizeAnim(CurrentState, previewState, false, true);
                }
            }

            // Cleared only after ShowCustomizeAnim. When that call's default branch finishes
            // synchronously, OnAppearAnimCompleted sees isCustomizing still true and skips
            // OnCustomizeCompleted, so the check below runs it once.
            isCustomizing = false;
            previewState = null;
            if (!isAppearAnimPlaying)
            {
                OnCustomizeCompleted();
            }
        }

        public override void OnHold()
        {
            ObjectClicker.Instance.OnHoldIsoStatic(this);
        }

        /// <summary>
        /// Opens the image selection UI for the top parent's name with no flags.
        /// </summary>
        public void ShowImageSelectUI()
        {
            ImageSelectUI.instance.Show(TopParent.Name, ImageSelectUI.ImageSelectionFlags.none);
        }

        /// <summary>
        /// Describes, as a user-data modification, this object after buying stateName, without
        /// changing the object itself. Starting from the current save data, it records stateName
        /// either as the pending build, with now as the start time, or as the current state. The
        /// name is added to the bought list unless it is already there. The result is a one-element
        /// list.
        /// </summary>
        public override List<UDModification> GetStateModifications(string stateName, bool isBuilding)
        {
            var saveData = GetSaveData();

            if (isBuilding)
            {
                saveData.Add("buildStName", stateName);
                saveData.Add("buildStartedAt", TimeUtils.GetUnixTimeStamp().ToString());
            }
            else
            {
                saveData.Add("stName", stateName);
            }

            JSONArray boughtStatesArray = null;
            if (saveData.ContainsKey("stNameBought"))
            {
                boughtStatesArray = saveData["stNameBought"].AsArray;
            }
            else
            {
                boughtStatesArray = new JSONArray();
            }

            bool stateAlreadyIsBought = false;
            // Matching is by exact name, so a state is never listed twice in stNameBought.
            for (int i = 0; i < boughtStatesArray.Count; i++)
            {
                if (boughtStatesArray[i].Value == stateName)
                {
                    stateAlreadyIsBought = true;
                    break;
                }
            }
            if (!stateAlreadyIsBought)
            {
                boughtStatesArray.Add(stateName);
            }

            saveData.Add("stNameBought", boughtStatesArray);

            List<UDModification> md = new List<UDModification>();

            md.Add(((IsoModelUserData)Model.UserData).CreateModification(saveData.ToString()));

            return md;
        }

        /// <summary>
        /// Commits newStateInd. Outside customizing it hides the previous view and, if enable is
        /// set, shows the new one. On every call it marks the new state bought, clears the pending
        /// build and start time, completes and releases any building object with the previous
        /// state, and raises the state-changed event. It returns true on every path, and an
        /// out-of-range index throws at the list access.
        /// </summary>
        protected override bool SetState(int newStateInd, bool enable = true)
        {
            StateOfISO prevState = CurrentStateSilent;
            StateOfISO curState = StateList[newStateInd];
            if (!isCustomizing)
            {
                DisableState(prevState);

                if (enable)
                {
                    EnableState(curState);
                }
            }
            curState.alreadyBought = true;
            currentStateInd = newStateInd;

            buildState = -1;
            buildStartTimeStamp = -1;
            if (buildingObject != null)
            {
                buildingObject.CompleteBuilding(prevState);
                buildingObject = null;
            }

            // Assets of the previous state are unloaded only outside customizing and only when the
            // state really changed. While customizing, they stay loaded for further previews.
            if (!isCustomizing && prevState != curState)
            {
                prevState.Unload();
            }

            SendOnStateChangedEvent(prevState);
            
            return true;
        }

        /// <summary>
        /// Plays the transition from prevState to state. The type and duration come from the
        /// state's customize settings, or from its first-customize settings when firstCustomize is
        /// set. While hidden, tweens are cancelled and animators paused, but no animation plays and
        /// completion is not called.
        /// </summary>
        protected void ShowCustomizeAnim(StateOfISO state, StateOfISO prevState, bool firstCustomize, bool finishCustomize = false)
        {

            if (state != null && state.view != null && state.view.IsTweening)
            {
                state.view.CancelTweens();
            }

            if (prevState != null && prevState.view != null && prevState.view.IsTweening)
            {
                prevState.view.CancelTweens();
            }
            if (previewState != null)
            {
                SetActiveChildreAnimator(prevState, false);
            }

            SetActiveChildreAnimator(state, false);
            if (hidden > 0)
            {
                return;
            }

            IsoBuildingObjectFactory.BuildType selectedType = firstCustomize ? state.firstCustomizeType : state.customizeType;
            float selectedDuration = firstCustomize ? state.firstCustomizeDuration : state.customizeDuration;

            // A finish type other than unknown overrides both choices when finishCustomize is set.
            // For example, finish type alpha with duration 0.4 plays alpha for 0.4 whatever
            // firstCustomize says.
            selectedType = finishCustomize && state.finishCustomizeType != IsoBuildingObjectFactory.BuildType.unknown ? state.finishCustomizeType : selectedType;
            selectedDuration = finishCustomize && state.finishCustomizeType != IsoBuildingObjectFactory.BuildType.unknown ? state.finishCustomizeDuration : selectedDuration;

            switch (selectedType)
            {
                case IsoBuildingObjectFactory.BuildType.buildingObject:
                    DebugConsole.Log("IMPLEMENT ME", LogType.Error, true);
                    CoroutineRunner.Instance.RunCoroutine(ShowFallAppearAnim(state, prevState));
                    break;
                case IsoBuildingObjectFactory.BuildType.fall:
                    CoroutineRunner.Instance.RunCoroutine(ShowFallAppearAnim(state, prevState));
                    break;
                case IsoBuildingObjectFactory.BuildType.alpha:
                    CoroutineRunner.Instance.RunCoroutine(ShowAlphaAppearAnim(state, prevState, selectedDuration));
                    break;
                case IsoBuildingObjectFactory.BuildType.crossAlpha:
                    CoroutineRunner.Instance.RunCoroutine(ShowCrossAlphaAppearAnim(state, prevState, selectedDuration));
                    break;
                case IsoBuildingObjectFactory.BuildType.crossRiseAlpha:
                    CoroutineRunner.Instance.RunCoroutine(ShowRiseAlphaAppearAnim(state, prevState));
                    break;
                case IsoBuildingObjectFactory.BuildType.SpineAnim:
                    CoroutineRunner.Instance.RunCoroutine(ShowSpineAppearAnim(state, prevState));
                    break;
                // Types without an animation hide the previous view and complete at once.
                default:
                    DisableState(prevState);
                    OnAppearAnimCompleted();
                    break;
            }
        }

        /// <summary>
        /// Loads the state's assets under this transform, then makes its sprite active and fully
        /// opaque. A state with no sprite renderer yet is only loaded.
        /// </summary>
        protected void EnableState(StateOfISO state)
        {
            state.Load(transform);

            if (state == null || state.spriteRenderer == null)
            {
                return;
            }

            state.spriteRenderer.gameObject.SetActive(true);
            Color color = state.spriteRenderer.color;
            state.spriteRenderer.color = new Color(color.r, color.g, color.b, 1f);
            state.view.SetAlpha(1f);
            // A zero custom size means the current footprint is kept. Otherwise the object's tiles
            // are freed before it is resized and moved, and it is placed again afterwards, so the
            // field's occupancy matches the new footprint.
            if (state.customIsoObjectSize != Vector3.zero)
            {
                BaseIsoFieldObject.isoFieldController.FreeTilesFromIsoObject(isoObject);
                isoObject.size = state.customIsoObjectSize;
                isoObject.position = state.customIsoObjectPosition;
                BaseIsoFieldObject.isoFieldController.PlaceIsoObject(isoObject);
            }

            if (isoObject != null)
            {
                isoObject.enabled = state.isDrawing;
            }
        }

        /// <summary>
        /// Only deactivates the sprite's GameObject; the state's loaded assets stay in memory.
        /// </summary>
        protected void DisableState(StateOfISO state)
        {
            if (state.spriteRenderer != null)
            {
                state.spriteRenderer.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Gives every state its own SpriteRenderer. A state whose renderer is missing, or already
        /// used by an earlier state, gets a copy of the last loaded state's renderer. Until a
        /// loaded state has been seen, state 0's renderer is copied. The copy is parented here at
        /// the same local position.
        /// </summary>
        protected virtual void InstantiateRenderers()
        {
            int lastLoadedStateInd = 0;
            HashSet<SpriteRenderer> hashSet = new HashSet<SpriteRenderer>();

            for (int i = 0; i < StateList.Count; i++)
            {
                if (stateList[i].spriteRenderer == null || hashSet.Contains(StateList[i].spriteRenderer))
                {
                    // The state's prefab path is cleared, and the copy's GameObject takes the
                    // state's name. The state's name then gets its index appended, so a state
                    // named roof at index 3 becomes roof3.
                    stateList[i].statePrefabPath = string.Empty;
                    stateList[i].spriteRenderer = Instantiate(stateList[lastLoadedStateInd].spriteRenderer);
                    stateList[i].spriteRenderer.transform.parent = transform;
                    stateList[i].spriteRenderer.transform.localPosition =
                        stateList[lastLoadedStateInd].spriteRenderer.transform.localPosition;
                    stateList[i].spriteRenderer.gameObject.name = stateList[i].name;
                    stateList[i].name = StateList[i].name + i;
                }
                else if (stateList[i].isLoaded)
                {
                    lastLoadedStateInd = i;
                }

                // Each renderer is recorded after its state is handled, so a later state sharing
                // it is detected as a duplicate.
                hashSet.Add(stateList[i].spriteRenderer);
            }
        }

        /// <summary>
        /// Waits for the state's sprite to load, then drops the new view from
        /// startPositionVerticalOffset above its rest position while fading it in and the previous
        /// view out. After the fade, a squash to 1.05 by 0.95 plays and then snaps back to scale 1.
        /// </summary>
        private IEnumerator ShowFallAppearAnim(StateOfISO state, StateOfISO prevState)
        {
            state.Load(transform);

            while (state.spriteRenderer == null)
                yield return null;

            PlayFallAppearAnimAudio();

            // The rest position is read from the sprite renderer's transform, while the tweens
            // move the view's GameObject.
            Vector3 to = state.spriteRenderer.transform.localPosition;
            Color c = state.view.GetColor();
            GameObject go = state.view.gameObject;
            AnimationCurve positionEase = ImageSelectUI.instance.isoStateEase;
            AnimationCurve scaleEase = ImageSelectUI.instance.isoStateScaleEase;

            // Both views are enabled so the cross-fade can show them together.
            EnableState(prevState);
            EnableState(state);

            if (isoObject != null && !isoObject.enabled)
            {
                isoObject.enabled = true;
            }

            isAppearAnimPlaying = true;
            Vector3 fr = new Vector3(to.x, to.y + ImageSelectUI.instance.startPositionVerticalOffset, to.z);
            go.transform.localPosition = fr;
            go.transform.localScale = Vector3.one;
            // Alpha 0 is applied to the state and its active child sprites before the fade-in, so
            // the new view does not appear at full opacity first.
            c.a = 0;
            state.SetColor(c);
            SetChildrenColor(go, c);
            state.view.TweenAlpha(0, 1, ImageSelectUI.instance.alphaTime, null,  ImageSelectUI.instance.alphaAppearCurve);
            prevState.view.TweenAlpha(1, 0, ImageSelectUI.instance.alphaTime, null, ImageSelectUI.instance.alphaAppearCurve);
            LeanTween.scale(go, new Vector3(1.05f, 0.95f, 1f), ImageSelectUI.instance.scaleTime)
                .setDelay(ImageSelectUI.instance.alphaTime).setEase(scaleEase).setOnComplete(delegate()
                {
                    go.transform.localScale = Vector3.one;
                });
            state.view.TweenLocalY(to.y, ImageSelectUI.instance.tweenTime, delegate()
            {
                go.transform.localPosition = to;
            }, positionEase);

            // Completion fires after the longer of the fade plus squash and the drop, with a tiny
            // margin. For example, alphaTime 0.3, scaleTime 0.2 and tweenTime 0.4 give 0.5001.
            LeanTween.delayedCall(go, Mathf.Max(ImageSelectUI.instance.alphaTime + ImageSelectUI.instance.scaleTime,
                                                 ImageSelectUI.instance.tweenTime) + 0.0001f,
                                 OnAppearAnimCompleted);
        }

        private void PlayFallAppearAnimAudio()
        {
            AudioManager.Instance.SoundController.Play("IsoObjectFall");
        }

        private void PlayAlphaAppearAnimAudio()
        {
            AudioManager.Instance.SoundController.Play("IsoObjectAlpha");
        }

        /// <summary>
        /// Waits for both sprites, shows both, and fades the new one in over duration, or over
        /// alphaAppearDuration when duration is 0 or less. The previous sprite stays opaque during
        /// the fade and is hidden when it ends.
        /// </summary>
        private IEnumerator ShowAlphaAppearAnim(StateOfISO state, StateOfISO prevState, float duration)
        {
            state.Load(transform);
            prevState.Load(transform);

            while (state.spriteRenderer == null || prevState.spriteRenderer == null)
                yield return null;

            GameObject go = state.spriteRenderer.gameObject;
            isAppearAnimPlaying = true;
            EnableState(state);
            EnableState(prevState);

            if (isoObject != null && !isoObject.enabled)
            {
                isoObject.enabled = true;
            }

            if (prevState != null)
            {
                // The previous sprite's z is nudged so the two sprites are not at equal depth
                // during the fade, and it is set back to 0 in the completion callback.
                Vector3 oldSpritePosition = prevState.spriteRenderer.transform.localPosition;
                oldSpritePosition.z = 0.00001f;
                prevState.spriteRenderer.transform.localPosition = oldSpritePosition;
            }
            state.view.TweenAlpha(0f, 1f, duration > 0f ? duration : ImageSelectUI.instance.alphaAppearDuration, delegate ()
            {
                if (prevState != null && prevState.view != null)
                {
                    Vector3 oldSpritePosition = prevState.view.transform.localPosition;
                    oldSpritePosition.z = 0f;
                    prevState.spriteRenderer.transform.localPosition = oldSpritePosition;
                }
                DisableState(prevState);
                OnAppearAnimCompleted();
            }, ImageSelectUI.instance.alphaAppearCurve);
        }

        /// <summary>
        /// Like ShowAlphaAppearAnim, except the previous view fades out over the same duration
        /// while the new one fades in.
        /// </summary>
        private IEnumerator ShowCrossAlphaAppearAnim(StateOfISO state, StateOfISO prevState, float duration)
        {
            state.Load(transform);
            prevState.Load(transform);

            while (state.spriteRenderer == null || prevState.spriteRenderer == null)
                yield return null;

            GameObject go = state.spriteRenderer.gameObject;
            isAppearAnimPlaying = true;
            EnableState(state);
            EnableState(prevState);

            if (isoObject != null && !isoObject.enabled)
            {
                isoObject.enabled = true;
            }

            if (prevState != null)
            {
                // A different z offset is used here, applied to the view rather than the sprite,
                // and it is restored to 0 when the fade ends.
                Vector3 oldSpritePosition = prevState.view.transform.localPosition;
                oldSpritePosition.z = -0.001f;
                prevState.view.transform.localPosition = oldSpritePosition;
            }
            prevState.view.TweenAlpha(1f, 0f, duration > 0f ? duration : ImageSelectUI.instance.alphaAppearDuration, null, ImageSelectUI.instance.alphaAppearCurve);
            state.view.TweenAlpha(0f, 1f, duration > 0f ? duration : ImageSelectUI.instance.alphaAppearDuration, delegate ()
            {
                if (prevState != null && prevState.view != null)
                {
                    Vector3 oldSpritePosition = prevState.view.transform.localPosition;
                    oldSpritePosition.z = 0f;
                    prevState.view.transform.localPosition = oldSpritePosition;
                }
                DisableState(prevState);
                OnAppearAnimCompleted();
            }, ImageSelectUI.instance.alphaAppearCurve);
        }

        /// <summary>
        /// Ignores a null state or a state without a view.
        /// </summary>
        private void SetActiveChildreAnimator(StateOfISO state, bool value)
        {
            if (state != null && state.view != null)
            {
                state.view.EnableAnimators(value);
            }
        }

        /// <summary>
        /// Recolors every active SpriteRenderer on go and its children; inactive children are not
        /// included.
        /// </summary>
        private void SetChildrenColor(GameObject go, Color newColor)
        {
            Component[] childSprites = go.GetComponentsInChildren(typeof(SpriteRenderer));
            foreach (Component childSprite in childSprites)
                (childSprite as SpriteRenderer).color = newColor;
        }

        /// <summary>
        /// Lifts the previous view by startPositionVerticalOffset while it fades out and the new
        /// one fades in over alphaAppearDuration. The previous sprite is put back at its starting
        /// position when the lift ends.
        /// </summary>
        private IEnumerator ShowRiseAlphaAppearAnim(StateOfISO state, StateOfISO prevState)
        {
            state.Load(transform);
            prevState.Load(transform);
            while (state.spriteRenderer == null || prevState.spriteRenderer == null)
                yield return null;

            Vector3 prevFrom = prevState.spriteRenderer.transform.localPosition;
            Vector3 prevTo = prevFrom + new Vector3(0, ImageSelectUI.instance.startPositionVerticalOffset);
            AnimationCurve positionEase = ImageSelectUI.instance.isoStateEase;
            GameObject prevGo = prevState.spriteRenderer.gameObject;
            GameObject curGo = state.spriteRenderer.gameObject;

            if (isoObject != null && !isoObject.enabled)
            {
                isoObject.enabled = true;
            }

            isAppearAnimPlaying = true;
            LeanTween.moveLocalY(prevGo, prevTo.y, ImageSelectUI.instance.tweenTime).setEase(positionEase)
                .setOnComplete(delegate ()
                {
                    prevGo.transform.localPosition = prevFrom;
                });
            curGo.transform.localScale = Vector3.one;
            prevGo.transform.localScale = Vector3.one;
            Color ccur = state.spriteRenderer.color;
            Color cprev = state.spriteRenderer.color;
            cprev.a = 1;
            ccur.a = 0;
            state.view.SetColor(ccur);
            prevState.view.SetColor(cprev);
            state.view.TweenAlpha(0, 1, ImageSelectUI.instance.alphaAppearDuration, null, ImageSelectUI.instance.alphaAppearCurve);
            prevState.view.TweenAlpha(1, 0, ImageSelectUI.instance.alphaAppearDuration, null,
                                       ImageSelectUI.instance.alphaAppearCurve);

            // Uses the same completion delay as the fall animation. The previous state is hidden
            // after completion has run.
            LeanTween.delayedCall(curGo, Mathf.Max(ImageSelectUI.instance.alphaTime + ImageSelectUI.instance.scaleTime,
                ImageSelectUI.instance.tweenTime) + 0.00001f, delegate ()
            {
                OnAppearAnimCompleted();
                DisableState(prevState);
            });
        }

        /// <summary>
        /// Clears the animation flag. While a preview is set, it turns the current state's
        /// animators back on and takes the draw flag from the preview state; otherwise the draw
        /// flag comes from the current state. Outside customizing it also runs
        /// OnCustomizeCompleted, which is how a build animation finishes its cleanup.
        /// </summary>
        private void OnAppearAnimCompleted()
        {
            isAppearAnimPlaying = false;
            if (isoObject != null)
            {
                if (previewState != null)
                {
                    SetActiveChildreAnimator(CurrentState, true);
                    isoObject.enabled = previewState.isDrawing;
                }
                else
                {
                    isoObject.enabled = CurrentState.isDrawing;
                }
            }

            if (!isCustomizing)
            {
                OnCustomizeCompleted();
            }
        }

        /// <summary>
        /// Null entries in the list are skipped.
        /// </summary>
        private void DisableAllStates()
        {
            foreach (var state in stateList)
            {
                if (state != null)
                {
                    state.Disable();
                }
            }
        }

        /// <summary>
        /// Ends the customize lock. Unloading is allowed again before UnloadUselessStates runs, the
        /// draw flag follows the committed state, and any dependents hidden by StartCustomize are
        /// shown again.
        /// </summary>
        private void OnCustomizeCompleted()
        {
            UnloadingLocked = false;

            UnloadUselessStates();

            if (isoObject != null)
            {
                isoObject.enabled = CurrentState.isDrawing;
            }

            if (hideOthersOnCustomize)
                ShowDependsObjects();
        }

        /// <summary>
        /// Unloads the previous state at once and hides the new state's sprite, then plays a Spine
        /// animation in its place. When the Spine track completes, the state is shown, the Spine
        /// object is destroyed and completion runs.
        /// </summary>
        private IEnumerator ShowSpineAppearAnim(StateOfISO state, StateOfISO prevState)
        {
            state.Load(transform);

            while (state.spriteRenderer == null)
                yield return null;

            prevState.Unload();

            isAppearAnimPlaying = true;
            DisableState(state);

            SkeletonAnimation spineAnimAsset = SpineAnimationLoader.LoadAnimation(spineObjName);
            // The loaded asset is configured before Instantiate, so the copy starts with this
            // animation and with the skin named after the state.
            spineAnimAsset.AnimationName = spineAnimationName;
            spineAnimAsset.initialSkinName = state.name;

            // The Spine object is parented under buildingObjectPos when set, otherwise under this
            // transform.
            GameObject spine = UnityEngine.Object.Instantiate(spineAnimAsset.gameObject, buildingObjectPos != null ? buildingObjectPos : transform);
            SkeletonAnimation go = spine.GetComponent<SkeletonAnimation>();

            go.state.Complete += delegate (Spine.TrackEntry whatever) {
                EnableState(state);
                UnityEngine.Object.Destroy(go.gameObject);
                OnAppearAnimCompleted();
            };
        }

        /// <summary>
        /// True if the current state is loaded and its sprite is visible to any camera. Otherwise
        /// it compares distances in the camera's plane: the distance to cameraPos minus 1 must be
        /// below radius plus the state's stateRadius. For example, distance 10, radius 6 and
        /// stateRadius 4 give 9 &lt; 10, so the object counts as visible.
        /// </summary>
        public override bool isVisibleByMainCamera(Vector3 cameraPos, float radius)
        {
            Vector3 thisPos = transform.position;
            thisPos.z = cameraPos.z;

            if (stateList[currentStateInd].isLoaded && stateList[currentStateInd].spriteRenderer.isVisible)
            {
                return true;
            }

            if (Vector3.Magnitude(thisPos - cameraPos) - 1f < radius + CurrentStateSilent.stateRadius)
            {
                return true;
            }
            return false;
        }
    }
}
