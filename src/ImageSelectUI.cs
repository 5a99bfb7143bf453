/*
 * Runs a picker that lets the player choose among the player-selectable states of an iso object,
 * then applies the state, buys it through a purchase request, or starts building it. Show locks
 * the object clicker and starts WaitAndInit, which resolves the target, fills a reusable pool of
 * OptionView toggles and tweens the panel in; toggle callbacks preview the chosen state on the
 * target. Accept and close lead through FinishCustomizing or Hide to MakeDisappearance, whose
 * delayed OnHidden restores lobby buttons, iso alives and the idle manager, then runs the caller's
 * callback. The flags field set by Show steers most branches: sequence mode hands control back and
 * forth with the dialogue UI and camera, build mode builds instead of switching state,
 * freeSelection skips payment and showTutorial routes input to the tutorial.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Assets.Modules.utils;
using Assets.Modules.utils.singletone;
using Assets.Scripts.Lobby;
using Assets.scripts.moduleImplementations.GEManagerImpl.geModelManager.models;
using Assets.modules.Sounds;

using PixelCrushers.DialogueSystem;

using UnityUtils.GameEventModule;
using UnityEngine;
using UnityEngine.Purchasing;

public class ImageSelectUI : MonoBehaviour
{
	/// <summary>
	/// Values are single bits that combine, and each check below tests one bit with (flags &amp; X)
	/// != 0; for example build | showTutorial (12) turns on both build and tutorial behaviour.
	/// </summary>
	[Flags]
	public enum ImageSelectionFlags
	{
		none			 = 0,
		isSequence		 = 1,
		freeSelection	 = 2,
		build            = 4,
		showTutorial     = 8,
	}

	/// <summary>
	/// Replaced on each Show and read by every later step up to OnHidden, including the delayed
	/// tween and camera callbacks.
	/// </summary>
	private ImageSelectionFlags flags;
	
	private const float THROW_BUTTONS_FACTOR = 0.125f;
	
	/// <summary>
	/// Template cloned under targetGrid by CreateOptionView whenever the pool has fewer views than
	/// selectable states.
	/// </summary>
	public OptionView optView;
	public UIGrid targetGrid;
	/// <summary>
	/// Last option whose toggle switched on; accept, FinishCustomizing and Hide read its state
	/// name.
	/// </summary>
	public OptionView currentSelection;
	public UIButton acceptButton;
	public UIButton declineButton;
	public Transform gridBackground;	

	public ImageSelectTutorial tutorial;

	/// <summary>
	/// Root object being customized, resolved in WaitAndInit; preview, customize and state-change
	/// calls all go to it.
	/// </summary>
	private AbstractIsoStaticObject target;
	private Action callback;
	/// <summary>
	/// Kept across shows: WaitAndInit reuses views by index and only adds new ones when needed, and
	/// HideInternals deactivates them all on close.
	/// </summary>
	private List<OptionView> options=new List<OptionView>();

    [Header("Исчезновение зависимых объектов")]
    public float dependableAlphaDuration = 1f;
    
    [Header("Параметры твина кнопок")]
    public UIWidget container;
    public UIWidget acceptFrom;
    public UIWidget acceptTo;
    public UIWidget declineFrom;
    public UIWidget declineTo;
    public AnimationCurve buttonsCurve;
    public float buttonsTime;
    
    [Header("Параметры твина грида")]
    public UIWidget gridFrom;
    public UIWidget gridTo;
    public AnimationCurve gridCurve;
    public float gridTime;

    public AnimationCurve dependableAlphaCurve;
    
    public AnimationCurve isoStateEase;
    public AnimationCurve isoStateScaleEase;
    [Header("Твин выпадения исо статиков")]
    public float alphaTime = 1.25f;
    public float tweenTime = 1.35f;
    public float scaleTime = 0.7f;
    public float startPositionVerticalOffset = 5f;

    public AnimationCurve alphaAppearCurve;
    [Header("Твин альфа исо статиков")]
    public float alphaAppearDuration = 0.7f;
    [Space]
    public float compositeAppearDelay = 0.1f;

    public event Action<ImageSelectUI> SelectUIShown;
    public event Action<ImageSelectUI> SelectUIHidden;

    protected AbstractGEUserDataManager UserDataManager
    {
        get { return (ComponentProvider.GetProviderComponent(typeof(AbstractGEManager)) as AbstractGEManager).getUserDataManager(); }
    }
    
    protected virtual ResourceModel Currency
    {
        get
        {
            // Looked up on each read, with no caching; CreateProductModel uses the resulting gold
            // model to build the negative price modification.
            AbstractGEManager gemanager = ComponentProvider.GetProviderComponent(typeof (AbstractGEManager)) as AbstractGEManager;
            BaseGEModelManager modelManager = gemanager.getModelManager() as BaseGEModelManager;
            return (ResourceModel) modelManager.getModelByName(typeof (ResourceModel), "gold");
        }
    }

    protected IsoIdleManager IdleManager
    {
        get { return SceneComponentProvider.GetComponent(typeof (IsoIdleManager)) as IsoIdleManager; }
    }

    protected CameraController CameraController
    {
        get { return SceneComponentProvider.GetComponent(typeof (CameraController)) as CameraController; }
    }

	public static ImageSelectUI instance = null;

	public ImageSelectUI()
	{
		// Assigned when the component is constructed, so the most recently created ImageSelectUI
		// is the one OfferLobbyController checks for visibility.
		instance = this;
	}
	
	public void Show(string isoObjectName, ImageSelectionFlags flags, Action callback = null)
	{
        // Sent before the target is looked up, so listeners receive the show event even if
        // WaitAndInit later finds no object.
        SendSelectUIShowEvent(isoObjectName, (flags & ImageSelectionFlags.build) != 0);

		this.flags = flags;
		this.callback = callback;

		// The clicker lock is released in Hide, or in WaitAndInit when the object is missing.
		ObjectClicker.Instance.Lock();

		// Starting the coroutine on CoroutineRunner lets it run while this GameObject is inactive,
		// as it is between HideInternals and MakeAppearance.
		CoroutineRunner.Instance.StartCoroutine(WaitAndInit(isoObjectName));

		// Barks stay hidden for the whole session; Hide calls ShowAll.
		IsoStaticBuildBark.HideAll();
	}

    /// <summary>
    /// The tutorial is told first, even with nothing selected. Picking the current state just
    /// closes; an unbought state without freeSelection goes through a purchase request, and a
    /// refused purchase leaves the picker open; any other case applies at once and plays the click
    /// sound.
    /// </summary>
    public void OnAcceptButtonClick()
    {
        if ((flags & ImageSelectionFlags.showTutorial) != 0)
        {
            tutorial.OnAcceptClicked();
        }
        
		if (currentSelection == null)
		{
			return;
		}

		if (currentSelection.state.name == target.CurrentState.name)	// Если выбираеться этот же самый вариант то закрыть 
			Hide();
		else if (!currentSelection.state.alreadyBought && (flags & ImageSelectionFlags.freeSelection) == 0)
		{
		    // Filled by CreateProductModel from the target's build modification.
		    int price;
			ProductModel pm = CreateProductModel(currentSelection.state.name, out price);
            
		    if (IsoSaveManager.Instance.RequestPurchase(pm, price))
            {
                ResetCameraAndFinishCustomizing();
            }
        }
        else
        {
            ResetCameraAndFinishCustomizing();
			Singleton<AudioManager>.Instance.SoundController.Play("AcceptButtonClick");
        }
    }

    #region callbacks
    
    public void OnSelectionChange(OptionView newSelection)
    {
        // UIToggle.current is the toggle raising this notification, and switching to another
        // toggle in a group also notifies the one turning off; this check keeps that one from
        // becoming the selection.
        if (!UIToggle.current.value)
        {
            return;
        }
        
        currentSelection = newSelection;
        target.ShowPreview(newSelection.state.name);
        PlaySelectionSound(newSelection.state);

		if ((flags & ImageSelectionFlags.showTutorial) != 0)
		{
			tutorial.OnSelectionChanged(newSelection);
		}
    }

    private void PlaySelectionSound(StateOfISO state)
    {
		// Only alpha and crossAlpha states play a sound here; buildingObject and fall states are
		// silent.
		switch (state.customizeType)
		{
			case IsoBuildingObjectFactory.BuildType.buildingObject:
				break;
			case IsoBuildingObjectFactory.BuildType.fall:
				break;
			case IsoBuildingObjectFactory.BuildType.alpha:
                PlayAlphaAppearAnimAudio();
				break;
			case IsoBuildingObjectFactory.BuildType.crossAlpha:
                PlayAlphaAppearAnimAudio();
				break;
		}
    }

    private void PlayFallAppearAnimAudio()
    {
        Singleton<AudioManager>.Instance.SoundController.Play("IsoObjectFall");
    }

    private void PlayAlphaAppearAnimAudio()
    {
        Singleton<AudioManager>.Instance.SoundController.Play("IsoObjectAlpha");
    }
    
    /// <summary>
    /// Only the tutorial hears raw clicks; the actual selection arrives through OnSelectionChange.
    /// </summary>
    public void OnClick(OptionView clicked)
    {
        if ((flags & ImageSelectionFlags.showTutorial) != 0)
        {
            tutorial.OnSelectionChanged(clicked);
        }
    }
    
    public void OnCloseButton()
    {
        // Resets the selection to the option matching the target's current state, so the hide
        // event reports the unchanged state; with no match the last selection is kept.
        for (int i = 0; i < options.Count; i++)
        {
            if (options[i].state.name == target.CurrentState.name)
            {
                currentSelection = options[i];
                break;
            }
        }
        
        Hide();
    }


    /// <summary>
    /// Given to BuildIsoStaticState as its callback, so in build mode the picker starts closing
    /// only once the build has begun.
    /// </summary>
    private void OnBuildStarted(AbstractIsoStaticObject o)
    {
        Hide();
    }
    #endregion

    /// <summary>
    /// Builds a consumable in-game product with id "IsoStateProduct." + target name + "." + state,
    /// e.g. "IsoStateProduct.Tower.Red". Its modifications come from the target and its currency
    /// cost is -price gold, so a price of 50 gives a -50 change. Returns null if the target has no
    /// modification for the state.
    /// </summary>
    private ProductModel CreateProductModel(string selectedState, out int price)
    {
        List<UDModification> modList = null;
        price = -1;
        
        if (!target.GetBuildModification(selectedState, (flags & ImageSelectionFlags.build) != 0, out modList, out price))
        {
            DebugConsole.Log("Attempt to create udModification for nonexisting state\n"
                             + "object: " + target.Name + "\n"
                             + "state: " + selectedState);
            return null;
        }
        ProductModel pm = new ProductModel(-1, "IsoStateProduct." + target.Name + "." + selectedState); 
        pm.description = "Iso object state change product"; 
        pm.title = "IsoStateProduct_Title"; 
        pm.RealPrice = false; 
        pm.PurchaseType = ProductType.Consumable; 
        pm.modifications = modList; 
        pm.inGameCurrencyModifications = Currency.ResourceUserData.CreateModificationByValue(-price);
        // Price strings are left empty; the actual cost is carried by inGameCurrencyModifications.
        ProductPriceModel ppm = new ProductPriceModel(-1, "IsoStateProductPriceModel"); 
        ppm.product = pm; 
        ppm.product_id = pm.Id; 
        ppm.currency = string.Empty; 
        ppm.price = string.Empty; 
        pm.Price = ppm;
        return pm;
    }

    /// <summary>
    /// Waits for the iso field to initialise, then fills options. If the object is missing the
    /// callback runs at once and the UI never opens, after the clicker and idle manager are released.
    /// </summary>
    private IEnumerator WaitAndInit(string isoObjectName)
    {
        // Paused with this component as the key; resumed with the same key in OnHidden or in the
        // missing-object branch.
        IdleManager.StopIdleManager(this);

        // Checks once per frame until the iso field reports it is initialized.
        while (!IsoFieldController.Instance.Initialized)
        {
            yield return null;
        }

        target = IsoFieldController.Instance.GetIsoFieldObjectByName(isoObjectName) as AbstractIsoStaticObject;
        
        if (target == null)
        {
            Debug.LogErrorFormat("Can't find IsoObject with name {0}", isoObjectName);
            
            ObjectClicker.Instance.Unlock();
            IdleManager.ResumeIdleManager(this);
            
            if (callback != null)
            {
                callback();
            }
            
            yield break;
        }

        // The picker works on the top parent, so selecting a child part customizes the whole
        // composite object.
        target = target.TopParent;
        
        target.StartCustomize();
        if (target.hideOthersOnCustomize)
        {
            IsoFieldController.Instance.DisableIsoAlives();
        }

        if ((flags & ImageSelectionFlags.isSequence) == 0)
        {
            IdleManager.SoftStopAllIdleActivity();
        }

        // optInd counts only selectable states, so options[i] holds the i-th selectable state, not
        // StateList[i]; e.g. states A (hidden), B, C fill options[0] with B and options[1] with C.
        int optInd = 0;
        foreach (StateOfISO iter in target.StateList)
        {
            if (!iter.isSelectableByPlayer)
            {
                continue;
            }
            
            if (optInd >= options.Count)
            {
                CreateOptionView();
            }

            AddOptionView(iter, optInd);
            optInd++;
        }

        if (declineButton != null)
        {
            // Decline is hidden in sequence mode, so a dialogue-driven pick can only end through
            // accept.
            declineButton.gameObject.SetActive((flags & ImageSelectionFlags.isSequence) == 0);
        }

        MakeAppearance();

        // Build mode starts with the first selectable option switched on.
        if ((flags & ImageSelectionFlags.build) != 0)
        {
            options[0].toggle.value = true;
        }

        // Sequence mode closes the dialogue panel, frees the camera and records its position and
        // zoom so ResetCameraAndFinishCustomizing can return there.
        if ((flags & ImageSelectionFlags.isSequence) != 0)
        {
            DialogueManager.DialogueUI.Close();
            DialogueManager.AllowCameraControl();
            
            startCameraPosition = CameraController.TargetOrCurrentPosition;
            startCameraZoom = CameraController.TargetOrCurrentZoomPercent;
        }
    }    

    private void AddOptionView(StateOfISO state, int ind)
    {
        if (state == null)
        {
            Debug.LogError("state is null");
            return;
        }
        
        options[ind].gameObject.SetActive(true);
        options[ind].Init(state, (flags & ImageSelectionFlags.build) != 0);
        // Exactly the option matching the target's current state starts checked.
        options[ind].toggle.Set(options[ind].state.name == target.CurrentState.name);
        
        if ((flags & ImageSelectionFlags.showTutorial) != 0)
        {
            // With the tutorial running, the player cannot switch toggles directly.
            options[ind].toggle.enabled = false;
        }
    }

    private void CreateOptionView()
    {
        options.Add(NGUITools.AddChild(targetGrid.gameObject, optView.gameObject).GetComponent(typeof (OptionView)) as OptionView);
    }

    Vector2 startCameraPosition;
    float startCameraZoom;
    
    /// <summary>
    /// In sequence mode camera control goes back to the dialogue system and the camera glides to
    /// the recorded spot over 1.5, with FinishCustomizing as the completion callback.
    /// </summary>
    private void ResetCameraAndFinishCustomizing()
    {
        if ((flags & ImageSelectionFlags.isSequence) != 0)
        {
            DialogueManager.ForbidCameraControl();

            if (CameraController.IsBusy)
            {
                DebugConsole.Log("Somehow camera is busy during selectui", onlyUnityConsole: false);
                FinishCustomizing();
            }

            CameraController.TryFocusAndZoomSmooth(startCameraPosition, startCameraZoom, true,
                                                   FinishCustomizing, 1.5f);
        }
        else
        {
            FinishCustomizing();
        }
    }

    private void FinishCustomizing()
    {
        // Build mode disables input and leaves closing to OnBuildStarted; otherwise the state
        // changes immediately and the picker hides.
        if ((flags & ImageSelectionFlags.build) != 0)
        {
            DisableButtons();
            IsoFieldController.BuildIsoStaticState(target, currentSelection.state.name, -1f, OnBuildStarted);
        }
        else
        {
            IsoFieldController.ChangeIsoStaticObjectState(target, currentSelection.state.name);
            Hide();
        }
    }
    
    private void Hide()
    {
        // Buttons go inactive first so nothing can be clicked during the exit tween; the hide
        // event carries the selected state's name.
        DisableButtons();
        ObjectClicker.Instance.Unlock();
        target.StopCustomize();        
        SendSelectUIHideEvent(target.Name, currentSelection.state.name, (flags & ImageSelectionFlags.build) != 0);

        MakeDisappearance();
        
        IsoStaticBuildBark.ShowAll();
    }

    private void DisableButtons()
    {
        acceptButton.isEnabled = false;
        declineButton.isEnabled = false;

        for (int i = options.Count - 1; i >= 0; i--)
        {
            options[i].toggle.enabled = false;    
        }
    }

    /// <summary>
    /// Deactivates the root and every pooled view so the next Show starts with all options hidden;
    /// in sequence mode the dialogue panel reopens and, for an AbstractDialogueUI, the conversation
    /// continues.
    /// </summary>
    private void HideInternals()
    {
        LobbyButtonsToggler.ShowAll();
        
        gameObject.SetActive(false);
        
        for (int i = 0; i < options.Count; i++)
        {
            options[i].gameObject.SetActive(false);
        }

        if ((flags & ImageSelectionFlags.isSequence) != 0)
        {
            DialogueManager.DialogueUI.Open();
            
            if (DialogueManager.DialogueUI is AbstractDialogueUI)
            {
                (DialogueManager.DialogueUI as AbstractDialogueUI).OnContinue();
            }
        }
    }

    private void MakeAppearance()
    {
        LobbyButtonsToggler.HideAll();        
        
        gameObject.SetActive(true);
        
        acceptButton.isEnabled = true;
		declineButton.isEnabled = true;
        
        // Anchors are refreshed and the grid repositioned before the tweens read the marker
        // positions, so start and end points match the current layout.
        container.ResetAndUpdateAnchors();
        acceptFrom.ResetAndUpdateAnchors();
        acceptTo.ResetAndUpdateAnchors();
        declineFrom.ResetAndUpdateAnchors();
        declineTo.ResetAndUpdateAnchors();
        gridFrom.ResetAndUpdateAnchors();
        gridTo.ResetAndUpdateAnchors();
        
        targetGrid.Reposition();
        
        SomeLocalTween(acceptButton.gameObject, acceptFrom.transform.localPosition, acceptTo.transform.localPosition,
                         buttonsTime, buttonsCurve);
        SomeLocalTween(declineButton.gameObject, declineFrom.transform.localPosition, declineTo.transform.localPosition,
                         buttonsTime, buttonsCurve);
        SomeLocalTween(gridBackground.gameObject, gridFrom.transform.localPosition, gridTo.transform.localPosition, gridTime,
                         gridCurve);

        if (SelectUIShown != null)
        {
            SelectUIShown(this);
        }

        if ((flags & ImageSelectionFlags.showTutorial) != 0)
        {
			// Accept stays off and the tutorial waits for the longer of buttonsTime and gridTime,
			// e.g. 0.4 and 0.6 gives 0.6, so it starts after the panel has slid in.
			acceptButton.isEnabled = false;
			LeanTween.delayedCall(buttonsTime > gridTime ? buttonsTime : gridTime, ShowTutorial);
        }
    }

    private void ShowTutorial()
    {
        tutorial.ShowTutorial(this, options);
    }
    
    private void SomeLocalTween(GameObject targetObject, Vector3 from, Vector3 to, float duration, AnimationCurve animCurve)
    {
        // Snapping to the start point first means a tween never begins from wherever an earlier
        // one left the object.
        targetObject.transform.localPosition = from;
            
        LeanTween
        .moveLocal(targetObject, to, duration)
        .setEase(animCurve);
    }
    
    private void MakeDisappearance()
    {
        // Only visible options play their blob animation in reverse; pooled inactive views are
        // skipped.
        for (int i = options.Count-1; i >= 0; i--)
        {
            if (options[i].gameObject.activeInHierarchy)
            {
                options[i].blob.PlayReverse();
            }
        }
        
        SomeLocalTween(acceptButton.gameObject, acceptTo.transform.localPosition, acceptFrom.transform.localPosition,
                         buttonsTime, buttonsCurve);
        SomeLocalTween(declineButton.gameObject, declineTo.transform.localPosition, declineFrom.transform.localPosition,
                         buttonsTime, buttonsCurve);
        SomeLocalTween(gridBackground.gameObject, gridTo.transform.localPosition,
                         gridFrom.transform.localPosition, gridTime, gridCurve);

        // OnHidden waits for the longer slide, matching the delay used for the tutorial on
        // appearance.
        LeanTween.delayedCall(buttonsTime > gridTime ? buttonsTime : gridTime, OnHidden);
    }

    private void OnHidden()
    {
        HideInternals();
        
        if (SelectUIHidden != null)
        {
            SelectUIHidden(this);
        }
        
        IsoFieldController.Instance.EnableIsoAlives();
        IdleManager.ResumeIdleManager(this);

        // The caller's callback runs last, after the panel is inactive and SelectUIHidden has
        // fired.
        if (callback != null)
        {
            callback();
        }
    }

	private void SendSelectUIHideEvent(string objectName, string stateName, bool isBuilding)
	{
		// RegisterGameEvent is called on each send to get the event id; the hide event also
		// carries the chosen state's name.
		GameEventManager gm = (GameEventManager)ComponentProvider.GetProviderComponent(typeof(GameEventManager));
		GameEventsArgs args = new GameEventsArgs(null);
		args.SetArg("Type", "IsoActionEvent");
		args.SetArg("IsoActionEventType", "ImageSelectUI");
		args.SetArg("Build", isBuilding);
		args.SetArg("IsoObjectName", objectName);
		args.SetArg("IsoObjectStateName", stateName);
		gm.Notify(gm.RegisterGameEvent("ImageSelectUIHide"), args);
	}

	private void SendSelectUIShowEvent(string objectName, bool isBuilding)
	{
		GameEventManager gm = (GameEventManager)ComponentProvider.GetProviderComponent(typeof(GameEventManager));
		GameEventsArgs args = new GameEventsArgs(null);
		args.SetArg("Type", "IsoActionEvent");
		args.SetArg("IsoActionEventType", "ImageSelectUI");
		args.SetArg("Build", isBuilding);
		args.SetArg("IsoObjectName", objectName);
		gm.Notify(gm.RegisterGameEvent("ImageSelectUIShow"), args);
	}

	void Awake()
	{
		// Registers under its own type so other code can look the picker up through
		// ComponentProvider.
		ComponentProvider.RegisterComponent(typeof(ImageSelectUI), this);
	}
}
