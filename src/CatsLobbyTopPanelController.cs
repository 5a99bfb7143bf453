/*
 * Drives the lobby's top resource panel, which shows gold, lives, stars and rum, and decides where
 * and whether those items are shown. Start subscribes to scene changes, popup open and close,
 * dialogue UI show and hide, and image-select show and hide. Each popup change re-parents the item
 * transforms between regularParent and overlayParent according to the active popup's name, and
 * toggles the add buttons. CheckVisibility is the shared decision point. It enables
 * regularParent's children only when the active scene is listed in showOnScenes and no
 * conversation, dialogue UI or image-select UI is showing. It also runs base.Start lazily once the
 * scene is past the preloader.
 */
using Assets.Modules.PopupManager;
using Assets.Modules.utils.singletone;
using Assets.scripts.JewelBay.lobby.Map;
using Assets.scripts.Models;
using PixelCrushers.DialogueSystem;
using PixelCrushers.DialogueSystem.NGUI;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class CatsLobbyTopPanelController : LobbyTopPanelController
{
    [SerializeField]
    public UILabel RumAmountLabel;

    [SerializeField]
    private CatsShopPopupButton openPopupButton;

    // working scenes for amounts panel
    [SerializeField]
    private GameSettingsModule.GameScenes[] showOnScenes;

    [SerializeField]
    private Transform regularParent;

    [SerializeField]
    private Transform overlayParent;

    [SerializeField]
    private SparkController sparkController;


    [Header("Items")]
    [Header("Gold")]
    [SerializeField]
    public Transform gold;

    [SerializeField]
    public Transform goldTweenObject;

    [SerializeField]
    public Vector3 goldTweenObjectPosition;

    [Header("Lives")]
    [SerializeField]
    public Transform lives;

    [Header("Stars")]
    [SerializeField]
    public Transform stars;

    [Header("Add buttons")]
    [SerializeField]
    private GameObject[] addButtons;

    [SerializeField]
    private UIButton[] buttons;

    [SerializeField]
    private NGUIDialogueUI dialogueUI;

    [SerializeField]
    private List<ParticleSystem> particles;

    protected ResourceUserData rumResource;

    protected override void SetLifesLabel()
    {
        // A negative life count is shown as "0". TimeLabel is overwritten with "max" only once
        // lives reach IncrementalMaxValue; otherwise it keeps whatever text it already has.
        LifesAmountLabel.text = _currentUserLifes < 0 ? "0" : string.Format("" + _currentUserLifes);
        if (_currentUserLifes >= _lifeResource.IncrementalMaxValue)
            TimeLabel.text = "max";
    }

    protected override void GetUserResources()
    {
        base.GetUserResources();
        rumResource = _modelManager.RumResource.ResourceUserData;
        rumResource.ValueChangedEvent += OnRumValueChanged;
        // Invoked once by hand so the rum label is filled right away. The -1 argument is ignored
        // by the handler.
        OnRumValueChanged(-1);
    }

    private void OnRumValueChanged(int oldValue)
    {
        SetLabel(RumAmountLabel, rumResource.Value);
    }

    public void OnPanelClick()
    {
        if (openPopupButton != null)
        {
            openPopupButton.Click();
        }
    }

    public void ShowStarAddAnim()
    {
        Animator anim = stars.GetComponent(typeof(Animator)) as Animator;
        anim.SetTrigger("StarStop");
    }

    public void ShowGoldAddAnim()
    {
        Animator anim = gold.GetComponent(typeof(Animator)) as Animator;
        anim.SetTrigger("CoinsStop");
    }

    protected override void Start()
    {
        UnityEngine.SceneManagement.SceneManager.activeSceneChanged += OnSceneChanged;
        Singleton<PopupManager>.Instance.setPopupEventHandler += ProcessPopupChange;
        Singleton<PopupManager>.Instance.PopupClosed += ProcessPopupChange;

        // When the dialogue UI root is an NGUIUIRoot, its UIShowing and UIHidden events drive Hide
        // and Show. Otherwise the DialogueManager's conversation start and end events are used
        // instead, so only one of each pair is subscribed.
        var ngUIUI = dialogueUI.UIRoot as NGUIUIRoot;

        if (ngUIUI != null)
        {
            ngUIUI.UIShowing += Hide;
        }
        else
        {
            DialogueManager.Instance.ConversationStartedEvent += OnConversationStarted;
        }

        if (ngUIUI != null)
        {
            ngUIUI.UIHidden += Show;
        }
        else
        {
            DialogueManager.Instance.ConversationEndedEvent += OnConversationFinished;
        }

        ImageSelectUI.instance.SelectUIShown += SelectUIShown;
        ImageSelectUI.instance.SelectUIHidden += SelectUIHidden;

        // Applies the initial visibility for the current scene and UI state.
        CheckVisibility();
    }

    private void SelectUIHidden(ImageSelectUI obj)
    {
        CheckVisibility();
    }

    private void SelectUIShown(ImageSelectUI obj)
    {
        Hide();
    }

    private void Hide()
    {
        gold.gameObject.SetActive(false);
        stars.gameObject.SetActive(false);
        lives.gameObject.SetActive(false);
        // Resets the gold tween object's offset, which SetupItemsByPopup may have moved for the
        // second shop popup.
        goldTweenObject.localPosition = Vector3.zero;
    }

    private void Show()
    {
        gold.gameObject.SetActive(true);
        stars.gameObject.SetActive(true);
        lives.gameObject.SetActive(true);
        goldTweenObject.localPosition = Vector3.zero;
        // Show re-enables all three items, but CheckVisibility can immediately hide
        // regularParent's children again if the scene or an open UI does not allow them.
        CheckVisibility();
    }

    private void OnConversationFinished(ConversationController obj)
    {
        Show();
    }

    private void OnConversationStarted()
    {
        Hide();
    }

    private void ProcessPopupChange(Popup obj)
    {
        if (Singleton<PopupManager>.Instance == null)
        {
            return;
        }

        var popup = Singleton<PopupManager>.Instance.ActivePopup;

        // With no active popup the name stays empty. No Contains check matches an empty string, so
        // SetupItemsByPopup falls through to its final else branch.
        string popupName = string.Empty;

        if (popup != null)
        {
            popupName = popup.name;
        }

        SetupItemsByPopup(popupName);
    }

    private void SetupItemsByPopup(string name)
    {
        // Every popup change first returns all items to the regular layer and re-enables the add
        // buttons, so the previous popup's layout does not carry over.
        MoveItemsToDefaultLayer();
        SetAddButtons(true);

        // The order of these branches matters. "cats_ShopPopup2" also contains "cats_ShopPopup",
        // so it must be tested first. Otherwise that popup would take the gold, lives and stars
        // branch and skip the tween offset.
        if (name.Contains("cats_ShopPopup2"))
        {
            MoveToOverlay(gold);
            SetAddButtons(false);
            goldTweenObject.localPosition = goldTweenObjectPosition;
        }
        else if (name.Contains("cats_questLogPopup"))
        {
            MoveToOverlay(lives);
            MoveToOverlay(stars);
            SetAddButtons(false);
        }
        else if (name.Contains("cats_ShopPopup") || name.Contains("pc_LevelCompletePopup") || 
                name.Contains("pc_LevelChestCompletePopup") || name.Contains("pc_GetLifes") || 
                name.Contains("BuildRushPopup") || name.Contains("NewAwardPopup") || 
                name.Contains("pc_levelEventCompletePopup"))
        {
            MoveToOverlay(gold);
            MoveToOverlay(lives);
            MoveToOverlay(stars);
            SetAddButtons(false);
        }
        else if (name.Contains("pca_notEnoughStars") || name.Contains("pc_LevelTargetsPopup"))
        {
            MoveToOverlay(stars);
            SetAddButtons(false);
        }
        else if (name.Contains("pc_PreLosePopup") || name.Contains("pc_LevelFailedPopup") ||
                name.Contains("hardLvl_buyAmulets") || name.Contains("ats_buyAmulets") || 
                name.Contains("pc_BuyHammerPopup"))
        {
            MoveToOverlay(gold);
            MoveToOverlay(lives);
            // For these popups the stars are hidden outright instead of being moved to the
            // overlay.
            stars.gameObject.SetActive(false);
            SetAddButtons(false);
        }
        else if (name.Contains("pc_findChest") || name.Contains("OpenChests") || name.Contains("ChestAwardPopup"))
        {
            // Chest popups leave every item in the regular layer and only disable the add buttons.
            SetAddButtons(false);
        }
        else
        {
            // FreezeGoldUpdates is cleared and visibility re-evaluated only when no listed popup
            // is active.
            FreezeGoldUpdates = false;
            CheckVisibility();
        }
    }

    private void SetAddButtons(bool v)
    {
        for (int i = 0; i < addButtons.Length; i++)
        {
            addButtons[i].SetActive(v);
            var go = addButtons[i].transform.parent;
            // Turning an active parent off and on makes Unity run OnDisable and OnEnable on it and
            // its active children. Inactive parents are left untouched.
            if (go.gameObject.activeSelf)
            {
                go.gameObject.SetActive(false);
                go.gameObject.SetActive(true);
            }
        }

        for (int i = 0; i < buttons.Length; i++)
        {
            // Disabling the UIButton components stops them from handling clicks while an overlay
            // popup is open.
            buttons[i].enabled = v;
        }
    }

    private void MoveItemsToDefaultLayer()
    {
        gold.parent = regularParent;
        lives.parent = regularParent;
        stars.parent = regularParent;

        // Each item is deactivated and reactivated after re-parenting so its components go through
        // OnDisable and OnEnable under the new parent.
        gold.gameObject.SetActive(false);
        gold.gameObject.SetActive(true);

        lives.gameObject.SetActive(false);
        lives.gameObject.SetActive(true);

        stars.gameObject.SetActive(false);
        stars.gameObject.SetActive(true);

        if (goldTweenObject != null)
        {
            goldTweenObject.localPosition = Vector3.zero;
        }
    }

    private void MoveToOverlay(Transform item)
    {
        item.parent = overlayParent;
        item.gameObject.SetActive(false);
        item.gameObject.SetActive(true);
    }

    private void CheckVisibility()
    {
        // Unity's overloaded equality makes "this == null" true after the component is destroyed,
        // so event callbacks arriving afterwards return early.
        if (this == null || gameObject == null)
        {
            return;
        }

        // isSubLayer becomes true only if the active scene maps to an entry in showOnScenes. An
        // active conversation, a displayed NGUI dialogue or an active image-select UI then forces
        // it back to false.
        bool isSubLayer = false;
        Scene activeScene = SceneManager.GetActiveScene();
        string activeSceneName = activeScene.name;

        if(!gameObject.activeSelf)
        {
            return;
        }

        // Base initialisation runs here, guarded by isStarted, the first time visibility is
        // checked in any scene other than the preloader.
        if (GameSettingsModule.SceneGameSettings.Instance[activeSceneName] != GameSettingsModule.GameScenes.Preloader && !isStarted)
        {
            base.Start();
        }

        for (int i = 0; i < showOnScenes.Length; i++)
        {
            if (GameSettingsModule.SceneGameSettings.Instance[activeSceneName] == showOnScenes[i])
                isSubLayer = true;
        }

        if (DialogueManager.Instance != null && DialogueManager.Instance.IsConversationActive)
            isSubLayer = false;

        if (dialogueUI != null)
        {
            var ngUIUI = dialogueUI.UIRoot as NGUIUIRoot;
            if (ngUIUI != null)
            {
                if (ngUIUI.IsDisplayed)
                    isSubLayer = false;
            }
        }

        if (ImageSelectUI.instance != null && ImageSelectUI.instance.gameObject.activeSelf)
            isSubLayer = false;

        // The result is applied only to regularParent's children, so items currently moved to
        // overlayParent keep their state.
        for (int i = 0; i < regularParent.childCount; i++)
        {
            if (regularParent.GetChild(i) == null || regularParent.GetChild(i).gameObject == null)
                continue;
            regularParent.GetChild(i).gameObject.SetActive(isSubLayer);
        }
    }

    private void OnSceneChanged(Scene oldScene, Scene newScene)
    {
        // On a scene change, gold updates are unfrozen and every listed particle object is
        // deactivated before visibility is recomputed for the new scene.
        FreezeGoldUpdates = false;
        foreach(ParticleSystem sys in particles)
        {
            sys.gameObject.SetActive(false);
        }
        CheckVisibility();
    }
}
