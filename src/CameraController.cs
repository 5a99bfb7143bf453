/*
 * Drives an orthographic camera from touch and mouse input, from scripted focus, zoom and path
 * animations, and from object following. Most moves keep the camera center inside map-derived
 * limits. Init must run first: it reads the map borders into leftMax..botMax, picks the zoom range
 * in SetCurrentZoom, then CalcBounds turns these into the center limits leftMost..botMost. Each
 * frame, Update runs following and a three-state input machine (nothing, cameraMove, cameraZoom),
 * which forwards press, hold, release and cancel to objectClicker and eases an overstretched pinch
 * back into range. Focus and zoom coroutines set isFocusing/isZooming, which the Try* methods
 * check before starting; isFocusing also suspends manual input. A position change only sets a
 * dirty flag, and Update then reports the view distance and center once per frame.
 */
using PixelCrushers.DialogueSystem;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Serialization;
using System;
using Assets.Scripts.Lobby;
using Assets.Modules.PopupManager;
using Assets.Modules.utils.DeviceStatus;
using Assets.Modules.utils.singletone;
using Assets.Modules.utils;

/// <summary>
/// RequireComponent guarantees the Camera that Awake and PlayerCamera fetch with GetComponent.
/// </summary>
[RequireComponent(typeof(Camera))]
public class CameraController : MonoBehaviour
{
    /// <summary>
    /// Seconds a smooth zoom takes to cross the whole min-max range when TrySetZoomSmooth gets a
    /// negative time; shorter changes scale down proportionally, so half the range takes 2 seconds.
    /// </summary>
    private const float ZOOM_TWEEN_TIME = 4f;
    /// <summary>
    /// Negative so dragging the pointer right moves the camera left and the map follows the finger;
    /// each drag step is also scaled by orthographicSize / minZoom.
    /// </summary>
    public float cameraSpeedMult = -0.025f;
    /// <summary>
    /// Orthographic size removed per screen pixel of pinch-distance growth; e.g. a pinch that
    /// widens by 40 px at 0.1 shrinks the size by 4.
    /// </summary>
    public float cameraZoomMult = 0.1f;
    /// <summary>
    /// Percent of the effective min-max zoom range that Init applies through TrySetPercentZoom.
    /// </summary>
    [Range(0, 100)]
    public float defaultZoom = 50;
    /// <summary>
    /// Starting zoom limits; SetCurrentZoom copies them into minZoom/maxZoom and may replace them
    /// with a matching zoomOverrideSettings entry. FormerlySerializedAs keeps values saved under
    /// the older field names.
    /// </summary>
    [FormerlySerializedAs("minZoom")]
    public float defaultMinZoom;
    [FormerlySerializedAs("maxZoom")]
    public float defaultMaxZoom;
    /// <summary>
    /// Per-screen-size zoom ranges; SetCurrentZoom picks the entry with the largest minScreenSize
    /// that the device's screen size still reaches.
    /// </summary>
    public ScreenOverrideZoomSettings[] zoomOverrideSettings;
    /// <summary>
    /// How far a pinch may push orthographicSize past minZoom/maxZoom; once every touch lifts,
    /// InternalUpdate eases the size back. SetCurrentZoom also reserves this margin when it limits
    /// maxZoom by the map width.
    /// </summary>
    public float zoomBoundOffset = 0.5f;
    /// <summary>
    /// Spring-back speed is max(zoomJumpSpeedMult * overshoot squared, zoomJumpSpeedMin) size units
    /// per second; e.g. an overshoot of 0.5 gives 20 * 0.25 = 5, while 0.1 gives 0.2 and is raised
    /// to the minimum of 1.
    /// </summary>
    public float zoomJumpSpeedMult = 20;
    public float zoomJumpSpeedMin = 1;
    public float moveSubstractor = 0.1f;
    /// <summary>
    /// Optional; receives press, hold, release and cancel notifications from the input state
    /// machine, and each of those calls is skipped when it is null.
    /// </summary>
    public ObjectClicker objectClicker;
    /// <summary>
    /// World units per second for smooth focus moves; duration = distance / focusSpeed, so 6 units
    /// at 3 take 2 seconds unless an override time applies.
    /// </summary>
    public float focusSpeed = 3;
	public bool keepMoving;
	/// <summary>
	/// SmoothDamp parameters for soft following in DoFollow: the approximate time to reach the
	/// target and the speed cap in world units per second.
	/// </summary>
	public float smoothTime = .8f;
	public float maxSpeed = 7f;
    /// <summary>
    /// Holds the displacement of the last drag step, computed as the new position minus the old
    /// one.
    /// </summary>
    Vector3 speed = Vector3.zero;
    /// <summary>
    /// SmoothDamp velocity carried between frames; TryFollowObject resets it so a new target does
    /// not inherit old momentum.
    /// </summary>
    Vector2 currentFollowVelocity = Vector2.zero;
    /// <summary>
    /// Pointer position from the previous frame, used to turn a drag into a camera delta.
    /// </summary>
    Vector2 lastMousePosition;
    Vector2 lastZMousePosition;
    /// <summary>
    /// Finger distance from the previous pinch frame; it starts at -1, and a value &lt;= 0 makes
    /// the next pinch frame only record the distance without zooming.
    /// </summary>
    float lastTouchesDist = -1;
    private InputState currentInputState;
    /// <summary>
    /// Set when the press began over a UICamera collider; such a gesture neither drags the camera
    /// nor reaches objectClicker, and the flag clears once every touch lifts.
    /// </summary>
    private bool startedAsUIClick;

    /// <summary>
    /// Raised at most once per frame after a change. It gets the world distance from the view
    /// center to the top-right viewport corner and the camera center with z set to 0.
    /// </summary>
    public System.Action<float, Vector3> OnCameraPosChanged;
    /// <summary>
    /// Optional second camera kept at a third of the player camera's orthographic size during pinch
    /// and spring-back.
    /// </summary>
    public Camera barkUiCamera;
    /// <summary>
    /// Easing curves sampled with normalized progress 0..1 for position and size in the focus and
    /// zoom coroutines.
    /// </summary>
    public AnimationCurve focusCurve;
    public AnimationCurve zoomCurve;

    protected Camera playerCamera;

	/// <summary>
	/// Gets value indicates that Input can manipulate camera.
	/// </summary>
	/// <value><c>true</c> if this instance is use camera; otherwise, <c>false</c>.</value>
	public bool IsUseCamera
	{
		// Any caller registered through ForbidCameraControl and not yet released blocks manual
		// input. The set ignores duplicates, so one AllowCameraControl call undoes repeated Forbid
		// calls by the same caller.
		get
		{
			return forbidCallers.Count == 0;
		}
	}

	/// <summary>
	/// Gets a value indicating whether this <see cref="CameraController"/> is busy, not using camera.
	/// </summary>
	/// <value><c>true</c> if is busy; otherwise, <c>false</c>.</value>
	public bool IsBusy
	{
		get
		{
			// Smooth focus and focus-and-zoom refuse to start while any animation or follow is
			// active.
			return IsZooming || IsFocusing || IsFollowing;
		}
	}

    /// <summary>
    /// Gets a value indicating whether this <see cref="CameraController"/> is zooming.
    /// </summary>
    /// <value><c>true</c> if is zooming; otherwise, <c>false</c>.</value>
    public bool IsZooming
    {
        get
        {
            return isZooming;
        }
    }
    /// <summary>
    /// Gets a value indicating whether this <see cref="CameraController"/> is focusing.
    /// </summary>
    /// <value><c>true</c> if is focusing; otherwise, <c>false</c>.</value>
    public bool IsFocusing
    {
        get
        {
            return isFocusing;
        }
    }
    /// <summary>
    /// Gets a value indicating whether this <see cref="CameraController"/> is following.
    /// </summary>
    /// <value><c>true</c> if is following; otherwise, <c>false</c>.</value>
    public bool IsFollowing
    {
        get
        {
            return currentFollowTarget != null;
        }
    }

    /// <summary>
    /// Gets the current follow target.
    /// </summary>
    /// <value>The current follow target.</value>
    public Transform CurrentFollowTarget
    {
        get
        {
            return currentFollowTarget;
        }

    }

    public Vector2 TargetOrCurrentPosition
    {
        get
        {
            // During a smooth focus this reports the destination rather than the current
            // mid-animation position.
            return isFocusing ? currentFocusTargetPosition : transform.position;
        }
    }
    public float TargetOrCurrentZoomPercent
    {
        get
        {
            // Maps the target or current size onto 0..100 over minZoom..maxZoom; e.g. size 6 with
            // range 2..10 gives (6 - 2) * 100 / 8 = 50, and a pinch overshoot yields values
            // outside 0..100.
            return (( isZooming ? currentZoomTarget : 
                (playerCamera.orthographic ? playerCamera.orthographicSize : playerCamera.fieldOfView))
                - minZoom) *100f / (maxZoom - minZoom);
        }
    }
    float lastCameraDistance;
    /// <summary>
    /// Border margin returned by CalculateBorders; Init pushes each map border outward by it.
    /// </summary>
    float extents;
    /// <summary>
    /// Outer limits of the visible area (map borders widened by extents), set in Init; CalcBounds
    /// derives the center limits from them.
    /// </summary>
    float leftMax, rightMax, topMax, botMax;
    /// <summary>
    /// Dirty flag; Update calls FinalCameraPosChanged only when it is set, so many changes in one
    /// frame produce one notification.
    /// </summary>
    bool changed;

	/// <summary>
	/// The caller is stored by reference; pass the same object to AllowCameraControl to release the
	/// lock.
	/// </summary>
	public void ForbidCameraControl(object caller)
	{
		forbidCallers.Add(caller);
	}
	public void AllowCameraControl(object caller)
	{
		forbidCallers.Remove(caller);
	}
    /// <summary>
    /// Effective zoom range chosen by SetCurrentZoom; clamps and percent conversions use these
    /// instead of the default fields.
    /// </summary>
    float minZoom, maxZoom;
    private UICamera[] cachedUICameras;
	private UICamera[] uiCameras
	{
		get
		{
			// Found on first use and then cached, so UICamera objects created later are not
			// included.
			if (cachedUICameras == null)
			{
				cachedUICameras = FindObjectsOfType<UICamera>();
			}
			return cachedUICameras;
		}
    }
	public Camera PlayerCamera
	{
		get{
			// Fetched on demand when Awake has not assigned it yet.
			if(playerCamera==null)
			{
				playerCamera = (Camera)GetComponent(typeof(Camera));
			}
			return playerCamera;
		}
    }

	LobbyMapController mapController
	{
		get
		{
			// Looked up through SceneComponentProvider on every access; the result is not cached.
			return SceneComponentProvider.GetComponent(typeof(LobbyMapController)) as LobbyMapController;
		}
	}

	IsoAlive MainCharacter
	{
		get
		{
			IsoIdleManager manager = SceneComponentProvider.GetComponent(typeof(IsoIdleManager)) as IsoIdleManager;
			// Null when no IsoIdleManager is registered, so callers check MainCharacter for null
			// before use.
			if(manager==null)
			{
				return null;
			}
			return manager.MainCharacter;
		}
	}

    private InputState CurrentInputState
    {
        get { return currentInputState; }
        set { currentInputState = value; }
    }
    private HashSet<object> forbidCallers = new HashSet<object>();
    private bool isFocusing = false;
    private bool isZooming = false;
	private bool hardFollow=false;
    /// <summary>
    /// Clamped destination of the running focus, exposed through TargetOrCurrentPosition.
    /// </summary>
    private Vector3 currentFocusTargetPosition;
    /// <summary>
    /// Destination orthographic size of the running zoom, read by TargetOrCurrentZoomPercent.
    /// </summary>
    private float currentZoomTarget;
    private Transform currentFollowTarget;
    /// <summary>
    /// Follow offset in world units, converted once from view percentages by TryFollowObject.
    /// </summary>
    private Vector3 currentOffset;
    /// <summary>
    /// Limits for the camera center: the outer limits pulled in by half the view width and height,
    /// so the view edge stays within them. CalcBounds recomputes them after every size change.
    /// </summary>
    protected float leftMost, rightMost, topMost, botMost;
    /// <summary>
    /// Shared by both focus coroutines; each successful Try* focus call overwrites it.
    /// </summary>
    private System.Action onFocusedCallback;
	private bool IsUIClick
	{
		get
		{
			// Casts a zero-length 2D ray at the pointer through each UI camera, reaching across
			// that camera's clip range; a hit on any collider counts as a UI click.
			for (int i = 0; i < uiCameras.Length; i++)
			{
				var cacherUIcamera = uiCameras[i].cachedCamera;
				var worldMousePosition = cacherUIcamera.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, cacherUIcamera.transform.position.z));
				var hit = Physics2D.Raycast(worldMousePosition, Vector2.zero, cacherUIcamera.farClipPlane - cacherUIcamera.nearClipPlane);
				if (hit.collider != null)
				{
					return true;
				}
			}
			return false;
		}
    }

    public void Init()
    {
        DialogueManager.Instance.ConversationStartedEvent += OnConversationStarted;
        Vector2 lt, rb;
        // lt is the top-left corner, so left and top move outward by subtracting and adding
        // extents, while right and bottom move the opposite way.
        mapController.CalculateBorders(out lt, out rb, out extents);
        leftMax = lt.x - extents;
        topMax = lt.y + extents;
        rightMax = rb.x + extents;
        botMax = rb.y - extents;

		// Order matters: SetCurrentZoom needs leftMax/rightMax for its width limit,
		// TrySetPercentZoom applies a size inside the chosen range and recomputes bounds, and the
		// focus then clamps against those bounds.
		SetCurrentZoom();
        CalcBounds();
        TrySetPercentZoom(defaultZoom);
		if (MainCharacter != null)
        {
			FocusOnObject(MainCharacter.FocusTransform);
        }
        // Ensures the first Update reports the starting position even when no main character
        // exists.
        InternalCameraPosChanged();
    }

    protected virtual void Awake()
    {
        playerCamera = GetComponent<Camera>();
    }

    protected virtual void OnDisable()
    {

    }

    private void OnConversationStarted()
    {
        // Starting a conversation drops any drag or pinch in progress back to the idle state.
        CurrentInputState = InputState.nothing;
    }

    void InternalCameraPosChanged()
    {
        changed = true;
    }

    void FinalCameraPosChanged()
    {
        changed = false;
        var cameraPosCached = Camera.main.transform.position;
        cameraPosCached.z = 0;
        // Distance from the center to the top-right corner is half the view diagonal in world
        // units; e.g. half extents of 8 by 5 give about 9.43.
        var wordPoint = Camera.main.ViewportToWorldPoint(new Vector3(1, 1, Camera.main.nearClipPlane));
        wordPoint.z = 0;
        var distance = Vector3.Magnitude(wordPoint - cameraPosCached);

        if (OnCameraPosChanged != null)
        {
            OnCameraPosChanged.Invoke(distance, cameraPosCached);
        }
        // IsoFieldController is notified directly, in addition to any event subscribers.
        IsoFieldController.Instance.OnCameraPosChanged(distance, cameraPosCached);
    }

    /// <summary>
    /// Focus camera on some object. No animation.
    /// </summary>
    /// <param name="focusObject">Focus object.</param>
    public void FocusOnObject(Transform focusObject)
    {
        if (focusObject != null)
        {
            // Snaps instantly and clamps to the center limits; it does not check IsBusy, so a
            // running coroutine or follow overwrites this position on its next step.
            playerCamera.transform.position = new Vector3(Mathf.Clamp(focusObject.position.x, leftMost, rightMost), Mathf.Clamp(focusObject.position.y, botMost, topMost), playerCamera.transform.position.z);
        }

        InternalCameraPosChanged();
    }

    /// <summary>
    /// Focuses on object with animation.
    /// </summary>
    /// <returns><c>false</c>, if other actions with camera is runing and method can`t completed succsesfully.</returns>
    /// <param name="focusTransform">Focus transform.</param>
    /// <param name="onFocusedCallback">callback on method end</param>
    public bool TryFocusOnObjectSmooth(Transform focusTransform, System.Action onFocusedCallback, Vector3 offset, float overideTime = -1, bool choseFastest = false)
    {
        // Returns false with no side effects while busy or for a null target; the callback is
        // stored only when the focus actually starts.
        if (IsBusy || focusTransform == null)
        {
            return false;
        }

        this.onFocusedCallback = onFocusedCallback;

        // offset is a percent of half the view: in a 16 by 10 view an offset.x of 50 shifts the
        // target 16 / 2 * 0.5 = 4 units right.
        var topRight = playerCamera.ViewportToWorldPoint(new Vector3(1, 1, playerCamera.nearClipPlane));
        var bottomLeft = playerCamera.ViewportToWorldPoint(new Vector3(0, 0, playerCamera.nearClipPlane));
        var diag = topRight - bottomLeft;
        Vector3 off = new Vector3(Mathf.Abs(diag.x) / 2 * (offset.x / 100), Mathf.Abs(diag.y) / 2 * (offset.y / 100));


       // The coroutine clamps the shifted target into the center limits.
       StartCoroutine(FocusSmoothCoroutine((Vector2)(focusTransform.position + off), overideTime, choseFastest));

        return true;
    }

    public bool TryFocusAndZoomSmooth(Transform focusTransform, float zoomValue, bool zoomValueIsPercent, System.Action onFocusedCallback, Vector3 offset, float overrideTime = -1, bool choseFastest = false)
    {
        if (IsBusy || focusTransform == null)
        {
            return false;
        }

        this.onFocusedCallback = onFocusedCallback;

        var min = minZoom;
        var max = maxZoom;

        // Percent values map linearly (25 percent of 2..10 gives 4); absolute values are clamped
        // to the range.
        var zoomVal = zoomValueIsPercent ? min + (max - min) * zoomValue / 100 : Mathf.Clamp(zoomValue, minZoom, maxZoom);
        // The offset is passed through and converted inside the coroutine, using the view size at
        // the target zoom.
        StartCoroutine(FocusAndZoomCoroutine(focusTransform.position, zoomVal, offset, overrideTime, choseFastest));

        return true;
    }
    /// <summary>
    /// Same as the Transform overload, but with a fixed world position and no offset.
    /// </summary>
    public bool TryFocusAndZoomSmooth(Vector2 focusPos, float zoomValue, bool zoomValueIsPercent, System.Action onFocusedCallback, float overrideTime = -1, bool choseFastest = false)
    {
        if (IsBusy)
        {
            return false;
        }

        this.onFocusedCallback = onFocusedCallback;

        var min = minZoom;
        var max = maxZoom;
        var zoomVal = zoomValueIsPercent ? min + (max - min) * zoomValue / 100 : Mathf.Clamp(zoomValue, minZoom, maxZoom);
        StartCoroutine(FocusAndZoomCoroutine(focusPos, zoomVal, Vector3.zero, overrideTime, choseFastest));

        return true;
    }
    /// <summary>
    /// Follows selected object. Camera will follow the target.
    /// </summary>
    /// <returns><c>false</c>, if other actions with camera is runing and method can`t completed succsesfully.</returns>
    /// <param name="followTarget">Follow target.</param>
    public bool TryFollowObject(Transform followTarget, Vector3 offset, bool hardFollow = false)
    {
        // Only focusing or an existing follow blocks this and a running zoom does not; to switch
        // targets, call StopFollowing first.
        if (IsFocusing || IsFollowing)
        {
            return false;
        }
        this.hardFollow = hardFollow;
        currentFollowTarget = followTarget;
        var topRight = playerCamera.ViewportToWorldPoint(new Vector3(1, 1, playerCamera.nearClipPlane));
        var bottomLeft = playerCamera.ViewportToWorldPoint(new Vector3(0, 0, playerCamera.nearClipPlane));
        var diag = topRight - bottomLeft;
        // Percentages of the current half view become a fixed world offset, which later zoom
        // changes do not rescale.
        currentOffset = new Vector3(Mathf.Abs(diag.x) / 2 * (offset.x / 100), Mathf.Abs(diag.y) / 2 * (offset.y / 100));
        currentFollowVelocity = Vector2.zero;
        return true;
    }

    /// <summary>
    /// Stops following.
    /// </summary>
    public void StopFollowing()
    {
        currentFollowTarget = null;
    }

    protected virtual void CalcBounds()
    {
        // The half-height equals orthographicSize and the half-width scales it by the screen
        // aspect; e.g. size 5 on a 1920 by 1080 screen gives a half-width of 8.89.
        float ext = playerCamera.orthographicSize;
        float dX = ext * Screen.width / Screen.height;
        leftMost = leftMax + dX;
        topMost = topMax - ext;
        rightMost = rightMax - dX;
        botMost = botMax + ext;
    }

    private void DoFollow()
    {
        Vector3 target;
        // Hard follow snaps to the target plus offset each frame. Otherwise SmoothDamp eases x and
        // y only, carrying velocity between frames in currentFollowVelocity.
        if (hardFollow)
        {
            target = currentFollowTarget.position + currentOffset;
        }
        else
        {
            target = (Vector3)Vector2.SmoothDamp(
                transform.position,
                currentFollowTarget.position + currentOffset,
                ref currentFollowVelocity,
                smoothTime,
                maxSpeed,
                Time.deltaTime);
        }
        // Both modes are clamped, so a target near the map edge leaves the camera off-center.
        target.x = Mathf.Clamp(target.x, leftMost, rightMost);
        target.y = Mathf.Clamp(target.y, botMost, topMost);
        target.z = transform.position.z;
        transform.position = target;
        InternalCameraPosChanged();
    }

    void Update()
    {
        // Coroutines resume after Update, so the changes they make are reported on the following
        // frame.
        InternalUpdate();
        if (changed)
        {
            FinalCameraPosChanged();
        }
    }
	private void InternalUpdate()
	{
        // Following runs even while input is forbidden or a popup is open.
        if (currentFollowTarget != null)
        {
            DoFollow();
        }

        //Check so user can manipulate camera
        if (!IsUseCamera || isFocusing)
        {
            return;
        }

        if (PopupManager.Instance.ActivePopup != null)
        {
            return;
        }

        switch (CurrentInputState)
        {
            case InputState.cameraZoom:
                if (Input.touchCount == 2) // if zooming
                {
                    if (lastTouchesDist > 0) //not first Zoom Frame: then set zoom
                    {
                        // A pinch that widens shrinks the size, which zooms in. The size may
                        // overshoot the range by zoomBoundOffset, and the bounds and position are
                        // then recomputed so the view stays inside the map.
                        playerCamera.orthographicSize = Mathf.Clamp(playerCamera.orthographicSize - (cameraZoomMult * (Vector2.Distance(Input.GetTouch(0).position, Input.GetTouch(1).position) - lastTouchesDist))
                            , minZoom - zoomBoundOffset, maxZoom + zoomBoundOffset);
                        CalcBounds();
                        playerCamera.transform.position = new Vector3(Mathf.Clamp(playerCamera.transform.position.x, leftMost, rightMost),
                            Mathf.Clamp(playerCamera.transform.position.y, botMost, topMost), playerCamera.transform.position.z);
                        InternalCameraPosChanged();
                    }
                    // Baseline for the next frame's distance delta.
                    lastTouchesDist = Vector2.Distance(Input.GetTouch(0).position, Input.GetTouch(1).position);
                }
                else if (Input.touchCount == 1)
                {
                    // Dropping to one finger continues as a drag, re-anchored at the current
                    // pointer so the camera does not jump.
                    lastMousePosition = Input.mousePosition;
                    CurrentInputState = InputState.cameraMove;
                }
                if (barkUiCamera != null)
                {
                    // The bark camera follows at a third of the player size on every pinch frame.
                    barkUiCamera.orthographicSize = playerCamera.orthographicSize / 3;
                }

                break;
            case InputState.cameraMove:
                // By default Unity reports touches as mouse button 0 as well, so this branch
                // handles both mouse drags and one-finger pans.
                if (Input.GetMouseButton(0))
                {
                    // A second finger during a drag switches to pinch and cancels the pending
                    // click on objectClicker.
                    if (Input.touchCount == 2) // if started zooming then set zoom state
                    {
                        lastTouchesDist = Vector2.Distance(Input.GetTouch(0).position, Input.GetTouch(1).position);
                        currentInputState = InputState.cameraZoom;
                        var worldCheckPoint = playerCamera.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, playerCamera.transform.position.z));
                        if (objectClicker != null)
                        {
                            objectClicker.SetOnCancel();
                        }
                    }
                    else if (!startedAsUIClick)
                    {

                        // Reports a hold at the world point under the pointer on every drag frame.
                        var worldCheckPoint = playerCamera.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, playerCamera.transform.position.z));
                        if (objectClicker != null)
                        {
                            objectClicker.SetOnHold(worldCheckPoint, Input.mousePosition);
                        }
                        // move camera
                        speed = -playerCamera.transform.position;
                        var posBefore = playerCamera.transform.position;
                        // Pixel delta times cameraSpeedMult times size / minZoom; e.g. a 100 px
                        // drag right at size 10 with minZoom 5 gives -0.025 * 100 * 2 = -5, moving
                        // the camera 5 units left.
                        playerCamera.transform.position = new Vector3(Mathf.Clamp(playerCamera.transform.position.x + cameraSpeedMult * (Input.mousePosition.x - lastMousePosition.x) * playerCamera.orthographicSize / minZoom,
                                                                                leftMost, rightMost),
                                                                      Mathf.Clamp(playerCamera.transform.position.y + cameraSpeedMult * (Input.mousePosition.y - lastMousePosition.y) * playerCamera.orthographicSize / minZoom,
                                                                                botMost, topMost),
                                                                     playerCamera.transform.position.z);
                        speed += playerCamera.transform.position;
                        // Flags a change only when the clamped position really moved and
                        // OnCameraPosChanged has a subscriber.
                        if (posBefore != playerCamera.transform.position && OnCameraPosChanged != null)
                        {
                            InternalCameraPosChanged();
                        }

                        lastMousePosition = Input.mousePosition;
                    }
                }
                break;
            case InputState.nothing:
                // touchCount must be exactly one, so a mouse press with no touches does not start
                // a gesture here.
                if (Input.touchCount == 1)
                {
                    if (Input.GetMouseButtonDown(0))
                    {
                        lastMousePosition = Input.mousePosition;
                        // The UI check runs once at press time and holds for the whole gesture.
                        startedAsUIClick = IsUIClick;
                        if (!startedAsUIClick)
                        {
                            var worldCheckPoint = playerCamera.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, playerCamera.transform.position.z));
                            if (objectClicker != null)
                            {
                                // The press passes every collider under the point, while the
                                // release passes only the first hit.
                                objectClicker.SetOnPress(Physics2D.RaycastAll(worldCheckPoint, Vector2.zero, playerCamera.farClipPlane - playerCamera.nearClipPlane), worldCheckPoint, Input.mousePosition);
                            }
                            CurrentInputState = InputState.cameraMove;
                        }
                    }
                }
                else if (Input.touchCount == 2)
                {
                    // Two fingers from idle start a pinch, with this distance as the baseline.
                    lastTouchesDist = Vector2.Distance(Input.GetTouch(0).position, Input.GetTouch(1).position);
                    currentInputState = InputState.cameraZoom;
                }
                break;
        }
        // clicks
        if (CurrentInputState != InputState.nothing)
        {
            // Any active gesture cancels following, so user input takes over from a follow.
            if (currentFollowTarget != null)
            {
                StopFollowing();
            }
            // The gesture ends when every touch lifts; release is reported unless the gesture
            // began on UI, and the UI flag resets for the next press.
            if (Input.touchCount == 0)
            {
                CurrentInputState = InputState.nothing;
                if (!startedAsUIClick)
                {
                    var worldCheckPoint = playerCamera.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, playerCamera.transform.position.z));
                    if (objectClicker != null)
                    {
                        objectClicker.SetOnRelease(Physics2D.Raycast(worldCheckPoint, Vector2.zero, playerCamera.farClipPlane - playerCamera.nearClipPlane), worldCheckPoint, Input.mousePosition);
                    }
                }
                startedAsUIClick = false;
            }
        }
        // Spring-back runs only while idle, so a held pinch can keep its overshoot.
        if (CurrentInputState == InputState.nothing)
        {
            float size = playerCamera.orthographicSize;
            if (size > maxZoom)
            {
                // The overshoot used in the speed formula is capped at zoomBoundOffset, and the
                // step never passes maxZoom.
                float diff = Mathf.Min(size - maxZoom, zoomBoundOffset);
                float speed = Mathf.Max(zoomJumpSpeedMult * diff * diff, zoomJumpSpeedMin) * Time.deltaTime;
                var newSize = size - speed;
                if (newSize < maxZoom)
                {
                    newSize = maxZoom;
                }
                playerCamera.orthographicSize = newSize;
                CalcBounds();
                if (barkUiCamera != null)
                {
                    // The bark camera shifts by a third of the step, keeping its one-to-three
                    // relation instead of being reset.
                    barkUiCamera.orthographicSize -= speed / 3;
                }

            }
            else if (size < minZoom)
            {
                // Same easing in the other direction, stopping exactly at minZoom.
                float diff = Mathf.Min(minZoom - size, zoomBoundOffset);
                float speed = Mathf.Max(zoomJumpSpeedMult * diff * diff, zoomJumpSpeedMin) * Time.deltaTime;
                var newSize = size + speed;
                if (newSize > minZoom)
                {
                    newSize = minZoom;
                }
                playerCamera.orthographicSize = newSize;
                CalcBounds();
                if (barkUiCamera != null)
                {
                    barkUiCamera.orthographicSize += speed / 3;
                }
            }
        }
    }

    /// <summary>
    /// Moves the center from its current spot to dst clamped into the center limits, eased along
    /// focusCurve over a duration derived from the distance.
    /// </summary>
    private System.Collections.IEnumerator FocusSmoothCoroutine(Vector2 dst, float overrideTime = -1, bool choseFastest = false)
	{
        currentFocusTargetPosition = new Vector3(Mathf.Clamp(dst.x, leftMost, rightMost), Mathf.Clamp(dst.y, botMost, topMost) , playerCamera.transform.position.z);
        Vector3 startPos = new Vector3(playerCamera.transform.position.x, playerCamera.transform.position.y, playerCamera.transform.position.z);

		// duration is distanvce/speed_mult
		var baseDist = Vector2.Distance(startPos, currentFocusTargetPosition);
		// duration = distance / focusSpeed. An overrideTime >= 0 replaces it, or with choseFastest
		// only if shorter; e.g. distance 9 at speed 3 gives 3 s, so an override of 1 is used while
		// 5 keeps 3.
		var remainingDuration = baseDist / focusSpeed;
		if (overrideTime >= 0)
		{
			if (!choseFastest || (choseFastest && overrideTime < remainingDuration))
			{
				remainingDuration = overrideTime;
			}
		}
        var duration = remainingDuration;

        isFocusing = true;

        // A zero duration skips the loop and snaps straight to the target.
        while (remainingDuration > 0)
		{
            // Progress 1 - remaining / duration runs from 0 toward 1; the exact target is set
            // after the loop because the last frame may stop short.
            var v = focusCurve.Evaluate(1f - remainingDuration / duration);
            Vector3 newPos; 
            newPos.x = Mathf.Lerp(startPos.x, currentFocusTargetPosition.x, v);
            newPos.y = Mathf.Lerp(startPos.y, currentFocusTargetPosition.y, v);
            newPos.z = playerCamera.transform.position.z;
            playerCamera.transform.position = newPos;
            InternalCameraPosChanged();

            yield return null;
            remainingDuration -= Time.deltaTime;
        }
        playerCamera.transform.position = currentFocusTargetPosition;
        // The flag clears before the callback, so the callback can start a new focus right away.
        isFocusing = false;
        if (onFocusedCallback != null)
        {
            // The callback is cleared before it is invoked, so one it starts can store its own
            // callback without being lost.
            System.Action f = onFocusedCallback;
            onFocusedCallback = null;
            f();
        }
        InternalCameraPosChanged();
    }

    private System.Collections.IEnumerator FocusAndZoomCoroutine(Vector2 dst, float targetZoom, Vector3 offset, float overrideTime, bool choseFastest)
    {
        var startCameraSize = playerCamera.orthographicSize;
        currentZoomTarget = targetZoom;
        // Applies the target size briefly to get the limits and half-view for that zoom, then
        // restores the start size; the destination is therefore clamped to the limits valid after
        // zooming.
        playerCamera.orthographicSize = currentZoomTarget;
        CalcBounds();
        var topRight = playerCamera.ViewportToWorldPoint(new Vector3(1, 1, playerCamera.nearClipPlane));
        var bottomLeft = playerCamera.ViewportToWorldPoint(new Vector3(0, 0, playerCamera.nearClipPlane));
        var diag = topRight - bottomLeft;
        Vector3 delta = new Vector3(Mathf.Abs(diag.x) / 2 * (offset.x / 100), Mathf.Abs(diag.y) / 2 * (offset.y / 100));


		currentFocusTargetPosition = new Vector3(Mathf.Clamp(dst.x + delta.x, leftMost, rightMost), Mathf.Clamp(dst.y + delta.y, botMost, topMost), playerCamera.transform.position.z);

        playerCamera.orthographicSize = startCameraSize;
        CalcBounds();
        Vector3 startPos = new Vector3(playerCamera.transform.position.x, playerCamera.transform.position.y, playerCamera.transform.position.z);

        // duration is distanvce/speed_mult
        var baseDist = Vector2.Distance(startPos, currentFocusTargetPosition);
        // Same duration rule as FocusSmoothCoroutine: distance / focusSpeed, replaced by a
        // non-negative overrideTime, or with choseFastest only when shorter.
        var remainingDuration = baseDist / focusSpeed;
        if (overrideTime >= 0)
        {
            if (!choseFastest || (choseFastest && overrideTime < remainingDuration))
            {
                remainingDuration = overrideTime;
            }
        }
        var duration = remainingDuration;

        isFocusing = true;
        isZooming = true;
        while (remainingDuration > 0)
        {
            playerCamera.orthographicSize = Mathf.Lerp(
                   startCameraSize,
                   currentZoomTarget,
                   zoomCurve.Evaluate(1f - remainingDuration / duration)
            );
            var v = focusCurve.Evaluate(1f - remainingDuration / duration);
            Vector3 newPos;
            newPos.x = Mathf.Lerp(startPos.x, currentFocusTargetPosition.x, v);
            newPos.y = Mathf.Lerp(startPos.y, currentFocusTargetPosition.y, v);
            newPos.z = playerCamera.transform.position.z;
            // Scales the remaining gap to the target by current size / start size, so zooming in
            // pulls toward the target faster than the curve alone; e.g. at size 7.5 from 10, a
            // 4-unit gap becomes 3.
            var dissolv = playerCamera.orthographicSize / startCameraSize;
            newPos.x = currentFocusTargetPosition.x - dissolv * (currentFocusTargetPosition.x - newPos.x);
            newPos.y = currentFocusTargetPosition.y - dissolv * (currentFocusTargetPosition.y - newPos.y);
            playerCamera.transform.position = newPos;
            InternalCameraPosChanged();
            yield return null;
            remainingDuration -= Time.deltaTime;
        }
        // Exact final position and size are set after the loop, and the bounds are recomputed for
        // the final size.
        playerCamera.transform.position = currentFocusTargetPosition;
        playerCamera.orthographicSize = currentZoomTarget;
        CalcBounds();

        InternalCameraPosChanged();
        isFocusing = false;
        isZooming = false;
        if (onFocusedCallback != null)
        {
            System.Action f = onFocusedCallback;
            onFocusedCallback = null;
            f();
        }
    }

    private void OnApplicationPause(bool pauseStatus)
    {
        // On resume the camera snaps back to the main character if one exists, regardless of any
        // animation in progress.
        if (!pauseStatus && MainCharacter != null)
        {
            FocusOnObject(MainCharacter.FocusTransform);
        }
    }

    /// <summary>
    /// Tries to zoom in/out. Changes orthognal size directly, no animation.
    /// </summary>
    /// <returns><c>false</c>, if this method can`t be called in current context.</returns>
    /// <param name="targetZoom">Target zoom.</param>
    public bool TrySetZoom(float targetZoom)
    {
        // Refused only while a coroutine animates the camera. The size is clamped, then the bounds
        // are recomputed, then the position is reclamped; limits depend on size, so this order is
        // required.
        if (IsFocusing || IsZooming)
        {
            return false;
        }
        playerCamera.orthographicSize = Mathf.Clamp(targetZoom, minZoom, maxZoom);
        CalcBounds();
        playerCamera.transform.position = new Vector3(Mathf.Clamp(playerCamera.transform.position.x, leftMost, rightMost),
            Mathf.Clamp(playerCamera.transform.position.y, botMost, topMost), playerCamera.transform.position.z);
        InternalCameraPosChanged();
        return true;
    }
    /// <summary>
    /// Tries to zoom in/out. Changes orthognal size directly, no animation.
    /// </summary>
    /// <returns><c>false</c>, if this method can`t be called in current context.</returns>
    /// <param name="percents">Target zoom in percents.</param>
    public bool TrySetPercentZoom(float percents)
    {
        if (IsFocusing || IsZooming)
        {
            return false;
        }
        // Mathf.Lerp clamps its fraction, so percents below 0 or above 100 yield minZoom or
        // maxZoom.
        playerCamera.orthographicSize = Mathf.Lerp(minZoom, maxZoom, percents / 100);
        CalcBounds();
        playerCamera.transform.position = new Vector3(Mathf.Clamp(playerCamera.transform.position.x, leftMost, rightMost),
            Mathf.Clamp(playerCamera.transform.position.y, botMost, topMost), playerCamera.transform.position.z);
        InternalCameraPosChanged();
        return true;
    }

    public void ApplyMovingDescr(CameraMoveAnimDescr descr, Vector3 pos)
    {
        List<Vector3> list = new List<Vector3>();
        // Points are stored relative to descr.relativePosition; shifting them by pos -
        // relativePosition replays the path around pos, with z forced to the camera depth.
        var off = pos - descr.relativePosition;
        for (int i = 0; i < descr.points.Count; i++)
        {
            var point = descr.points[i] + off;
            point.z = playerCamera.transform.position.z;
            list.Add(point);
        }
        LTBezierPath path = new LTBezierPath(list.ToArray());
        // Runs without checking or setting the busy flags and without clamping to the center
        // limits.
        StartCoroutine(AnimMoveCoroutine(path, descr.duration, descr.easing));
    }

    IEnumerator AnimMoveCoroutine(LTBezierPath path, float duration, AnimationCurve easing)
    {
        var timeEst = 0f;
        // Time is added before sampling, so the first frame is already past 0. The exact end point
        // is set after the loop, and only that final move is flagged as a change.
        while (timeEst < duration)
        {
            timeEst += Time.deltaTime;
            transform.position = path.point(easing.Evaluate(timeEst / duration));
            yield return null;
        }
        transform.position = path.point(1);
        InternalCameraPosChanged();
    }
	/// <summary>
	/// Tries to zoom in/out smoothly.
	/// </summary>
	/// <returns><c>false</c>, if this method can`t be called in current context.</returns>
	/// <param name="zoomValue">Target zoom in percents.</param>
	/// <param name="zoomValueIsPercent">Specify if <code>zoomValue</code> is percent.</param>
	/// <param name="focusTransform">Focus transform. Zoom position will be clamped to same bounds.</param>
	/// <param name="offset">Offset. Specify central camera position.</param>
	/// <param name="OnComplete">On complete.</param>
	public bool TrySetZoomSmooth(float zoomValue, bool zoomValueIsPercent, Transform focusTransform, Vector3 offset, Action OnComplete, float time)
    {
        if (IsFocusing  || IsZooming)
        {
            return false;
        }
	 	var min = minZoom;
        var max = maxZoom;
        var delta = max - min;
        var zoomVal = zoomValueIsPercent ? min + (delta) * zoomValue / 100 : Mathf.Clamp(zoomValue, minZoom, maxZoom);

        var cameraSize = playerCamera.orthographicSize;
        if (time < 0)
        {
            // A negative time derives the duration from the fraction of the range to cover; e.g.
            // with range 2..10, zooming from 4 to 8 takes 4 / 8 * 4 = 2 seconds.
            time = Mathf.Abs(zoomVal - cameraSize) / delta * ZOOM_TWEEN_TIME;
        }

       StartCoroutine(SmoothZoomCoroutine(cameraSize, zoomVal, time, focusTransform, offset, OnComplete));
        return true;    
    }
    IEnumerator SmoothZoomCoroutine(float start, float target, float time, Transform focusTransform, Vector3 offset, System.Action OnComplete = null)
    {
        currentZoomTarget = target;
        isZooming = true;
        var totalTime = 0f;             // Total time to shange zoom
        // Each frame resizes, recomputes bounds, then either keeps the center or tracks
        // focusTransform plus offset (world units here, unlike the percent offsets elsewhere),
        // clamped to the new limits.
        while (totalTime < time)
        {
            // Time is added before sampling, and a zero time skips the loop entirely.
            totalTime += Time.deltaTime;                                    // Plus time from last visit

            playerCamera.orthographicSize = Mathf.Lerp(start, currentZoomTarget, zoomCurve.Evaluate(totalTime / time));
            CalcBounds();
            Vector3 newPos;
            if (focusTransform == null)
            {
                newPos = new Vector3(Mathf.Clamp(playerCamera.transform.position.x, leftMost, rightMost),
                    Mathf.Clamp(playerCamera.transform.position.y, botMost, topMost), playerCamera.transform.position.z);
            }
            else
            {
                newPos = new Vector3(Mathf.Clamp(focusTransform.position.x + offset.x, leftMost, rightMost),
                    Mathf.Clamp(focusTransform.position.y + offset.y, botMost, topMost), playerCamera.transform.position.z);
            }
            playerCamera.transform.position = newPos;
            InternalCameraPosChanged();
            yield return null;
        }
        isZooming = false;
        playerCamera.orthographicSize = currentZoomTarget;
        if (OnComplete != null)
        {
            OnComplete();
        }
    }

    private void SetCurrentZoom()
    {
        // calculating according to OverrideSettings
        minZoom = defaultMinZoom;
        maxZoom = defaultMaxZoom;

        DeviceStatus deviceStatus = DeviceStatus.Instance;
        // Without a DeviceStatus instance the defaults stay and the width limit below is skipped.
        if (deviceStatus == null)
        {
            return;
        }
        var deviceScreenSize = deviceStatus.ScreenSizeInInches;

        // Any entry whose minScreenSize less 0.01 the device size reaches qualifies, and the
        // highest threshold wins; e.g. thresholds 0, 7 and 10 on an 8-inch device pick 7.
        var bestScreenSize = float.MinValue;
        if(zoomOverrideSettings != null)
        //if size fits and better than previous - override
        for (int i=0; i< zoomOverrideSettings.Length; i++)
        {
            var sizeDelta = zoomOverrideSettings[i].minScreenSize - 0.01f;
            if (deviceScreenSize >= sizeDelta
                && bestScreenSize < sizeDelta)
            {
                minZoom = zoomOverrideSettings[i].minZoom;
                maxZoom = zoomOverrideSettings[i].maxZoom;
                bestScreenSize = sizeDelta;
            }
        }
        
        // limiting maxZoom
        var extendedXExt = (maxZoom + zoomBoundOffset) * Screen.width / Screen.height;
        var realExtHor = Mathf.Abs(leftMax) + Mathf.Abs(rightMax);
        if (extendedXExt * 2 > realExtHor)
        {
                maxZoom = realExtHor / 2 / Screen.width * Screen.height - zoomBoundOffset;
        }
    }

    /// <summary>
    /// Serializable so entries can be edited in the Inspector through zoomOverrideSettings.
    /// </summary>
    [System.Serializable] public class ScreenOverrideZoomSettings
    {
        /// <summary>
        /// Smallest screen size in inches, as reported by DeviceStatus, at which this entry
        /// applies.
        /// </summary>
        public float minScreenSize;
        public float minZoom = 2.8f;
        public float maxZoom = 10.7f;
    }
    /// <summary>
    /// Camera input state.
    /// </summary>
    private enum InputState
    {
        /// <summary>
        /// nothing is idle, cameraMove covers a press or drag, and cameraZoom covers a two-finger
        /// pinch.
        /// </summary>
        nothing,
        cameraMove,
        cameraZoom
    }
}
