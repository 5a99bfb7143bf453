/*
 * Models a character on the iso field that owns an animation rig, a movement driver and an action
 * runner. Init restores the saved position and active flag, then builds the main rig. SpawnNewRig
 * uses either a settings-based spawner or a bundle prefab (GetLoadedRig, LoadRigCoroutine), and
 * SpawnRigCoroutineCommon makes the new rig current and retires the old one. Action methods report
 * the end of their work through OnCompleteAction, even when they cannot run. Dialogue events
 * switch conversation mode and pass subtitles to the rig, and GetSaveData writes the view state
 * plus per-scene position and active flag. The fast-forward and force-complete flags are copied
 * into the driver.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.modules.utils.Json;
using Assets.Modules.utils;
using Assets.Modules.utils.singletone;
using Assets.Scripts.Lobby;
using AssetBundles;
using Lobby;
using PixelCrushers.DialogueSystem;
using SceneLoader;
using UnityEngine;
using UnityEngine.Serialization;

/// <summary>
/// A field object that never occupies tiles and cannot be clicked or held; it can be chosen for
/// idle behaviour only while its GameObject is active.
/// </summary>
public class IsoAlive : IsoFieldObject
{
    #region Params

    /// <summary>
    /// Animator integer parameter that the sadnessLevel setter writes to.
    /// </summary>
    public const string SADNESS_VARIABLE = "sadnessLevel";
    public const string CAFE_LOCATION_BUNDLE_NAME = "cafelocation";
    public const string HOUSE_LOCATION_BUNDLE_NAME = "houselocation";
    public const string DEFAULT_BUNDLE_NAME = "res";
    public const string RIGS_FOLDER = "Assets/_iso_common/CharacterRigs/";
    /// <summary>
    /// Short name of the main rig: Init looks it up in pathsToRigs when rigsSettings is empty, and
    /// EnableCharacter spawns it when mainRig is missing.
    /// </summary>
    public const string DEFAULT_RIG_NAME = "defaultRig";

    [Header("Rig params")]
    public PathAndBundleNamePair[] pathsToRigs;
    /// <summary>
    /// Settings-based rigs, matched by name in GetRigSettings; SpawnNewRig prefers a match here
    /// over pathsToRigs, and Init uses only the first entry as the main rig.
    /// </summary>
    public IsoAliveRigSettings[] rigsSettings;
    /// <summary>
    /// Parent for instantiated bundle rigs; every spawned rig is placed at this container's local
    /// origin.
    /// </summary>
    public Transform rigContainer;

    [FormerlySerializedAs("rotateableBody")] [SerializeField]
    public GameObject rotatableBody;

    public Transform posComp;
    public ShadowFollowComponent shadow;

    public BranchAnimatorsContainer branchAnimators;

    /// <summary>
    /// The rig that currently drives animation; it is either mainRig or a temporary one-shot rig.
    /// </summary>
    [NonSerialized] private IsoAliveRig _currentAnimRig;

    /// <summary>
    /// Raised through OnRigChanged each time currentAnimRig is given a different rig.
    /// </summary>
    public Action rigChanged;

    public IsoAliveRig currentAnimRig
    {
        get { return _currentAnimRig; }
        set
        {
            // Assigning the rig that is already current does not raise rigChanged.
            if (_currentAnimRig != value)
            {
                _currentAnimRig = value;
                OnRigChanged();
            }
        }
    }

    public float baseSpeed = 4f;
    public float runSpeed = 10f;
    public float turnDuration = 3f;
    public float rotationDelta = 45f;


    public float halfStepAnimDuration = 0.5f;

    public override bool OccupyTiles
    {
        get { return false; }
    }

    public bool IsCharacterEnabled
    {
        // The this != null check uses Unity's overloaded equality, so a destroyed component
        // reports disabled instead of throwing.
        get { return this != null && gameObject != null && gameObject.activeSelf; }
    }

    [Header("Idle params")] [SerializeField]
    public float idleDelayMin = 4;

    [SerializeField] public float idleDelayMax = 10;

    [SerializeField] public int idleSearchRadius = 15;


    /// <summary>
    /// Cache of rig prefabs loaded from bundles, keyed by shortName; these are prefabs, not spawned
    /// instances. LoadRigCoroutine fills it and UnloadAllOneShotRigs empties it.
    /// </summary>
    private Dictionary<string, IsoAliveRig> loadedRigs = new Dictionary<string, IsoAliveRig>();


    /// <summary>
    /// Set and cleared by dialogue events; every rig that is spawned or restored is put into
    /// conversation mode when this is true.
    /// </summary>
    protected bool inConversation;
    /// <summary>
    /// The persistent rig: while a one-shot rig plays it is deactivated, not destroyed, and
    /// RestoreDefaultRig or RestoreDefaultRigHard reactivate it.
    /// </summary>
    private IsoAliveRig mainRig;

    /// <summary>
    /// Copied into the driver; while isForceCompleting is set, DoActionMove jumps straight to the
    /// destination instead of walking.
    /// </summary>
    private bool isFastForward;
    private bool isForceCompleting;

    #endregion

    private IsoAliveDriver driver;
    private TileLight myTile;

    /// <summary>
    /// The last spoken dialogue line, kept so that a rig spawned later can still get its speaking
    /// flags from UpdateAnimControllerOnEntry.
    /// </summary>
    private Subtitle currentSubtitle;
    private int _sadnessLevel;

    public int sadnessLevel
    {
        get { return _sadnessLevel; }
        set
        {
            // The value is also pushed into the rig's SADNESS_VARIABLE animator integer, so
            // currentAnimRig must be set before this is assigned.
            _sadnessLevel = value;
            currentAnimRig.SetInteger(SADNESS_VARIABLE, value);
        }
    }

    public bool IsLoaded
    {
        get
        {
            // A disabled character counts as loaded even with no rig; an enabled one counts as
            // loaded only once mainRig has been set.
            if (!IsCharacterEnabled)
            {
                return true;
            }

            return mainRig != null;
        }
    }

    protected SceneLoaderManager LoaderManager
    {
        // Looked up through ComponentProvider on every access, so callers compare it with null
        // before using it.
        get { return ComponentProvider.GetProviderComponent(typeof(SceneLoaderManager)) as SceneLoaderManager; }
    }

    public override bool IsInteractableByClick
    {
        get { return false; }
    }

    public override bool IsInteractableByHold
    {
        get { return false; }
    }

    public override bool IsInteractableByIdle
    {
        get { return IsCharacterEnabled; }
    }

    protected IsoAliveActionRunner actionRunner;


    /// <summary>
    /// The driver gets this object's iso position, body and completion hook, so a route the driver
    /// finishes ends in OnCompleteAction.
    /// </summary>
    protected override void OnAwake()
    {
        base.OnAwake();

        actionRunner = new IsoAliveActionRunner(this);
        driver = new IsoAliveDriver();
        driver.isoObject = isoObject;
        driver.currentIsoAlive = this;
        driver.rotateableBody = rotatableBody;
        driver.CompleteAction += OnCompleteAction;
    }

    protected override void Start()
    {
        base.Start();
        // Snaps to the nearest tile only when more than 3 units away: at (10,10) with nearest tile
        // (12,13) the distance is about 3.61, so it moves; with tile (12,12) the distance is about
        // 2.83, so it stays.
        myTile = isoFieldController.FindNearestTile(isoObject.positionX, isoObject.positionY);
        if (myTile != null)
        {
            if ((myTile.IsoPositionXY - isoObject.positionXY).magnitude > 3f)
            {
                isoObject.positionXY = myTile.IsoPositionXY;
            }
        }
    }

    /// <summary>
    /// Searches again on each call instead of returning myTile, which is cached once at Start.
    /// </summary>
    public TileLight GetTile()
    {
        return isoFieldController.FindNearestTile(isoObject.positionX, isoObject.positionY);
    }

    public override void DoActionTeleportOnTile(int x, int y, float? directionAngle = null)
    {
        // The base teleport is always given a null angle; the requested facing is applied to
        // rotatableBody here instead.
        base.DoActionTeleportOnTile(x, y, null);
        if (directionAngle.HasValue)
        {
            rotatableBody.transform.localEulerAngles = new Vector3(0, directionAngle.Value, 0);
        }
    }

    public override void DoActionMove(int dstX, int dstY, string specialBool = null, float time = 4f,
        float? finalDirection = null)
    {
        // While force-completing, the move is not walked: the position jumps to the destination,
        // any final facing is applied, and completion is reported at once.
        if (isForceCompleting)
        {
            isoObject.positionXY = new Vector2(dstX, dstY);
            if (finalDirection.HasValue)
            {
                rotatableBody.transform.localEulerAngles = new Vector3(0, finalDirection.Value, 0);
            }

            OnCompleteAction();
            return;
        }

        GoAndTellMe(dstX, dstY, finalDirection, specialBool);
    }

    public override void DoActionAnimate(string triggerName)
    {
        // With no rig, the error is logged and completion is still reported, so the action counts
        // as finished.
        if (currentAnimRig == null)
        {
            Debug.LogError("No animator!");
            OnCompleteAction();
            return;
        }

        // The rig reports completion through OnCompleteAction when the triggered action finishes.
        currentAnimRig.SetActionTrigger(triggerName, OnCompleteAction, false);
    }

    public override void Show(bool showAnim = true)
    {
        // The base Show is called with true whatever showAnim is.
        base.Show(true);

        // Renderers are switched on only if the hidden count is zero or below after base.Show.
        if (hidden > 0)
        {
            return;
        }

        Renderer[] renderers = gameObject.GetComponentsInChildren<Renderer>(true);

        foreach (Renderer renderer in renderers)
        {
            renderer.enabled = true;
        }
    }

    public override void Hide()
    {
        base.Hide();

        if (gameObject == null)
        {
            return;
        }

        // Passing true includes inactive children, so a parked mainRig's renderers are switched
        // too.
        Renderer[] renderers = gameObject.GetComponentsInChildren<Renderer>(true);

        foreach (Renderer renderer in renderers)
        {
            renderer.enabled = false;
        }
    }

    public override JSONNode GetSaveData()
    {
        JSONNode root = null;
        // Starts from the model's existing JSON so that keys written elsewhere are kept; a new
        // object is created only when there is none.
        root = (Model.UserData as IsoModelUserData).Json;
        if (root == null)
        {
            root = new JSONClass();
        }

        string currentSceneName = GameSettingsModule.SceneGameSettings.Instance.CurrentSceneName;

        JSONNode currentSceneUserData = null;
        // In the Lobby the per-scene fields go straight into root; in any other scene they go into
        // a child named after the scene, which is created on its first save.
        if (GameSettingsModule.SceneGameSettings.Instance.CurrentScene == GameSettingsModule.GameScenes.Lobby)
        {
            currentSceneUserData = root;
        }
        else if (root.ContainsKey(currentSceneName))
        {
            currentSceneUserData = root[currentSceneName];
        }
        else
        {
            currentSceneUserData = new JSONClass();
            root[currentSceneName] = currentSceneUserData;
        }

        // vstate holds the name of the rig's last significant state and is removed when there is
        // none; with no rig at all, the existing value is left as it was.
        if (currentAnimRig != null)
        {
            if (currentAnimRig.lastSignificantState != null)
            {
                root["vstate"] = currentAnimRig.lastSignificantState.stateName;
            }
            else
            {
                root.Remove("vstate");
            }
        }

        FillSceneSpecificUserData(currentSceneUserData);

        return root;
    }

    public void DoActionSequence(IsoActionSequence actionSequence, Action<IsoAlive, IsoActionSequence> onStartCallback,
        Action<IsoAlive, IsoActionSequence> onCompleteCallback)
    {
        // Unless skipEnableCheck is set, a disabled character skips the sequence:
        // onCompleteCallback gets null instead of this, and onStartCallback is not called.
        if (!actionSequence.skipEnableCheck && !IsCharacterEnabled)
        {
            DebugConsole.Log("IsoAlive is not enabled\nIsoAlive name: " + actionSequence.performerName +
                             " | actionSequenceName: " + actionSequence.sequenceName);
            onCompleteCallback?.Invoke(null, actionSequence);
            return;
        }

        actionRunner.RunActionSequence(actionSequence, onStartCallback, onCompleteCallback);
    }

    public void RotateWithAnim(Vector3 targetEulerAngles, float rotateTime)
    {
        driver.RotateWithAnim(targetEulerAngles, rotateTime);
    }

    /// <summary>
    /// An instant action: it sets the bool and reports completion in the same call.
    /// </summary>
    public void SetAnimBool(string boolName, bool value)
    {
        currentAnimRig.animator.SetBool(boolName, value);
        OnCompleteAction();
    }

    public void GoAndTellMe(int dstX, int dstY, float? finalDirection, string specialBool)
    {
        // The driver is flushed before the new target, special bool and facing are set, and only
        // then is the route started.
        driver.Flush();
        driver.currentSpecialBool = specialBool;
        driver.currentTarget = isoFieldController.GetTile(dstX, dstY);

        // A missing finalDirection is stored in moveTargetAngle as NaN.
        driver.moveTargetAngle = !finalDirection.HasValue ? float.NaN : finalDirection.Value;
        driver.StartRoute(null);
    }

    public virtual void DoCrossFade(string stateName, float duration)
    {
        currentAnimRig.DoCrossfade(stateName, duration, OnCompleteAction);
    }

    /// <summary>
    /// Returns the current rig to base idle, waits for the end of the frame, then spawns the named
    /// rig; completion is reported when the swap finishes, or at once if the spawn fails.
    /// </summary>
    public void PlayOneShotRig(string oneShotRigName)
    {
        currentAnimRig.GoToBaseIdleSmooth(() =>
        {
            CoroutineRunner.Instance.WaitForEndOfFrameAndDo(() => { SpawnNewRig(oneShotRigName, OnCompleteAction); });
        });
    }

    public void StopOneShotRig(Action onComplete = null)
    {
        // The main rig cannot be stopped; onComplete and OnCompleteAction are both still called.
        if (currentAnimRig == mainRig)
        {
            DebugConsole.Log("cant stop main rig");
            onComplete?.Invoke();
            OnCompleteAction();
            return;
        }

        // After base idle and an end-of-frame wait, RestoreDefaultRig swaps mainRig back in and
        // then calls onComplete and OnCompleteAction.
        currentAnimRig.GoToBaseIdleSmooth(() => { CoroutineRunner.Instance.WaitForEndOfFrameAndDo(() => { RestoreDefaultRig(onComplete); }); });
    }

    public void MakeFastForward()
    {
        isFastForward = true;
        driver.isFastForward = true;
    }

    public void StopFastForward()
    {
        isFastForward = false;
        driver.isFastForward = false;
        if (currentAnimRig != null)
        {
            currentAnimRig.animator.SetBool("run", false);
        }
    }

    /// <summary>
    /// Stays in effect until StopForceCompletion, which OnConversationEnded also calls; while it
    /// lasts, moves finish instantly.
    /// </summary>
    public void ForceCompleteActions()
    {
        isForceCompleting = true;
        driver.isForceCompleting = true;
        driver.ForceComplete();
    }

    public void StopForceCompletion()
    {
        isForceCompleting = false;
        driver.isForceCompleting = false;
    }

    /// <summary>
    /// Stops the route, clears the walk and run bools, then hands onCancel to the rig, which
    /// decides when to call it.
    /// </summary>
    public override void CancelAction(Action onCancel)
    {
        driver.Flush();

        currentAnimRig.animator.SetBool("walk", false);
        currentAnimRig.animator.SetBool("run", false);
        currentAnimRig.Cancel(onCancel);
    }

    public void ClearCurrentActionSequence()
    {
        actionRunner.HardCancel();
    }

    public void PauseActionRunner()
    {
        actionRunner.PauseActionRunner();
    }

    public void ResumeActionRunner()
    {
        actionRunner.ResumeActionRunner();
    }

    public virtual void HardCancel()
    {
        driver.Flush();

        // The idle info is read from the current rig before a one-shot rig is destroyed, then
        // applied to mainRig once it is restored; reading it after RestoreDefaultRigHard would
        // query mainRig instead.
        var idleInfo = currentAnimRig.GetHardCancelIdleInfo(out var duration);
        if (currentAnimRig != mainRig)
        {
            RestoreDefaultRigHard();
        }

        currentAnimRig.HardCancel(idleInfo, duration);

        actionRunner.HardCancel();
    }

    public override void Init(IsoModel model)
    {
        base.Init(model);
        // OnSceneLoadStart removes this subscription.
        LoaderManager.SceneLoadStart += OnSceneLoadStart;
        IsoModelUserData modelUserData = Model.UserData as IsoModelUserData;

        Vector3? initialCoordinates = modelUserData.Coordinates;
        if (initialCoordinates.HasValue)
        {
            isoObject.position = initialCoordinates.Value;
        }

        bool? isActive = modelUserData.IsCharacterActive;
        if (isActive.HasValue)
        {
            // Without a saved active flag, every character except the one named captain starts
            // inactive.
            gameObject.SetActive(isActive.Value);
        }
        else if (Name != "captain")
        {
            gameObject.SetActive(false);
        }

        // Settings path: only the first rigsSettings entry is used as the main rig, and only if
        // CanRigBeSpawned; otherwise Init spawns no rig.
        if (rigsSettings.Length > 0)
        {
            if (rigsSettings[0].CanRigBeSpawned)
            {
                SpawnNewRig(rigsSettings[0].name, InitOnRigSpawned);
            }
        }
        else
        {
            string activeRigPath, activeRigAssetBundleName;

            PathAndBundleNamePair rigPath = null;
            for (int i = 0; i < pathsToRigs.Length; i++)
            {
                if (pathsToRigs[i].shortName == DEFAULT_RIG_NAME)
                    rigPath = pathsToRigs[i];
            }

            // Bundle path: DEFAULT_RIG_NAME must be listed in pathsToRigs, or Init throws.
            if (rigPath == null)
            {
                throw new UnassignedReferenceException("pathsToRigs doesnt contain main rig, character " + Name);
            }

            activeRigAssetBundleName = rigPath.assetBundleName;
            // This is a short name, not the asset path; SpawnNewRig looks the name up again.
            activeRigPath = DEFAULT_RIG_NAME;

            // If the bundle is not downloaded yet, Init returns with no rig, and a later
            // EnableCharacter spawns it because mainRig is still null.
            if (!Singleton<CommonAssetBundleManager>.Instance.ExistsDownloadedBundle(activeRigAssetBundleName))
            {
                return;
            }

            SpawnNewRig(activeRigPath, InitOnRigSpawned);
        }
    }

    protected virtual void InitOnRigSpawned()
    {
        // Whatever rig is current after the spawn becomes mainRig, null included; the saved view
        // state is applied only when the model and its user data exist.
        mainRig = currentAnimRig;

        if (mainRig == null || currentAnimRig == null)
        {
            DebugConsole.Log("Failed to load main rig " + Name);
            return;
        }

        if (Model == null)
        {
            return;
        }

        IsoModelUserData modelUserData = Model.UserData as IsoModelUserData;

        if (modelUserData == null)
        {
            return;
        }

        string viewStateName = modelUserData.CurrentViewStateName;

        currentAnimRig.SetStateOrDefault(viewStateName);
    }

    /// <summary>
    /// Returns false when there is no rig or the rig rejects the state; a switch into a significant
    /// state requests saving, which refreshes vstate.
    /// </summary>
    public bool SetState(string name, float duration = -1)
    {
        
        if (currentAnimRig == null)
        {
            return false;
        }

        bool success = currentAnimRig.SetState(name, duration);
        if (!success)
        {
            return false;
        }

        if (currentAnimRig.currentState != null && currentAnimRig.currentState.isSignificant)
        {
            IsoSaveManager.Instance.RequestObjectSaving(this, true);
        }

        return true;
    }

    /// <summary>
    /// When mainRig is missing, this spawns the default rig first and then re-enters itself once.
    /// If that spawn fails, the character stays disabled and enableCallback still fires, so the
    /// calling sequence does not stall.
    /// </summary>
    public void EnableCharacter(Action enableCallback)
    {
        if (mainRig == null)
        {
            SpawnNewRig(DEFAULT_RIG_NAME, () =>
            {
                mainRig = currentAnimRig;

                if (mainRig == null)
                {
                    DebugConsole.Log("Failed to load main rig " + Name);
                    enableCallback?.Invoke();
                    return;
                }

                EnableCharacter(enableCallback);
            });
            return;
        }

        // The runner is hard-cancelled and then resumed so it starts clean, and the object is
        // saved after it has been activated.
        gameObject.SetActive(true);
        actionRunner.HardCancel();
        actionRunner.ResumeActionRunner();
        IsoFieldController.Instance.SaveIsoObject(this);
        enableCallback?.Invoke();
    }

    /// <summary>
    /// Works like the other overload, but also places the character on (x, y) with the given facing
    /// before saving.
    /// </summary>
    public void EnableCharacter(int x, int y, float angle, Action enableCallback)
    {
        if (mainRig == null)
        {
            SpawnNewRig(DEFAULT_RIG_NAME, () =>
            {
                mainRig = currentAnimRig;

                if (mainRig == null)
                {
                    DebugConsole.Log("Failed to load main rig " + Name);
                    enableCallback?.Invoke();
                    return;
                }

                EnableCharacter(x, y, angle, enableCallback);
            });
            return;
        }

        gameObject.SetActive(true);
        actionRunner.HardCancel();
        actionRunner.ResumeActionRunner();
        isoObject.positionXY = new Vector2(x, y);
        rotatableBody.transform.localEulerAngles = new Vector3(0, angle, 0);
        IsoFieldController.Instance.SaveIsoObject(this);
        enableCallback?.Invoke();
    }

    public void DisableCharacter()
    {
        // SetActive(false) runs OnDisable first, which removes the dialogue handlers and marks the
        // character busy in IdleManager; the runner is then reset and the object saved.
        gameObject.SetActive(false);
        actionRunner.HardCancel();
        actionRunner.ResumeActionRunner();
        IsoFieldController.Instance.SaveIsoObject(this);
    }

    protected override void OnCompleteAction()
    {
        base.OnCompleteAction();
    }

    //слишком долгий способ загрузки риги, лучше сразу спавнить!
    [Obsolete("PreLoadRig is deprecated, get rig of old rigs and use TODO")]
    public void PreLoadRig(string rigName, Action<IsoAliveRig> onRigLoadedCallback)
    {
        GetLoadedRig(rigName, onRigLoadedCallback);
    }

    /// <summary>
    /// Clears only the prefab cache; spawned rig instances and mainRig are not touched.
    /// </summary>
    public void UnloadAllOneShotRigs()
    {
        loadedRigs.Clear();
    }

    /// <summary>
    /// Returns the first entry with the given name, or null; a null result sends SpawnNewRig down
    /// the bundle path.
    /// </summary>
    public IsoAliveRigSettings GetRigSettings(string rigName)
    {
        for (int i = 0; i < rigsSettings.Length; i++)
        {
            if (rigsSettings[i].name == rigName)
            {
                return rigsSettings[i];
            }
        }

        return null;
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        // If a conversation is already running when the character is enabled, conversation mode
        // starts now, because its start event has already fired.
        if (DialogueManager.Instance.IsConversationActive)
        {
            OnConversationStarted();
        }

        DialogueManager.Instance.ConversationStartedEvent += OnConversationStarted;
        DialogueManager.Instance.ConversationEndedEvent += OnConversationEnded;
        DialogueManager.Instance.EntrySpokenEvent += OnEntrySpoken;
        // An enabled character is marked free in IdleManager; OnDisable marks it busy again.
        if (IdleManager.IsCharacterBusy(Name))
        {
            IdleManager.MarkFree(Name);
        }
    }

    protected override void OnDisable()
    {
        base.OnDisable();

        // The handlers are removed only while DialogueManager.Instance still exists.
        if (DialogueManager.Instance != null)
        {
            DialogueManager.Instance.ConversationStartedEvent -= OnConversationStarted;
            DialogueManager.Instance.ConversationEndedEvent -= OnConversationEnded;
            DialogueManager.Instance.EntrySpokenEvent -= OnEntrySpoken;
        }

        if (IdleManager != null)
        {
            IdleManager.MarkBusy(Name, false);
        }
    }

    /// <summary>
    /// Leaves conversation mode, drops the current subtitle and switches off both fast-forward and
    /// force-completion before telling the rig.
    /// </summary>
    protected virtual void OnConversationEnded(ConversationController endedConversation)
    {
        inConversation = false;
        currentSubtitle = null;

        StopFastForward();
        StopForceCompletion();

        if (currentAnimRig != null)
        {
            currentAnimRig.OnConversationEnded();
        }
    }

    protected virtual void FillSceneSpecificUserData(JSONNode currentSceneUserData)
    {
        // Mathf.RoundToInt rounds halves to even: x = 3.6 is saved as 4, and x = 2.5 as 2.
        currentSceneUserData["pX"].AsInt = Mathf.RoundToInt(isoObject.position.x);
        currentSceneUserData["pY"].AsInt = Mathf.RoundToInt(isoObject.position.y);
        currentSceneUserData["pZ"].AsInt = Mathf.RoundToInt(isoObject.position.z);

        currentSceneUserData["active"].AsBool = gameObject.activeSelf;
    }

    /// <summary>
    /// A name found in rigsSettings goes through IsoAliveRigSpawner; any other name is resolved as
    /// a bundle prefab and then instantiated.
    /// </summary>
    private void SpawnNewRig(string newRigName, Action onComplete)
    {
        IsoAliveRigSettings rigSettings = GetRigSettings(newRigName);

        if (rigSettings == null)
        {
            GetLoadedRig(newRigName, (IsoAliveRig isoAliveRig) =>
                {
                    CoroutineRunner.Instance.StartCoroutine(SpawnRigCoroutine(isoAliveRig, onComplete));
                }
            );
            return;
        }

        CoroutineRunner.Instance.StartCoroutine(SpawnRigCoroutine(rigSettings, onComplete));
    }

    private void GetLoadedRig(string newRigName, Action<IsoAliveRig> onRigLoadedCallback)
    {
        // An empty name, or a name not in pathsToRigs, yields null through the callback.
        if (string.IsNullOrEmpty(newRigName) && onRigLoadedCallback != null)
        {
            onRigLoadedCallback.Invoke(null);
            return;
        }

        PathAndBundleNamePair rigPath = null;
        for (int i = 0; i < pathsToRigs.Length; i++)
        {
            if (pathsToRigs[i].shortName == newRigName)
                rigPath = pathsToRigs[i];
        }


        if (rigPath == null)
        {
            DebugConsole.Log("unknown rig " + newRigName);
            onRigLoadedCallback?.Invoke(null);
            return;
        }

        // A cached prefab is returned at once, without touching the bundle.
        if (loadedRigs.ContainsKey(newRigName) && onRigLoadedCallback != null)
        {
            onRigLoadedCallback.Invoke(loadedRigs[rigPath.shortName]);
            return;
        }

        CoroutineRunner.Instance.StartCoroutine(LoadRigCoroutine(rigPath, onRigLoadedCallback));
    }

    private IEnumerator LoadRigCoroutine(PathAndBundleNamePair rigPath, Action<IsoAliveRig> onRigLoadedCallback)
    {
        // Yields null after logging when the bundle is not downloaded, the asset is not a
        // GameObject, or it has no IsoAliveRig; otherwise the prefab is cached under shortName and
        // returned.
        if (!Singleton<CommonAssetBundleManager>.Instance.ExistsDownloadedBundle(rigPath.assetBundleName))
        {
            DebugConsole.Log("GD exception: attempt to spawn rig from not loaded asset bundle: " +
                             rigPath.assetBundleName + " path: " + rigPath.fullPath);
            onRigLoadedCallback?.Invoke(null);
            yield break;
        }

        // CoroutineWithData runs the async load, and its result is read only after the coroutine
        // has finished.
        CoroutineWithData cd = new CoroutineWithData(CoroutineRunner.Instance,
            Singleton<CommonAssetBundleManager>.Instance.LoadAssetFromBundleAsync(rigPath.assetBundleName,
                rigPath.fullPath));
        yield return cd.coroutine;

        GameObject loadedObject = cd.result as GameObject;

        if (loadedObject == null)
        {
            DebugConsole.Log("IMPLEMENT ME: rig is null " + rigPath.assetBundleName + " : " + rigPath.fullPath);
            onRigLoadedCallback?.Invoke(null);
            yield break;
        }

        IsoAliveRig loadedRig = loadedObject.GetComponent<IsoAliveRig>();

        if (loadedRig == null)
        {
            DebugConsole.Log("Loaded rig has not IsoAliveRig component " + rigPath.assetBundleName + " : " +
                             rigPath.fullPath);
            onRigLoadedCallback?.Invoke(null);
            yield break;
        }

        loadedRigs[rigPath.shortName] = loadedRig;
        onRigLoadedCallback?.Invoke(loadedRig);
    }

    private void OnRigChanged()
    {
        rigChanged?.Invoke();
    }

    [Obsolete("SpawnRigCoroutine is deprecated, use SpawnRigCoroutine(IsoAliveRigSettings rigSettings, Action onComplete)")]
    private IEnumerator SpawnRigCoroutine(IsoAliveRig loadedRig, Action onComplete)
    {
        // A null prefab, such as after a failed load, still calls onComplete so that the caller's
        // chain goes on.
        if (loadedRig == null)
        {
            DebugConsole.Log("Trying to instantiate null rig", LogType.Error, false);
            onComplete?.Invoke();
            yield break;
        }
        IsoAliveRig spawnedRig = Instantiate(loadedRig, rigContainer);
        // The new instance's animator controller is replaced by the override that
        // AnimReplacementContainer returns for it.
        spawnedRig.animator.runtimeAnimatorController =
            AnimReplacementContainer.Instance.GetOverrideAnimatorController(spawnedRig.animator.runtimeAnimatorController);
        yield return CoroutineRunner.Instance.StartCoroutine(SpawnRigCoroutineCommon(spawnedRig, onComplete));
    }
    
    private IEnumerator SpawnRigCoroutine(IsoAliveRigSettings rigSettings, Action onComplete)
    {
        IsoAliveRig spawnedRig = IsoAliveRigSpawner.SpawnRig(rigSettings, this);
        // When the spawner returns null, completion is reported at once and the current rig stays
        // as it is.
        if (spawnedRig == null)
        {
            onComplete?.Invoke();
            yield break;
        }
        yield return CoroutineRunner.Instance.StartCoroutine(SpawnRigCoroutineCommon(spawnedRig, onComplete));
    }

    private IEnumerator SpawnRigCoroutineCommon(IsoAliveRig spawnedRig, Action onComplete)
    {
        IsoAliveRig prevRig = currentAnimRig;
        // Assigning here raises rigChanged before the new rig's Init runs.
        currentAnimRig = spawnedRig;

        currentAnimRig.Init(this);
        currentAnimRig.transform.localPosition = Vector3.zero;

        // While the character is hidden, the new rig's renderers are hidden as well.
        if (hidden > 0)
        {
            Renderer[] renderers = gameObject.GetComponentsInChildren<Renderer>(true);

            foreach (Renderer renderer in renderers)
            {
                renderer.enabled = false;
            }
        }

        // Conversation mode and the current subtitle are applied to the new rig.
        if (inConversation)
            currentAnimRig.OnConversationStarted();
        UpdateAnimControllerOnEntry();

        // For a first rig, the shadow is bound and onComplete is called in the same frame.
        if (prevRig == null)
        {
            if (shadow != null)
            {
                shadow.Init(currentAnimRig);
            }

            onComplete?.Invoke();
        }
        else
        {
            // The new rig continues from the old rig's normalized time on layer 0, so at 0.4
            // through the old clip it picks up at 0.4.
            currentAnimRig.OnRigChanged(prevRig.animator.GetCurrentAnimatorStateInfo(0).normalizedTime);

            // The new rig is kept at zero scale for one frame while the old one still shows; then
            // mainRig is only deactivated, so it can be reused, and a one-shot rig is destroyed.
            currentAnimRig.transform.localScale = Vector3.zero;

            yield return null;
            if (prevRig == mainRig)
            {
                prevRig.gameObject.SetActive(false);
            }
            else
            {
                Destroy(prevRig.gameObject);
            }

            currentAnimRig.transform.localScale = Vector3.one;

            currentAnimRig.StartExitFromTransitState();

            if (shadow != null)
            {
                shadow.Init(currentAnimRig);
            }

            // One more frame passes before completion is reported.
            yield return null;

            // When a rig replaced another, a non-null onComplete is only checked: OnCompleteAction
            // is reported and onComplete itself is not invoked.
            if (onComplete != null)
                OnCompleteAction();
        }
    }

    /// <summary>
    /// Immediate swap with no transition; it expects the current rig to be a one-shot rig and
    /// mainRig to exist.
    /// </summary>
    private void RestoreDefaultRigHard()
    {
        Destroy(currentAnimRig.gameObject);
        currentAnimRig = mainRig;
        currentAnimRig.gameObject.SetActive(true);
    }

    private void RestoreDefaultRig(Action onComplete)
    {
        // Returns without calling onComplete when mainRig is already current.
        if (currentAnimRig == mainRig)
        {
            return;
        }

        // The old rig's progress is read before the switch, so mainRig can continue from the same
        // point.
        float normalizedTime = currentAnimRig.animator.GetCurrentAnimatorStateInfo(0).normalizedTime;
        IsoAliveRig prevRig = currentAnimRig;
        currentAnimRig = mainRig;

        currentAnimRig.transform.localScale = Vector3.zero;

        currentAnimRig.gameObject.SetActive(true);

        if (inConversation)
            currentAnimRig.OnConversationStarted();
        UpdateAnimControllerOnEntry();

        currentAnimRig.OnRigChanged(normalizedTime);

        // One frame later the one-shot rig is destroyed, mainRig is scaled back up and leaves its
        // transit state, and then both onComplete and OnCompleteAction are called.
        CoroutineRunner.Instance.WaitFewFramesAndDo(() =>
            {
                Destroy(prevRig.gameObject);

                currentAnimRig.transform.localScale = Vector3.one;

                currentAnimRig.StartExitFromTransitState();
                
                onComplete?.Invoke();
                OnCompleteAction();
            },
            1);
    }

    private void OnConversationStarted()
    {
        inConversation = true;
        if (currentAnimRig != null)
        {
            currentAnimRig.OnConversationStarted();
        }
    }

    private void OnEntrySpoken(Subtitle subtitle)
    {
        currentSubtitle = subtitle;
        UpdateAnimControllerOnEntry();
    }

    private void UpdateAnimControllerOnEntry()
    {
        if (currentSubtitle == null || currentAnimRig == null)
        {
            return;
        }

        // Only the speaking character gets the talking flags; every other character gets false for
        // both.
        if (currentSubtitle.speakerInfo.nameInDatabase == Name)
        {
            currentAnimRig.OnEntry(currentSubtitle.IsTalkingWithNPC, currentSubtitle.IsTalkingWithPlayer);
        }
        else
        {
            currentAnimRig.OnEntry(false, false);
        }
    }

    /// <summary>
    /// Runs once per Init because it unsubscribes itself; the component, animator and GameObject of
    /// both the current one-shot rig and mainRig are switched off.
    /// </summary>
    private void OnSceneLoadStart(string sceneName)
    {
        if (LoaderManager != null)
        {
            LoaderManager.SceneLoadStart -= OnSceneLoadStart;
        }

        if (_currentAnimRig != null && _currentAnimRig != mainRig)
        {
            _currentAnimRig.enabled = false;
            _currentAnimRig.animator.enabled = false;
            _currentAnimRig.gameObject.SetActive(false);
        }

        if (mainRig != null)
        {
            mainRig.enabled = false;
            mainRig.animator.enabled = false;
            mainRig.gameObject.SetActive(false);
        }
    }
}
