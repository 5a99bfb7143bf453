/*
 * Runs the level-win popup. SetUpWinPopup finds the lobby top panel, freezes its gold display,
 * reads gold before and after CalculateReward grants the reward, and fills the header labels,
 * while playWinAnim counts the gained gold up on goldImages. A non-silent hide starts
 * StartCoinsAnimation: coins fly along splines from startPos to the panel's gold label and the
 * main star flies to its stars label. StopCoinsAnimation then writes the final gold and unfreezes
 * the panel, and base.hide waits for CalcHideDelay. After hiding, the popup destroys itself on the
 * next active-scene change, and Start fades in a cat model.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Modules.utils.singletone;
using Assets.scripts.Controllers.UserProfileControllers;
using Assets.scripts.inGame.InGameCycleController;
using Assets.scripts.JewelBay;
using Assets.scripts.JewelBay.lobby;
using Assets.scripts.JewelBay.lobby.Map;
using Assets.scripts.lobby.popups;
using Facebook.Unity;
using GEM;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityUtils.GameEventModule;
using LobbyTopPanelController = Assets.scripts.JewelBay.lobby.Map.LobbyTopPanelController;

public class CatsWinPopup : WinPopup {

	//Для кошачьего попапа

	[SerializeField] private GameObject _scorePanel;
	[SerializeField]
	private GameObject _additionalContent;
	[SerializeField]
	private GameObject _additionalContentContainer;
	[SerializeField]
	private SocialFriendsGrid _socialGrid;
	[SerializeField]
	private GameObject _goldAnim;
	
	[SerializeField]
	private UILabel goldImages;

	[SerializeField]
	protected Animator[] animators;
	[SerializeField][Header("Для полета монеток")]
	private List<GameObject> startPos;
	private GameObject finishPos;
	[SerializeField]
	private List<GameObject> coinsObj;
	[SerializeField]
	private float coinsStartScale = 0.1f;
	[SerializeField]
	private float coinsFinishScale = 0.2f;
	[SerializeField]
    private float coinsFlyDelay;
	[SerializeField]
    private float coinsFlyDuration;
	[SerializeField]
    private AnimationCurve coinsFlyCurve;
	[SerializeField]
    private AnimationCurve scaleCurve;
	[SerializeField][Header("Для полета звезды")]
	private GameObject starMain;
	private GameObject startDestination;
	[SerializeField]
	private float starMoveDelay;
	[SerializeField]
	private float starMoveTime;
	[SerializeField]
	private AnimationCurve starMoveCurve;
	[Header("Элементы HeaderPanel")]
	private UILabel energyLabel;
	protected UILabel starLabel;
	[Header("Элементы Кота")]
	[SerializeField]
	private GameObject catPrefab;

	[SerializeField]
	private GameObject catParent;

	[SerializeField]
	private RuntimeAnimatorController catRuntimeAnimatorController;

	[SerializeField]
	private float catVisibleTime = 3f;

	private List<int> scoresOnStars;
	private int score;
	private int goldToShow2;
	private int coinsBeforeReward;
	private int coinsAfterReward;

	/// <summary>
	/// Bonus per pre-win step count, indexed directly by that count in CalculateReward (5 steps
	/// gives 2). The 36 entries cover counts 0 to 35, and larger counts extend the last value by
	/// formula.
	/// </summary>
	private int[] bombNum =
	{
		0, //1
		1, //2
		1, //3
		1, //4
		2, //5
		2, //6
		2, //7
		3, //8
		3, //9
		3, //10
		3, //11
		3, //12
		4, //13
		4, //14
		4, //15
		5, //16
		5, //17
		5, //18
		5, //19
		6, //20
		6, //21
		6, //22
		7, //23
		7, //24
		7, //25
		7, //26
		8, //27
		8, //28
		8, //29
		9, //30
		9, //31
		9, //32
		9, //33
		10, //34
		10,
		10
	};

	/// <summary>
	/// Longest of the coin flight (delay plus duration) and the star flight, plus one second; with
	/// coins at 0.5 + 1 and the star at 0.3 + 1.5 it is max(1.5, 1.8) + 1 = 2.8.
	/// </summary>
	public override float PreHideDelay
	{
		get
		{
			return Mathf.Max(coinsFlyDelay + coinsFlyDuration, starMoveDelay + starMoveTime) + 1;
		}
	}

	private GEM.CommonGEModelManager _modelManager;

	/// <summary>
	/// Looked up on every access, so the coin and star completion callbacks reach whichever top
	/// panel is provided at that moment; null when the provided component is not a
	/// CatsLobbyTopPanelController.
	/// </summary>
	private CatsLobbyTopPanelController topPanel
	{
		get {
			return ComponentProvider.GetProviderComponent(typeof(LobbyTopPanelController)) as CatsLobbyTopPanelController;
		}
	}

	/// <summary>
	/// The four resource getters share the lazily cached model manager, filled from the provided
	/// AbstractGEManager on first use; each then reads one resource's user value without checking
	/// that the cache was filled.
	/// </summary>
	private int GetUserCoins()
	{
		if (_modelManager == null)
		{
			AbstractGEManager manager = ComponentProvider.GetProviderComponent(typeof(AbstractGEManager)) as AbstractGEManager;
			if (manager != null)
				_modelManager = manager.getModelManager() as CommonGEModelManager;
		}
		
		return _modelManager.CoinResource.ResourceUserData.Value;
	}

	private int GetUserEnergy()
	{
		if (_modelManager == null)
		{
			AbstractGEManager manager = ComponentProvider.GetProviderComponent(typeof(AbstractGEManager)) as AbstractGEManager;
			if (manager != null)
				_modelManager = manager.getModelManager() as CommonGEModelManager;
		}

		return _modelManager.LifeResource.ResourceUserData.Value;
	}

	private int GetUserGold()
	{
		if (_modelManager == null)
		{
			AbstractGEManager manager = ComponentProvider.GetProviderComponent(typeof(AbstractGEManager)) as AbstractGEManager;
			if (manager != null)
				_modelManager = manager.getModelManager() as CommonGEModelManager;
		}

		return _modelManager.GoldResource.ResourceUserData.Value;
	}

	/// <summary>
	/// Reads the Rum resource, which this popup shows on the star label.
	/// </summary>
	protected int GetUserStars()
	{
		if (_modelManager == null)
		{
			AbstractGEManager manager = ComponentProvider.GetProviderComponent(typeof(AbstractGEManager)) as AbstractGEManager;
			if (manager != null)
				_modelManager = manager.getModelManager() as CommonGEModelManager;
		}

		return _modelManager.RumResource.ResourceUserData.Value;
	}

	#region Публичные Методы

	public override void SetUpWinPopup(LvlModel currentLvl, int prevScore, int currentScore, int diamondReward, int currentStarCount, bool isFirstTimeCompleted)
	{
		//Хидер
		CatsLobbyTopPanelController topPanel =
			ComponentProvider.GetProviderComponent(typeof(LobbyTopPanelController)) as CatsLobbyTopPanelController;

		// Without a Cats top panel nothing is set up and finishPos stays null, so
		// StartCoinsAnimation later returns before any coin or star tween.
		if (topPanel == null)
			return;

		finishPos = topPanel.gold.gameObject;
		startDestination = topPanel.stars.gameObject;

		// Keeps the header gold from jumping to the new total when the reward is granted;
		// StopCoinsAnimation clears the flag once the coins have flown.
		topPanel.FreezeGoldUpdates = true;

		
		energyLabel = topPanel.LifesAmountLabel;
		starLabel = topPanel.RumAmountLabel;
		
		coinsLabel = topPanel.GoldsAmountLabel;
		// Gold is read before and after CalculateReward, which grants the reward; the difference
		// is the "+N" that ScoreChange counts up.
		coinsBeforeReward = GetUserGold();
		coinsLabel.text = coinsBeforeReward.ToString();
		

		//Виджет
		
		
		string rew = CalculateReward();
		
		
		coinsAfterReward = GetUserGold();

		scoresOnStars = currentLvl.LobbyData.Stars;
		
		if (scoreLabel != null)
		{
			scoreLabel.text = 0.ToString();
		}
		
		if (_socialGrid != null)
			_socialGrid.SetUp(currentLvl);

		// The star label starts one below the current Rum value, and HideMainStar writes the real
		// value when the flying star lands, so the landing appears to add one.
		int deltaPups = 1;

		if (energyLabel != null)
			energyLabel.text = GetUserEnergy().ToString();

		if (starLabel != null)
			starLabel.text = (GetUserStars() - deltaPups).ToString();

		// Extra content needs an assigned prefab, the inherited first-completion flag and at least
		// 3 stars; it replaces the score panel.
		if (_additionalContent == null || !_isFirstTimeCompleted || currentStarCount < 3)
			return;
		_scorePanel.SetActive(false);
		GameObject content = NGUITools.AddChild(_additionalContentContainer, _additionalContent);
		Assets.scripts.JewelBay.popups.Taro.TaroCards taro = content.GetComponent<Assets.scripts.JewelBay.popups.Taro.TaroCards>();
		// When the extra content carries TaroCards, the share button is hidden and closing the
		// cards goes through onNextLvlButton.
		if (taro != null)
		{
			shareButton.SetActive(false);
			taro.CloseRequested += OnCardsCloseRequested;
		}
	}

	public override void onNextLvlButton()
	{
		// A level titled "1" closes the popup instead of advancing.
		if (_currentLvl.Title == "1")
		{
			onCloseButton();
			return;
		}
		base.onNextLvlButton();
		
	}
	
	public override void hide(bool isSilent)
	{
		// A silent hide skips every flight animation and hides at once.
		if (isSilent)
		{
			base.hide(isSilent);
			return;
		}
		
		StartCoinsAnimation();
		// Ignoring time scale lets the delayed hide fire even while the game is paused, like the
		// tweens it waits for.
		LeanTween.delayedCall(CalcHideDelay(), () => base.hide(isSilent)).setIgnoreTimeScale(true);
	}

	/// <summary>
	/// Same span as PreHideDelay but with half a second of slack instead of one; subclasses can
	/// shorten it.
	/// </summary>
	protected virtual float CalcHideDelay()
	{
		return Mathf.Max(coinsFlyDelay + coinsFlyDuration, starMoveDelay + starMoveTime) + 0.5f;
	}
	#endregion

	#region Внутренние анимации
	/// <summary>
	/// Waits 0.6 s of real time, then raises the "+N" label each frame by gain × deltaTime /
	/// coinsFlyDuration + 1, truncated and clamped to what is left. With a gain of 100, a 0.02 s
	/// frame and a 1 s flight it adds 3 per frame. A gain of zero or less skips the loop and shows
	/// the gain directly.
	/// </summary>
	IEnumerator ScoreChange()
	{
		if (goldImages == null)
			yield break;

		yield return new WaitForSecondsRealtime(0.6f);

		score = 0;

		while (score < coinsAfterReward - coinsBeforeReward)
		{
			score += Mathf.Min(coinsAfterReward - coinsBeforeReward - score, (int) ((coinsAfterReward - coinsBeforeReward) * Time.deltaTime / coinsFlyDuration + 1));

			goldImages.text = "+" + score.ToString();
			yield return null;
		}

		goldImages.text = "+" + (coinsAfterReward - coinsBeforeReward);
	}

	/// <summary>
	/// Counts the "+N" label down to zero, using the same per-frame step as ScoreChange.
	/// </summary>
	IEnumerator CutScoreLabel()
	{
		if (goldImages == null)
			yield break;

		int current = coinsAfterReward - coinsBeforeReward;

		while (current > 0)
		{
			current -= Mathf.Min(current, (int)((coinsAfterReward - coinsBeforeReward) * Time.deltaTime / coinsFlyDuration + 1));

			goldImages.text = "+" + current;
			yield return null;
		}
	}
	
	/// <summary>
	/// Start points become screen positions through their own layer's camera, then world positions
	/// through the coins' camera, so coins line up across cameras. startPos needs at least as many
	/// entries as coinsObj.
	/// </summary>
	protected void StartCoinsAnimation()
	{
		//Вычисляем экранные позиции стартовых точек монеток
		List<Vector3> positions = new List<Vector3>();
		foreach (GameObject gameObject in startPos)
		{
			positions.Add(NGUITools.FindCameraForLayer(gameObject.layer).WorldToScreenPoint(gameObject.transform.position));
		}

		if(finishPos == null)
			return;
		Vector3 finshPosition = NGUITools.FindCameraForLayer(finishPos.layer).WorldToScreenPoint(finishPos.transform.position);

		var coinsCamera = NGUITools.FindCameraForLayer(coinsObj[0].layer);
		Vector3 resultPos = coinsCamera.ScreenToWorldPoint(finshPosition);
		
		for (int i = 0; i < coinsObj.Count; i++)
		{
			Vector3 startWorldPos = coinsCamera.ScreenToWorldPoint(positions[i]);
			
			coinsObj[i].transform.position = startWorldPos;

			//Для сплайна: стартовый контрольный путь, первый конечный контрольный путь и финиш - финиш
			Vector3 point = new Vector3(
				(startWorldPos.x * 3 + resultPos.x) / 4 + (resultPos.x - startWorldPos.x) * 0.20f * i,
				(startWorldPos.y + resultPos.y) / 2, (startWorldPos.z + resultPos.z) / 2);
			
			// The middle point sits a quarter of the way from start to finish in x, plus 20% of
			// the span per coin index, and at the midpoint in y and z, so each coin takes its own
			// arc. With start x 0 and finish x 4, coins 0, 1 and 2 bend through x 1, 1.8 and 2.6.
			// The doubled first and last points act as LTSpline's end control points, so the path
			// still starts and ends exactly there.
			LTSpline path = new LTSpline(new[]
			{
				startWorldPos,
				startWorldPos,
				point,
				resultPos,
				resultPos
			});

			// A per-iteration copy is needed because the for-loop variable is shared by every
			// closure and would read as coinsObj.Count once the loop ends.
			int n = i;
			// Each landed coin hides itself and triggers the panel's gold pulse, so the pulse
			// plays once per coin.
			LeanTween.move(coinsObj[i], path, coinsFlyDuration).setEase(coinsFlyCurve).setDelay(coinsFlyDelay).setOnComplete(() =>
			{
				coinsObj[n].SetActive(false);
				topPanel.ShowGoldAddAnim();
			}).setIgnoreTimeScale(true);
		}
		
		// Fires coinsFlyDuration after this call, without adding coinsFlyDelay, to stop the coin
		// animators, show the final gold and unfreeze the panel.
		LeanTween.delayedCall(coinsFlyDuration, StopCoinsAnimation).setIgnoreTimeScale(true);
		
		// Добавляем анимацию грачивания, анимируя скейл монеток
		LeanTween.delayedCall(coinsFlyDelay, () =>
		{
			for (int i = 0; i < coinsObj.Count; i++)
			{
				LeanTween.scale(coinsObj[i], new Vector3(coinsFinishScale, coinsFinishScale, 1), coinsFlyDuration).setFrom(
						new Vector3(coinsStartScale, coinsStartScale, 1)).setEase(scaleCurve)
					.setIgnoreTimeScale(true);
			}

			for (int i = 0; i < animators.Length; ++i)
				animators[i].SetTrigger("CoinsFly");
		}).setIgnoreTimeScale(true);

		// Добавляем анимационку звездочки
		
		if (starMain != null && startDestination != null)
		{
			Vector3 starDestination =
				startDestination.transform.position;
			// The target keeps the star's own z, so only its screen position changes.
			starDestination.z = starMain.transform.position.z;

			// StarFly fires when the star actually starts moving, after starMoveDelay; on landing,
			// the panel's star display pulses and the label is set to the real count.
			LeanTween.move(starMain, starDestination, starMoveTime).setEase(starMoveCurve).setDelay(starMoveDelay).setIgnoreTimeScale(true).setOnStart(() =>
			{
				for (int i = 0; i < animators.Length; ++i)
					animators[i].SetTrigger("StarFly");

			}).setOnComplete(() =>
			{
				topPanel.ShowStarAddAnim();
				HideMainStar();
			});
		}
		
		// Close is triggered at once, before any delayed flight begins.
		for (int i = 0; i < animators.Length; ++i)
			animators[i].SetTrigger("Close");
		
		// goldImages is hidden one frame after the animations start.
		StartCoroutine(WaitAfterStartCoinsAnimation());
	}
	
	IEnumerator WaitAfterStartCoinsAnimation()
	{
		yield return null;
		goldImages.gameObject.SetActive(false);
	}

	void HideMainStar()
	{
		if (starLabel != null)
		{
			starLabel.text = GetUserStars().ToString();
		}

		for (int i = 0; i < animators.Length; ++i)
			animators[i].SetTrigger("StarStop");
	}
	
	/// <summary>
	/// Null animators are skipped. Afterwards the header gold shows the post-reward total, and the
	/// top panel resumes its own gold updates.
	/// </summary>
	void StopCoinsAnimation()
	{
		if (animators == null)
			return;
		
		for (int i = 0; i < animators.Length; ++i)
		{
			if (animators[i] == null)
				continue;

			animators[i].SetTrigger("CoinsStop");
		}

		if(coinsLabel != null)
			coinsLabel.text = coinsAfterReward.ToString();

		CatsLobbyTopPanelController topPanel =
			ComponentProvider.GetProviderComponent(typeof(LobbyTopPanelController)) as CatsLobbyTopPanelController;
		topPanel.FreezeGoldUpdates = false;
	}

	/// <summary>
	/// Raises score to each star threshold in turn, 0.4 s of real time apart, and never lowers it.
	/// </summary>
	IEnumerator StarsScores()
	{
		for (int i = 0; i < scoresOnStars.Count; i++)
		{
			if(score < scoresOnStars[i])
				score = scoresOnStars[i];

			yield return new WaitForSecondsRealtime(0.4f);
		}
	}
	
	#endregion

	protected override void PlayAnim()
	{
		StartCoroutine(playWinAnim());
	}

	/// <summary>
	/// The gold counter runs alongside the base win animation; the gold effect is enabled only
	/// after the base animation ends.
	/// </summary>
	protected override IEnumerator playWinAnim()
	{
		StartCoroutine(ScoreChange());
		yield return base.playWinAnim();
		if (_goldAnim != null)
		{
			_goldAnim.SetActive(true);
		}
	}
	
	private void OnCardsCloseRequested()
	{
		onNextLvlButton();
	}
	
	/// <summary>
	/// Instead of being destroyed on hide, the popup waits for the next active-scene change.
	/// </summary>
	protected override void onHide(Popup.PopupState prevState, bool isSilent)
	{
		SceneManager.activeSceneChanged += OnSceneChanged;

	}
	
	protected void OnSceneChanged(Scene whatever, Scene andAnotherOne)
	{
		// Unsubscribing first makes the handler run once; the null check uses Unity's
		// destroyed-object comparison.
		SceneManager.activeSceneChanged -= OnSceneChanged;

		if( gameObject != null )
			Destroy(gameObject);

	}

	#region Кошка
	
	protected override void Start()
	{
		base.Start();
		StartCoroutine(InstantiateCat());
	}

	/// <summary>
	/// A missing prefab skips the cat entirely. NGUITools.SetLayer pushes the object's layer down
	/// its hierarchy.
	/// </summary>
	IEnumerator InstantiateCat()
	{
		if (catPrefab == null)
			yield break;
		
		// Дожидаемся пересчёта UIPanel, чтобы кошка инстантиэйтилась на нужном месте
		yield return null;
		yield return null;
		
		GameObject catObject = NGUITools.AddChild(catParent, catPrefab);
		NGUITools.SetLayer(catObject, catObject.layer);
		catObject.SetActive(true);

		Animator catAnimator = catObject.GetComponent<Animator>();
		catAnimator.runtimeAnimatorController = catRuntimeAnimatorController;

		// Only the first direct child with a SkinnedMeshRenderer is faded, from opacity 0 to 1
		// over catVisibleTime in real time. Reading .material gives that renderer its own material
		// instance, so the shared asset stays unchanged.
		foreach (Transform child in catObject.transform)
		{
			var mesh = child.GetComponent<SkinnedMeshRenderer>();
			if (mesh == null)
				continue;

			mesh.material.SetFloat("_Opacity", 0);
			LeanTween.value(catObject, val => { mesh.material.SetFloat("_Opacity", val); }, 0, 1, catVisibleTime).setIgnoreTimeScale(true);

			break;
		}
	}
	#endregion
	
	protected override string CalculateReward()
	{
		BaseInGameCycleController inGameCycleController =
			SceneComponentProvider.GetComponent(typeof(BaseInGameCycleController)) as BaseInGameCycleController;

		// val is the pre-win step count, or 0 without a cycle controller.
		int val = 0;
		if (inGameCycleController != null)
		{
			val = inGameCycleController.CalcPreWinSteps();
		}

		float mod = 1f;

		int bouns = 0;
		// Past the table, diff = val − 35. The bonus gains 2 per full 7 steps, 1 more for a
		// remainder of 4, and 2 more for 5 or 6, on top of the last entry, 10. So val 40 gives
		// diff 5 and 0 + 1 + 1 + 10 = 12, and val 47 gives diff 12 and 2 + 1 + 1 + 10 = 14.
		if (val >= bombNum.Length)
		{
			int diff = val - bombNum.Length + 1;
			bouns = diff / 7 * 2 + (diff % 7) / 4 + ((diff % 7) - 4 > 0 ? 1 : 0) + bombNum[bombNum.Length - 1];
		}
		else
			bouns = bombNum[val];

		if (Reward == RewardType.Coin)
		{
			// The coin reward is 55 × mod (mod is 1) plus the step count plus the bonus: 5 steps
			// give 55 + 5 + 2 = 62 coins.
			float res = 55f * mod + val + bouns;
			int coinNum = (int) System.Math.Round(res);
			getResource("coins", coinNum);
			return coinNum.ToString();
		}

		if (Reward == RewardType.Gold)
		{
			int rew = 0;
			// The gold amount comes from PreWinCoinContainer.Result, not from the step count.
			rew = PreWinCoinContainer.Result;

			getResource("gold", rew);
			return rew.ToString();
		}
		
		// Any other reward type grants nothing.
		return string.Empty;
	}
}
