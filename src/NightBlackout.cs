/*
 * Moves this object with touch input from inputReceiver, keeping it inside the camera view inset
 * by horizontal and vertical margins. On the first resume with an undecided result it activates
 * the blackout child. On preWin or win it plays each TweenAlpha under the blackout in reverse. A
 * one-time hint appears on that first resume if the regular scenario object is active and no saved
 * key exists. A drag of more than 0.5 world units hides the hint. TryFocusOn tweens the object
 * toward a point.
 */
using Assets.scripts.inGame.InGameCycleController;
using Assets.scripts.JewelBay.inGame;
using Assets.scripts.JewelBay.inGame.Scenarios;
using Assets.Modules.utils.singletone;
using UnityEngine;

public class NightBlackout : MonoBehaviour
{
    [SerializeField]
    private GameObject hintCollider;

    [SerializeField]
    private BlobController hintController;

    [SerializeField]
    private ScenariosSelector selector;

    [SerializeField]
    private GameObject blackout;

    [SerializeField]
    private InGame.PollingGridInputReceiver inputReceiver;

    private Vector3 _startPosition;

    private Vector3 _offsetToMouse;

    private float _zDistanceToCamera;


    private bool hintActive;

    private Camera cam;

    private Collider mainCollider;

    private Blob hintBlob;

    private AbstractInGameCycleController inGameCycleController;

    /// <summary>
    /// World-unit insets from the view edges used when clamping; OnEnable replaces horizontalBound
    /// with the tablet or mobile value.
    /// </summary>
    private float verticalBound = 1.5f;
    private float horizontalBound = 4;

    private float tabletHorizontal = 1.5f;
    private float mobileHorizontal = 2;

    /// <summary>
    /// Once stored, this key keeps the hint from showing again.
    /// </summary>
    private string PREFS_KEY = "NightHintShowed";

    /// <summary>
    /// Position at touch down, compared on release to decide whether the drag dismisses the hint.
    /// </summary>
    private Vector3 startPos = Vector3.zero;

    /// <summary>
    /// The target keeps this object's z and is clamped inside the inset view: if the view spans x
    /// from -5 to 5 with horizontalBound 2, x ends in [-3, 3]. The receiver's collider is off
    /// during the one-second tween so a drag cannot start mid-move, and comes back on completion.
    /// </summary>
    public void TryFocusOn(Vector3 worldPos)
    {
        worldPos = new Vector3(worldPos.x, worldPos.y, transform.position.z);
        var col = inputReceiver.GetComponent(typeof(Collider)) as Collider;
        // Viewport corners (0,0) and (1,1) give the visible world rectangle at a depth of minus
        // the main camera's z.
        Vector3 min = cam.ViewportToWorldPoint(new Vector3(0, 0, -Camera.main.transform.position.z));
        Vector3 max = cam.ViewportToWorldPoint(new Vector3(1, 1, -Camera.main.transform.position.z));
        worldPos = new Vector3(Mathf.Clamp(worldPos.x, min.x + horizontalBound, max.x - horizontalBound), Mathf.Clamp(worldPos.y, min.y + verticalBound, max.y - verticalBound), transform.position.z);
        col.enabled = false;
        LeanTween.move(gameObject, worldPos, 1).setOnComplete(() => { col.enabled = true; });
    }

    private void OnEnable()
    {
        // A 4:3 aspect uses the 1.5 inset; every other aspect uses 2.
        if (Assets.Modules.utils.DeviceStatus.DeviceStatus.Instance.AspectRatio == Assets.Modules.utils.DeviceStatus.DeviceStatus.AspectRatioSupport.Aspect4by3)
        {
            horizontalBound = tabletHorizontal;
        }
        else
        {
            horizontalBound = mobileHorizontal;
        }
        cam = NGUITools.FindCameraForLayer(gameObject.layer);
        inGameCycleController = SceneComponentProvider.GetComponent(typeof(PCInGameCycleController)) as PCInGameCycleController;
        // The handler unsubscribes itself on the first qualifying resume, so blackout activation
        // and the hint check happen once.
        inGameCycleController.CurrentInGameStateChangeEventHandler += StartIngameChangedStateHandler;

        blackout.SetActive(false);
        inputReceiver.MouseDownReceived += OnMouseDownReceived;
        inputReceiver.MouseDragReceived += OnMouseDragReceived;
        inputReceiver.MouseUpReceived += OnMouseUpReceived;
    }

    private void StartIngameChangedStateHandler(AbstractInGameCycleController.InGameState previous, AbstractInGameCycleController.InGameState newState)
    {
        if (newState == AbstractInGameCycleController.InGameState.resumed && inGameCycleController.CurrentGameResult == AbstractInGameCycleController.GameResult.unknown)
        {
            inGameCycleController.CurrentInGameStateChangeEventHandler -= StartIngameChangedStateHandler;
            inGameCycleController.CurrentGameResultChangeEventHandler += OnIngameResultChanged;

            blackout.SetActive(true);

            if (selector.RegularScenarioObject.activeSelf && !UserDataBinder.Instance.HasKey(PREFS_KEY))
            {
                ShowHint();
            }
        }
    }

    private void OnIngameResultChanged(AbstractInGameCycleController.GameResult prevResult, AbstractInGameCycleController.GameResult newResult)
    {
        if (newResult == AbstractInGameCycleController.GameResult.preWin || newResult == AbstractInGameCycleController.GameResult.win)
        {
            // Unsubscribes on the first preWin or win, so the fade-out plays once.
            inGameCycleController.CurrentGameResultChangeEventHandler -= OnIngameResultChanged;
            foreach (var item in blackout.GetComponentsInChildren(typeof(TweenAlpha)))
            {
                (item as TweenAlpha).PlayReverse();
            }
        }
    }

    private void OnMouseDownReceived(InGame.PollingGridInputReceiver receiver, InGame.PollingPlayerGridInputController.KnownTouch touchInfo)
    {
        _startPosition = transform.position;
        // The depth makes ScreenToWorldPoint land on the object's own plane, and the offset keeps
        // the grabbed point under the finger instead of snapping the centre to it.
        _zDistanceToCamera = _startPosition.z - cam.transform.position.z;
        _offsetToMouse = _startPosition - cam.ScreenToWorldPoint(new Vector3(touchInfo.currentScreenPosition.x, touchInfo.currentScreenPosition.y, _zDistanceToCamera));
        startPos = transform.position;
    }

    private void OnMouseDragReceived(InGame.PollingGridInputReceiver receiver, InGame.PollingPlayerGridInputController.KnownTouch touchInfo)
    {
        var wPos = cam.ScreenToWorldPoint(new Vector3(touchInfo.currentScreenPosition.x, touchInfo.currentScreenPosition.y, _zDistanceToCamera)) + _offsetToMouse;
        // Clamped the same way as TryFocusOn, but at the object's depth from cam.
        var min = cam.ViewportToWorldPoint(new Vector3(0, 0, _zDistanceToCamera));
        var max = cam.ViewportToWorldPoint(new Vector3(1, 1, _zDistanceToCamera));
        transform.position = new Vector3(Mathf.Clamp(wPos.x, min.x + horizontalBound, max.x - horizontalBound), Mathf.Clamp(wPos.y, min.y + verticalBound, max.y - verticalBound), transform.position.z);
    }

    private void OnMouseUpReceived(InGame.PollingGridInputReceiver receiver, InGame.PollingPlayerGridInputController.KnownTouch touchInfo)
    {
        _offsetToMouse = Vector3.zero;
        // A tap, or a drag of 0.5 world units or less, leaves the hint visible.
        if (hintActive && Vector3.Distance(startPos, transform.position) > 0.5f)
        {
            HideHint();
        }
    }

    private void ShowHint()
    {
        // The key is saved before display, so the hint is shown at most once per saved user data.
        UserDataBinder.Instance.SetInt(PREFS_KEY, 1);
        hintCollider.SetActive(true);
        hintActive = true;
        hintController.ExternalDisplay();
        // Stores the blob passed when the hint controller reports a display.
        hintController.BlobDisplayEvent += (b, whatever) =>
        {
            hintBlob = b;
        };
    }

    private void HideHint()
    {
        // Disables the hint collider and the hint blob; hintActive false stops later releases from
        // hiding it again.
        hintCollider.SetActive(false);
        hintController.HideBlob();
        hintActive = false;
    }
}
