/*
 * Extends the NGUI quest log window with star spending, a reward sequence for finished quests,
 * extra life and rewarded-video entries, and a tween that closes gaps in the table. OnOpenedWindow
 * lists quests, shows a hint and calls AbandonSuccesQuests, which plays hide and progress
 * animations on each template whose quest is ReadyToBeAbandoned. Their finished callbacks count up
 * until both counts match the total, and then TryGiveNextReward grants rewards one at a time,
 * re-entered from each reward callback. When nothing is left to grant, CollapseQuests slides the
 * remaining templates up and unlocks the window. questObjects and questObjectPositions are
 * parallel lists: index i of each refers to the same template.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Modules.PopupManager;
using Assets.Modules.utils.singletone;
using Assets.Scripts.Lobby;
using Lobby;
using PixelCrushers.DialogueSystem;
using PixelCrushers.DialogueSystem.NGUI;
using UnityEngine;

public class NGUIQuestLogWindowExtended : NGUIQuestLogWindow
{
	/// <summary>
	/// Reward keys handed to the video award popup: the first when the ads provider reports the
	/// last show as first in its sequence, the second otherwise.
	/// </summary>
	private const string FIRST_VIDEO_REWARD = "reward_ads_first";
	private const string NON_FIRST_VIDEO_REWARD = "reward_ads_series";
	public const string ADS_AWARD_EVENT_NAME = "ads_award_revent";
	private const string VideoAwardPopup = "VideoAwardPopup/VideoAwardPopup";
	private const int BASE_ICON_PPU = 100;

	/// <summary>
	/// Raised after the base close and after the PopupAppeared handler has been removed.
	/// </summary>
	public Action OnCloseWindow;
	public QuestLogOnQuestHint hint;
	public string animationTrigger = "Doit";
	public string rewardPopupResource = "Newaward/NewAwardPopup";
	public string lackStarsPopupResource = "NotEnoughStars/pca_notEnoughStarsPopup";
	
	[HeaderAttribute("Анимации")]
	public QuestLogAnimationController animationController;
	public GameObject animationTweenTarget;
	public AnimationCurve curve;
	
	public string questCompleteSoundEvent;
	public QuestLogWindowPopup popup;

	[SerializeField] private string noInternetPopup = "SyncPopups/NoInternetPopup/pc_NoInternetPopup";
	[SerializeField] private DialogueEventManagerListener listener;
	[SerializeField] private AnimationCurve tweenTableCurve;
	[SerializeField] private UIScrollView questsScroll;
	[SerializeField] private AdsQuestTemplate adsQuest;
	[SerializeField] private GameObject chestDescription;
	public CollectableLifesQuestLogController collectableLifesController;

	/// <summary>
	/// Both properties resolve their component on every access; questController can come back null,
	/// and the reward path checks for that.
	/// </summary>
	private DialogueSystemController dialogueController => DialogueManager.Instance;
	private BaseQuestController questController => ComponentProvider.GetProviderComponent(typeof(BaseQuestController)) as BaseQuestController;

	/// <summary>
	/// Filled by CalcPosition with local positions after the table has been repositioned, then
	/// rewritten by CollapseQuests as templates move into freed slots.
	/// </summary>
	private readonly List<Vector3> questObjectPositions = new List<Vector3>();
	/// <summary>
	/// Reset by AbandonSuccesQuests; rewards start only once both progress counters equal
	/// totalSuccesQuestCount.
	/// </summary>
	private int disapearedQuestCount;
	private int totalSuccesQuestCount;
	private int progressBarFilledCount;
	/// <summary>
	/// Blocks a second abandon click while one is pending; cleared when the player lacks stars so
	/// they can try again.
	/// </summary>
	private bool abandonButtonClicked;

	public override void CloseWindow(Action closedWindowHandler)
	{
		// Removes the handler that OnPopupResumed adds, so a closed window no longer replays the
		// hint.
		base.CloseWindow(closedWindowHandler);
		if (popup != null)
			popup.PopupAppeared -= OnPopupAppeared;
		
		if (OnCloseWindow != null)
			OnCloseWindow();
	}
	
	void OnPopupAppeared(Popup popup)
	{
		StartCoroutine(ShowHintCoroutine());
	}

	IEnumerator ShowHintCoroutine()
	{
		// Defers ShowHint by two frames after the popup appears.
		yield return null;
		yield return null;
		ShowHint();
	}

	protected override void Start()
	{
		base.Start();
		// When hosted by a popup, the main panel is switched on here instead of waiting for an
		// open call.
		if (popup != null)
			NGUITools.SetActive(mainPanel, true);

		// The coroutine's first yield returns control before Lock runs, so Lock always comes first
		// and UnLock follows about half a second later in real time, unaffected by time scale.
		StartCoroutine(ResetPosCoroutine());
		Lock();
	}

	IEnumerator ResetPosCoroutine()
	{
		yield return null;
		yield return null;
		if (questsScroll != null)
			questsScroll.ResetPosition();
		yield return new WaitForSecondsRealtime(0.5f);
		UnLock();
	}

	#region TemplateActions
	/// <summary>
	/// MakeQuest decides whether the quest can be taken. On success the template is matched by
	/// questName; if its star container is visible (the quest costs stars), a StarFly animation
	/// runs with the log locked and closes the window when it ends. Otherwise the button animation
	/// runs and then closes. On failure the lack-of-stars popup opens.
	/// </summary>
	public override void ConfirmAbandonQuest(string title, Action confirmAbandonQuestHandler)
	{
		if (isDoingSomething) return;
		if (questController.MakeQuest(title))
		{
			var questTemplate = questObjects.Find((q) => q.questName == title) as NGUIQuestTemplateExtended;
			if (questTemplate == null)
				Debug.LogErrorFormat("No Such quest {0}", title);
			if (questTemplate != null && questTemplate.StarObject != null)
			{
				if (questTemplate.disablinOnZeroContainer.gameObject.activeSelf)
				{
					QuestLogAnimation animation = animationController.GetAnimation("StarFly");
					if (animation != null)
					{
						animationController.LockQuestLog();
						animation.AnimationFinished += OnStarFlyAnimationFinished;
						animation.StartAnimation(questTemplate.gameObject);
					}
					else
					{
						DebugConsole.Log("Failed to get QuestLogAnimation StarFly");
					}
				}
				else
				{
					questTemplate.ApplayButtonAnim(CloseQuestLog);
				}
			}
		}
		else
		{
			abandonButtonClicked = false;
			Singleton<PopupManager>.Instance.OpenPopup(lackStarsPopupResource);
		}
	}

	protected void OnStarFlyAnimationFinished(object questLogAnimation)
	{
		var animation = questLogAnimation as QuestLogAnimation;
		if (animation == null)
		{
			return;
		}
		// Unsubscribes so a later StarFly run does not close the log twice.
		animation.AnimationFinished -= OnStarFlyAnimationFinished;
		animationController.UnlockQuestLog();
		CloseQuestLog();
	}

	protected void CloseQuestLog()
	{
		if (popup != null)
		{
			popup.onCloseButton();
		}
		else
		{
			Close();
		}
	}

	protected override void AddQuestToTable(QuestLogWindow.CustomQuestInfo questInfo)
	{
		if (questTable == null || questTemplate == null) return;

		// Each quest gets a fresh copy of the template; a copy without the extended component is
		// left in the table without being tracked.
		var templateGameObj = NGUITools.AddChild(questTable.gameObject, questTemplate.gameObject);

		var q = templateGameObj.GetComponent<NGUIQuestTemplateExtended>();

		if (q == null || !q.ArePropertiesAssigned)
		{
			if (DialogueDebug.LogWarnings)
				Debug.LogWarning(string.Format("{0}: {1} Not all properties are assigned in the template",
					DialogueDebug.Prefix, name));
			return;
		}

		NGUITools.SetActive(templateGameObj, true);

		q.parentWindow = popup;

		q.heading.text = questInfo.description.text;

		// Stars, state, title and name come from the current sub-quest when there is one; heading,
		// scene, icon and progress come from the parent quest.
		QuestLogWindow.CustomQuestInfo subQuestInfo = questInfo.currentSubQuestInfo != null
			? questInfo.currentSubQuestInfo
			: questInfo;

		// Zero or negative cost hides the star container and centres the label at x = 0;
		// ConfirmAbandonQuest later reads this container's active state to pick its animation.
		if (subQuestInfo.requiredStars <= 0)
		{
			q.disablinOnZeroContainer.gameObject.SetActive(false);
			q.label.transform.localPosition = new Vector3(0, q.label.transform.localPosition.y, q.label.transform.localPosition.z);
		}

		questObjects.Add(q);

		string waitTargetName = subQuestInfo.waitTarget;

		if (subQuestInfo.questState == QuestState.BuildingInProcess)
		{
			q.HideAbandonButton();

			// Rush is offered only in the quest's own scene and only for a rushable target;
			// otherwise the player gets a go-to button.
			if (DialogueManager.QuestSceneManager.IsThisCurrentScene(questInfo.questScene) &&
			    CanTargetBeRushed(waitTargetName))
				q.ShowRushButton(waitTargetName);
			else
				q.ShowGotoButton(waitTargetName, questInfo.questScene);
		}
		else if (subQuestInfo.questState == QuestState.ReadyToBeAbandoned)
		{
			q.HideAbandonButton();
		}
		else
		{
			q.StarsLabel.text = subQuestInfo.requiredStars.ToString();
		}

		// NaN marks missing progress, and the bar is set only when sub-quests exist.
		if (!float.IsNaN(questInfo.subQuestsProgress) && questInfo.subQuestsInfo.Length > 0)
			q.SetSubProgress(questInfo.subQuestsProgress);

		NGUIQuestTitle questTitle = q.abandonButton.GetComponent<NGUIQuestTitle>();

		questTitle.questTitle = subQuestInfo.title;

		UIEventListener.Get(q.abandonButton.gameObject).onClick += OnAbandonButtonClicked;

		Texture2D questTexture = questInfo.questIcon;

		// Fits the icon inside the slot without enlarging it. Example: slot 100x80, native 200x100
		// gives scale max(2, 1.25) = 2, so 100x50; a reverseTextureScale of 0.9 then gives 90x45.
		// An icon already smaller than the slot keeps its native size before the final multiply.
		if (questTexture != null && q.questImage != null)
		{
			float slotWidth = q.questImage.width;
			float slotHeight = q.questImage.height;

			q.questImage.mainTexture = questTexture;

			q.questImage.MakePixelPerfect();

			float iconWidth = q.questImage.width;
			float iconHeight = q.questImage.height;

			float scale = Mathf.Max(iconWidth / slotWidth, iconHeight / slotHeight);

			if (scale > 1)
			{
				q.questImage.width = (int) (q.questImage.width/scale);
				q.questImage.height = (int) (q.questImage.height/scale);
			}

			q.questImage.width = (int) (q.questImage.width*questInfo.reverseTextureScale);
			q.questImage.height = (int) (q.questImage.height*questInfo.reverseTextureScale);
		}

		// ConfirmAbandonQuest and the reward code look templates up and query state by this name.
		q.questName = subQuestInfo.title;
	}

	public override void OnAbandonButtonClicked(GameObject button)
	{
		// Ignores clicks while the window is busy or while an earlier click is still pending.
		if (isDoingSomething || abandonButtonClicked) return;

		abandonButtonClicked = true;
		base.OnAbandonButtonClicked(button);
	}

	protected override void OnConfirmAbandonQuest()
	{
		QuestLog.SetQuestState(SelectedQuest, abandonQuestState);
		// The broadcast uses DontRequireReceiver, so it succeeds when no object handles the
		// message; the abandon sequence plays only if one is defined.
		DialogueManager.Instance.BroadcastMessage("OnQuestTrackingDisabled", SelectedQuest,
			SendMessageOptions.DontRequireReceiver);

		var questAbandonSequence = QuestLog.GetQuestAbandonSequence(SelectedQuest);

		if (!string.IsNullOrEmpty(questAbandonSequence))
			DialogueManager.PlaySequence(questAbandonSequence);
	}
	#endregion
	protected override void OnOpenedWindow()
	{
		IsOpen = true;
		ShowQuests(QuestState.CanBeDone | QuestState.BuildingInProcess | QuestState.FinalState |
		           QuestState.ReadyToBeAbandoned);

		ShowHint();

		// The resume handler later hooks PopupAppeared so the hint can replay whenever the popup
		// shows again.
		popup.resumePopupEventHandler += OnPopupResumed;
		popup.pausePopupEventHandler += OnPopupPaused;

		// Runs after ShowQuests so the templates it animates are already built.
		AbandonSuccesQuests();
	}

	void MarkAsSeen(string questName)
	{
		var quest = DialogueManager.Instance.initialDatabase.GetQuest(questName);

		var questUserData = quest.questModel.UserData as QuestModelUserData;

		questUserData.CreateQuestSeenModification((int)QuestModelUserData.SeenState.FIRST_SEEN);
	}

	void OnPopupPaused(Popup obj)
	{
	}

	void OnPopupResumed(Popup popup)
	{
		// Unsubscribes itself, so each resume subscription adds at most one PopupAppeared handler.
		popup.resumePopupEventHandler -= OnPopupResumed;

		(popup as BaseNGUIPopup).PopupAppeared += OnPopupAppeared;
	}

	/// <summary>
	/// Two-stage hint kept in user prefs. The first time any CanBeDone quest exists, the first
	/// template is highlighted and the key is set to "1". Later, when FirstAwardClosed equals "1",
	/// the first CanBeDone template is highlighted and the flag moves to "2", so that hint shows
	/// once.
	/// </summary>
	void ShowHint()
	{
		var prefBinder = ComponentProvider.GetProviderComponent(typeof(UserDataBinder)) as UserDataBinder;
		if (QuestLog.GetAllQuests(QuestState.CanBeDone, false).Length > 0 && string.IsNullOrEmpty(prefBinder.GetString("QuestLogWindowHint", string.Empty)))
		{
			QuestLogAnimation animation = animationController.GetAnimation("hint");
			if (animation != null)
			{
				animation.StartAnimation(questObjects[0].gameObject);
				prefBinder.SavePrefsModifications("QuestLogWindowHint", "1");
			}
			else
			{
				DebugConsole.Log("Failed to get QuestLogAnimation: hint");
			}
		}
		else if (QuestLog.GetAllQuests(QuestState.CanBeDone, false).Length > 0 && prefBinder.GetString("FirstAwardClosed", string.Empty) == "1")
		{
			var notReceivedQuest = questObjects.Find((q) => QuestLog.GetQuestState(q.questName) == QuestState.CanBeDone);
			QuestLogAnimation animation = animationController.GetAnimation("hint");
			if (animation != null)
			{
				animation.StartAnimation(notReceivedQuest.gameObject);
				prefBinder.SavePrefsModifications("FirstAwardClosed", "2");
			}
			else
			{
				DebugConsole.Log("Failed to get QuestLogAnimation hint");
			}
		}
	}

	private void CalcPosition()
	{
		questObjectPositions.Clear();
		for (int i = 0; i < questObjects.Count; i++)
		{
			questObjectPositions.Add(questObjects[i].transform.localPosition);
		}
	}

	/// <summary>
	/// Order matters: life and ads entries are appended after regular quests, Reposition lays the
	/// whole table out, and CalcPosition then replaces any positions recorded by the TryAdd methods
	/// with final local ones. An empty quest list shows the chest description and adds no extras.
	/// </summary>
	public override void OnQuestListUpdated()
	{
		ClearQuestTable();

		if (Quests.Count != 0)
		{
			chestDescription.SetActive(false);
			AddQuestsToTable();
			TryAddLifeQuests();
			TryAddAdsQuest();
			questTable.Reposition();
			CalcPosition();
		}
		else
		{
			chestDescription.SetActive(true);
		}
		if (activeQuestsButton != null)
			activeQuestsButton.isEnabled = !IsShowingActiveQuests;

		if (completedQuestsButton != null)
			completedQuestsButton.isEnabled = IsShowingActiveQuests;
	}

	public void DoSecondCrutchAction()
	{
	}

	public void AbandonSuccesQuests()
	{
		// Counters are cleared before any early return so a stale count cannot trigger rewards.
		disapearedQuestCount = 0;
		totalSuccesQuestCount = 0;
		progressBarFilledCount = 0;
		if (animationController == null)
		{
			DebugConsole.Log("fix quest log");
			return;
		}
		QuestLogAnimation progressAnimation = animationController.GetAnimation("Progress");
		if (progressAnimation == null)
		{
			DebugConsole.Log("Failed to get QuestLogAnimation Progress");
			return;
		}
		QuestLogAnimation hideTemplateAnimation = animationController.GetAnimation("HideTemplate");
		if (hideTemplateAnimation == null)
		{
			DebugConsole.Log("Failed to get QuestLogAnimation HideTemplate");
			return;
		}
		foreach (var quest in questObjects)
		{
			QuestState questState = QuestLog.GetQuestState(quest.questName);
			// States are tested as bit flags, so a quest counts when ReadyToBeAbandoned is set
			// among other flags.
			if ((questState & QuestState.ReadyToBeAbandoned) != 0)
				totalSuccesQuestCount++;
		}
		if (totalSuccesQuestCount == 0)
			return;
		// Locking happens once, when a completed quest is found; the matching UnLock comes from
		// OnTemplateHideAnim after the collapse tween, so every early return before this point
		// leaves the window unlocked.
		Lock();
		// Every template reports its own hide, so the hide handler is added once and removed after
		// the last one. The progress animation may report once for all quests started so far, so
		// its handler is added once per quest and each finished callback removes one copy; the
		// counts stay balanced only if every started animation reports back.
		hideTemplateAnimation.AnimationFinished += FinishHideTemplate;
		foreach (var quest in questObjects)
		{
			QuestState questState = QuestLog.GetQuestState(quest.questName);
			if ((questState & QuestState.ReadyToBeAbandoned) != 0)
			{
				hideTemplateAnimation.StartAnimation(quest.gameObject);
				progressAnimation.AnimationFinished += OnProgressAnimationFinished;
				progressAnimation.StartAnimation(quest.gameObject);
			}
		}
	}

	void OnProgressAnimationFinished(object questLogAnimation)
	{
		var animation = questLogAnimation as QuestLogAnimation;
		if (animation == null)
		{
			return;
		}
		animation.AnimationFinished -= OnProgressAnimationFinished;
		// Each callback removes one copy of the handler and records one filled bar.
		progressBarFilledCount++;
		TryGiveRewards();

	}

	void FinishHideTemplate(object questLogAnimation)
	{
		var animation = questLogAnimation as QuestLogAnimation;
		if (animation == null)
		{
			return;
		}
		disapearedQuestCount++;
		// The handler stays attached until the last expected hide has reported.
		if (disapearedQuestCount >= totalSuccesQuestCount)
			animation.AnimationFinished -= FinishHideTemplate;
		TryGiveRewards();
	}

	private void TryGiveRewards()
	{
		// Rewards wait for both sets of animations. Example: with a total of 2, the callbacks
		// arrive in any order and only the fourth one passes this check.
		if (disapearedQuestCount != totalSuccesQuestCount || progressBarFilledCount != totalSuccesQuestCount)
			return;
		
		TryGiveNextReward();
	}

	/// <summary>
	/// Grants at most one reward per call. Quests already rewarded are abandoned on the spot; the
	/// first unrewarded one opens the reward popup and returns, and its callback abandons it and
	/// calls back in. Once the list gives no unrewarded quest, the location reward is considered.
	/// </summary>
	private void TryGiveNextReward()
	{
		var questNames = QuestLog.GetAllQuests(QuestState.ReadyToBeAbandoned, true);
		for (int i = 0; i < questNames.Length; i++)
		{
			var quest = DialogueManager.MasterDatabase.GetQuest(questNames[i]);
			if (quest == null)
			{
				DebugConsole.Log("Failed to get quest " + questNames[i]);
				continue;
			}
			if (QuestRewardUtility.IsRewardReceived(quest))
			{
				if (questController != null)
					questController.AbandonQuest(questNames[i]);
			}
			else
			{
				QuestRewardUtility.TryGiveReward(quest, rewardPopupResource, OnRewardReceived);
				return;
			}
		}
		// Every branch that gives no location reward collapses the table, and the collapse ends in
		// UnLock, so the lock from AbandonSuccesQuests is released.
		ProgressViewQuestLogAnimation animation =
			animationController.GetAnimation("Progress") as ProgressViewQuestLogAnimation;
		if (animation == null)
		{
			DebugConsole.Log("Failed to get progressAnimation");
			CollapseQuests(OnTemplateHideAnim);
			return;
		}
		
		if (animation.progressBar.currentLocation == null)
		{
			DebugConsole.Log("Current location is null", animation.progressBar);
			CollapseQuests(OnTemplateHideAnim);
			return;
		}

		// A location reward is offered only once the bar's target progress has reached 1.
		if (animation.progressBar.targetProgress < 1)
		{
			CollapseQuests(OnTemplateHideAnim);
			return;
		}
		

		var location = animation.progressBar.currentLocation;

		if (!QuestRewardUtility.IsRewardReceived(location))
		{
			// The callback re-enters this method, and the received check then routes it to the
			// collapse.
			QuestRewardUtility.TryGiveReward(location, rewardPopupResource, OnRewardReceived);
		}
		else
		{
			CollapseQuests(OnTemplateHideAnim);
		}
			
	}

	private void OnRewardReceived(Quest quest)
	{
		if (questController == null)
		{
			// Collapses anyway so the window is not left locked.
			DebugConsole.Log("QuestController is null");
			CollapseQuests(OnTemplateHideAnim);
			return;
		}
		questController.AbandonQuest(quest.Name);
		TryGiveNextReward();
	}
	
	private void OnRewardReceived(Location location)
	{
		TryGiveNextReward();
	}

	/// <summary>
	/// Closes gaps left by hidden templates. Inactive entries are dropped from both lists and their
	/// slots queued; each later active template takes the oldest queued slot and queues its own.
	/// Example: slots p0, p1, p2 with template 0 hidden: template 1 moves to p0 and template 2 to
	/// p1. Moves are staggered by 0.1 s, and the callback fires 0.1 s after the last move ends,
	/// ignoring time scale.
	/// </summary>
	public void CollapseQuests(Action callback)
	{
		float delay = 0;
		var objectPositions = new List<Vector3>();
		int counter = 0;
		while (counter < questObjectPositions.Count)
		{
			if (questObjects[counter].gameObject.activeInHierarchy)
			{
				if (objectPositions.Count > 0)
				{
					var tmp = questObjectPositions[counter];
					questObjectPositions[counter] = objectPositions[0];
					objectPositions.RemoveAt(0);

					objectPositions.Add(tmp);
					LeanTween.moveLocal(questObjects[counter].gameObject, questObjectPositions[counter], 0.5f)
						.setDelay(delay)
						.setEase(tweenTableCurve).setIgnoreTimeScale(true);
					delay += 0.1f;
				}
				counter++;
			}
			else
			{
				objectPositions.Add(questObjectPositions[counter]);
				questObjectPositions.RemoveAt(counter);
				questObjects.RemoveAt(counter);
			}
		}
		
		LeanTween.delayedCall(0.5f + delay, callback).setIgnoreTimeScale(true);
	}

	void OnTemplateHideAnim()
	{
		// Balances the Lock taken in AbandonSuccesQuests.
		UnLock();
	}

	private void TryAddAdsQuest()
	{
		var adsProvider =
			ComponentProvider.GetProviderComponent(typeof(Ads.AdvertisementProvider)) as
				Ads.AdvertisementProvider;

		// The ads entry is added only when a provider exists and a video is available; it goes
		// after the life entries.
		if (adsProvider != null && adsProvider.IsVideoAvailable())
		{
			var obj = NGUITools.AddChild(questTable.gameObject, adsQuest.gameObject);
			var questTemplate = obj.GetComponent(typeof(AdsQuestTemplate)) as AdsQuestTemplate;
			questTemplate.watchButtonClickEvent += WatchAdsButtonClick;
			obj.SetActive(true);
			questObjectPositions.Add(obj.transform.position);
			questObjects.Add(questTemplate);
		}
	}

	private void TryAddLifeQuests()
	{
		// The controller builds its own templates; they are only appended here so they take part
		// in positioning and collapse.
		collectableLifesController.AddCollectableLifes();
		var lifeQuests = collectableLifesController.currentTemplates;
		for (int i = 0, count = lifeQuests.Count; i < count; i++)
		{
			var lifeQuest = lifeQuests[i];
			questObjectPositions.Add(lifeQuest.transform.position);
			questObjects.Add(lifeQuest);
		}
	}

	void WatchAdsButtonClick()
	{
		var adsProvider =
			ComponentProvider.GetProviderComponent(typeof(Ads.AdvertisementProvider)) as
				Ads.AdvertisementProvider;
		// The video is shown only when connectivity is verified; any other status opens the
		// no-internet popup.
		if (Singleton<InternetReachabilityVerifier>.Instance.status ==
		    InternetReachabilityVerifier.Status.NetVerified)
		{
			adsProvider.Show(RewardedVideoClosed);
		}
		else
		{
			Singleton<PopupManager>.Instance.OpenPopup(noInternetPopup);
		}
	}

	void OpenVideoAwardPopup(string reward)
	{
		// The reward key reaches the popup through ObjectiveInit once it has opened.
		Singleton<PopupManager>.Instance.OpenPopup(VideoAwardPopup,
			delegate(Popup popup) { popup.ObjectiveInit(reward); });
	}

	void RewardedVideoClosed(bool adsSuccessfullyShown)
	{
		if (adsSuccessfullyShown)
		{
			var adsProvider =
				ComponentProvider.GetProviderComponent(typeof(Ads.AdvertisementProvider)) as
					Ads.AdvertisementProvider;
			if (adsProvider.LastShowIsFirstInSequence())
				OpenVideoAwardPopup(FIRST_VIDEO_REWARD);
			else
				OpenVideoAwardPopup(NON_FIRST_VIDEO_REWARD);
			// When no further video is available, the ads entry is destroyed and removed from both
			// lists at the same index, keeping them aligned.
			if (!adsProvider.IsVideoAvailable())
			{
				int index = questObjects.FindIndex((q) => q is AdsQuestTemplate);
				if (index >= 0)
				{
					if (questObjects[index] != null)
					{
						UnityEngine.Object.Destroy(questObjects[index].gameObject);
					}
					questObjects.RemoveAt(index);
					if (index < questObjectPositions.Count)
						questObjectPositions.RemoveAt(index);
				}
			}
		}
	}

	private bool CanTargetBeRushed(string waitTargetName)
	{
		// A target that is missing or is not a static iso object logs an error and yields false,
		// which leads to the go-to button.
		var o = IsoFieldController.Instance.GetIsoFieldObjectByName(waitTargetName) as AbstractIsoStaticObject;
		if (o == null)
		{
			Debug.LogError("Field doesnt have wait target: " + waitTargetName);
			return false;
		}

		return o.CanBeRushed;
	}
}
