/*
 * Extends a Dialogue System NGUI quest row with stars, an image, a sub-progress bar, rush and
 * go-to buttons, and animator-driven animations. Animation callbacks collect in onAnimationEnd.
 * They run once, and the queue is cleared, when NotifyOnAnimEnd is called, or at once if there is
 * no animator. The rush button finds a building by name and opens its rush popup. It then listens
 * for the rush, which is handled like a go-to click. A go-to click either focuses the camera on
 * the target in the current quest scene or loads that scene with the target passed along. In both
 * cases it then closes the parent window.
 */
using System;
using Assets.Modules.PopupManager;
using Assets.Modules.utils.singletone;
using Assets.Scripts.Lobby;
using PixelCrushers.DialogueSystem;
using PixelCrushers.DialogueSystem.NGUI;
using UnityEngine;

public class NGUIQuestTemplateExtended : NGUIQuestTemplate
{
 
    /// <summary>
    /// NotifyOnAnimEnd raises this after the private onAnimationEnd queue has run.
    /// </summary>
    public event Action AnimationEnd;
    public UILabel StarsLabel;
    public UITexture questImage;
    public UIButton rushButton;
    public UIButton gotoButton;
    public UIProgressBar subProgressBar;
    [Header("Анимации")]
    public Animator animator;
    public string dissapeaerAnimTrigger = "QT_Done";
    public string buttonAnimTrigger = "QT_DOit";
    /// <summary>
    /// These are callbacks queued by the Applay methods. Every place that invokes the queue also
    /// sets it to null, so each queued callback runs at most once.
    /// </summary>
    private Action onAnimationEnd;
    public Transform StarObject;
    public Transform label;

    public Transform disablinOnZeroContainer;
    
	
    public void ApplayDisapearAnimation(Action OnAnimEnd)
    {
        // The caller's callback is added before the animator check, so it runs in both branches.
        // With an animator, the deactivation is added after it and so runs last.
        onAnimationEnd += OnAnimEnd;

        if (animator != null)
        {
            animator.SetTrigger(dissapeaerAnimTrigger);
            onAnimationEnd += () => gameObject.SetActive(false);
        } 
        else
        {
                
            // With no animator, everything queued so far runs now, including callbacks from
            // earlier calls that were still waiting.
            if (onAnimationEnd != null) onAnimationEnd();
            onAnimationEnd = null;
        }            
    }

    public void ApplayButtonAnim(Action OnAnimEnd)
    {
        onAnimationEnd += OnAnimEnd;

        if (animator != null)
        {                                      
            animator.SetTrigger(buttonAnimTrigger);
            // Once the button animation ends, the abandon button inherited from the base template
            // is hidden.
            onAnimationEnd += () =>
            {
                if (abandonButton != null && abandonButton.gameObject != null)
                {
                    abandonButton.gameObject.SetActive(false);
                }
            };
        }
        else
        {

            if (onAnimationEnd != null) onAnimationEnd();
            onAnimationEnd = null;
        }
    }

    /// <summary>
    /// The private queue runs and is cleared before AnimationEnd subscribers are told. AnimationEnd
    /// subscribers are never removed here.
    /// </summary>
    public void NotifyOnAnimEnd()
    {
        if (onAnimationEnd != null)
            onAnimationEnd();
        onAnimationEnd = null;

        if (AnimationEnd != null)
            AnimationEnd();

    }

    /// <summary>
    /// The row only counts as set up when the base fields, StarsLabel and questImage are all
    /// assigned.
    /// </summary>
    public override bool ArePropertiesAssigned
    {
        get
        {
            return base.ArePropertiesAssigned &&
                   StarsLabel != null &&
                   questImage != null;
        }
    }

    private string rushTarget;
    private string isoObjectName;
    private AbstractIsoStaticObject isoObject;
    private QuestSceneManager.QuestScene questScene;
    public QuestLogWindowPopup parentWindow;

    /// <summary>
    /// Both rush and go-to handling read this stored building name later.
    /// </summary>
    public void ShowRushButton(string rushTarget)
    {
        this.rushTarget = rushTarget;
        rushButton.gameObject.SetActive(true);
    }

    public void OnRushButtonClicked()
    {

        isoObject =
            BaseIsoFieldController.Instance.GetIsoFieldObjectByName(rushTarget) as AbstractIsoStaticObject; //ищем здание

        if (isoObject == null)
        {
            Debug.LogError(rushTarget + " not found, or not isoStatic");
            return;
        }


        // When the building is rushed, the go-to handler runs. The subscriptions are dropped once
        // the parent window closes or another popup appears.
        isoObject.BuildingObject.OnRushed += OnGotoButtonClicked;
        parentWindow.ClosedAction += StopListeningRushEvent;
        parentWindow.PopupAppeared += StopListeningRushEvent;


        isoObject.ShowRushPopup();
    }

    public void ShowGotoButton(string rushTarget, QuestSceneManager.QuestScene questScene)
    {
        // This shares the rushTarget field with ShowRushButton, so the last call decides the
        // target.
        this.rushTarget = rushTarget;
        this.questScene = questScene;
        gotoButton.gameObject.SetActive(true);
    }

    /// <summary>
    /// NGUI progress bar values run from 0 to 1.
    /// </summary>
    public void SetSubProgress(float progress)
    {
        subProgressBar.gameObject.SetActive(true);
        subProgressBar.value = progress;
    }


    #region BUTTON HANDLING

    /// <summary>
    /// The Popup argument only matches the window events' signature and is ignored.
    /// </summary>
    private void StopListeningRushEvent(Popup popup)
    {
        if (parentWindow != null)
        {
            parentWindow.ClosedAction -= StopListeningRushEvent;
            parentWindow.PopupAppeared -= StopListeningRushEvent;
        }
        if (isoObject != null)
        {
            isoObject.BuildingObject.OnRushed -= OnGotoButtonClicked;
        }
    }

    private void OnGotoButtonClicked()
    {


        // In the quest's own scene, the camera focuses on the target. Otherwise the target name is
        // handed to LobbyToLobbyPasser before the quest scene loads.
        if (DialogueManager.QuestSceneManager.IsThisCurrentScene(questScene))
        {
            var cameraControllerBase = SceneComponentProvider.GetComponent(typeof(CameraController)) as CameraController;
            if (cameraControllerBase != null)
            {
                IsoFieldObject isoObject = IsoFieldController.Instance.GetIsoFieldObjectByName(rushTarget);
                if (isoObject != null) cameraControllerBase.TryFocusOnObjectSmooth(isoObject.FocusTransform, null, Vector3.zero);
            }

        }
        else
        {
            DialogueManager.QuestSceneManager.LobbyToLobbyPasser.focusTarget = rushTarget;
            DialogueManager.QuestSceneManager.LoadScene(questScene);
        }

        // The quest log window closes in both branches.
        parentWindow.onCloseButton();
    }

    #endregion

}
