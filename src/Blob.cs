/*
 * Drives a game object that is shown and closed as a blob, announcing each stage through
 * BeginDisplayEvent, FinishDisplayEvent and DestroyedEvent. Depending on the two serialized flags,
 * Display can chain straight into Hide and Hide into Destroy. Destroy only raises DestroyedEvent
 * and does not remove the object itself. A Close before the show is reported is deferred through
 * mustDie until the BlobShowingComponent reports it. Start waits for the shuffle cycle controller
 * and the showing component before subscribing; after that, reaching the finished game state also
 * destroys the blob.
 */
using System;
using System.Collections;
using Assets.scripts.inGame.blob.BlobComponents;
using Assets.scripts.inGame.InGameCycleController;
using Assets.Modules.utils.singletone;
using UnityEngine;
using UnityUtils.GameEventModule;
using GameEventsArgs = UnityUtils.GameEventModule.GameEventsArgs;

[AddComponentMenu("Blobs/Blob")]
[RequireComponent(typeof(BlobShowingComponent))]
public class Blob : MonoBehaviour {
    public System.Action<Blob> BeginDisplayEvent;
    public System.Action<Blob> FinishDisplayEvent;
    public System.Action<Blob> DestroyedEvent;

    [SerializeField]
    private bool hideAfterShow;
    [SerializeField]
    private bool destroyAfterHide;

    private BlobShowingComponent showingComponent;
    /// <summary>
    /// Set once the showing component reports the show; Close uses it to choose between destroying
    /// now and deferring.
    /// </summary>
    private bool showed;
    private bool mustDie;

    /// <summary>
    /// Looked up from SceneComponentProvider on every access, so it is null until the scene
    /// provides the controller.
    /// </summary>
    protected ShuffleInGameCycleController inGameCycleController {
        get {
            return (ShuffleInGameCycleController)SceneComponentProvider.GetComponent(typeof(ShuffleInGameCycleController));
        }
    }

    public virtual void Display() {
        if (BeginDisplayEvent != null) {
            BeginDisplayEvent(this);
        }

        if (hideAfterShow) {
            Hide();
        }
    }

    public virtual void Hide() {
        if (FinishDisplayEvent != null) {
            FinishDisplayEvent(this);
        }

        if (destroyAfterHide) {
            Destroy();
        }
    }

    public virtual void Close() {
        if(!showed) {
            mustDie = true;
        }
        else {
            Destroy();
        }
    }

    public virtual void Destroy() {
        if (DestroyedEvent != null) {
            DestroyedEvent(this);
        }
    }

    public virtual void SendBlobDisplayEvent(string controllerType, string controllerName) {
        // Unity's overloaded equality makes a destroyed component compare equal to null, so this
        // returns for blobs already destroyed.
        if(this == null) {
            return;
        }

        GameEventManager eventManager = (GameEventManager)ComponentProvider.GetProviderComponent(typeof(GameEventManager));
        GameEventsArgs gArgs = new GameEventsArgs();

        if(inGameCycleController != null) {
            gArgs.SetArg("lvlTitle", inGameCycleController.CurrentLvl.Title);
        }

        gArgs.SetArg("blobType", this.GetType().ToString());
        gArgs.SetArg("blobName", gameObject.name);
        gArgs.SetArg("controllerType", controllerType);
        gArgs.SetArg("controllerName", controllerName);
        string gameEvent = eventManager.RegisterGameEvent("InGameBlob.show");
        eventManager.Notify(gameEvent, gArgs);
    }

    public virtual void SendBlobHideEvent(string controllerType, string controllerName) {
        GameEventManager eventManager = (GameEventManager)ComponentProvider.GetProviderComponent(typeof(GameEventManager));
        if (eventManager == null)
        {
            return;
        }
        GameEventsArgs gArgs = new GameEventsArgs();

        // The level title is added only when both the controller and its current level exist.
        if (inGameCycleController != null && inGameCycleController.CurrentLvl != null) {
            gArgs.SetArg("lvlTitle", inGameCycleController.CurrentLvl.Title);
        }

        if (this == null) {
            return;
        }

        gArgs.SetArg("blobType", this.GetType().ToString());

        if (gameObject != null) {
            gArgs.SetArg("blobName", gameObject.name);
        }

        gArgs.SetArg("controllerType", controllerType);
        gArgs.SetArg("controllerName", controllerName);
        string gameEvent = eventManager.RegisterGameEvent("InGameBlob.hide");
        eventManager.Notify(gameEvent, gArgs);
    }

    protected virtual void Awake() {
        showingComponent = GetComponent<BlobShowingComponent>();
    }

    protected virtual void Start() {
        StartCoroutine(WaitAndSubscribe());
    }

    private IEnumerator WaitAndSubscribe() {
        while (inGameCycleController == null) {
            yield return null;
        }
        showingComponent = GetComponent<BlobShowingComponent>();
        while(showingComponent == null) {
            showingComponent = GetComponent<BlobShowingComponent>();
            yield return null;
        }

        // Subscribing here rather than in Awake means that show or state events raised before both
        // lookups succeed are not observed.
        inGameCycleController.CurrentInGameStateChangeEventHandler += InGameStateChange;
        showingComponent.OnBlobShowed += OnBlobShowed;
    }

    protected virtual void OnBlobShowed() {
        // A Close that came before the show takes effect now.
        if(mustDie) {
            Destroy();
        }
        else {
            showed = true;
        }
    }

    protected void InGameStateChange(AbstractInGameCycleController.InGameState prevState, AbstractInGameCycleController.InGameState newState) {
        // Any change into the finished state destroys the blob, whatever state it came from.
        if(newState == AbstractInGameCycleController.InGameState.finished) {
            Destroy();
        }
    }
}
