/*
 * Runs an in-game charge wheel. Each destroyed target candy block launches a particle that flies
 * in two Bezier legs to the wheel, and when it lands, stored progress grows, scaled up when
 * several blocks of one death color are pending together. Update eases the wheel's fill toward
 * progress/toFull and plays, pauses or stops the charge sound to match. A full wheel starts a
 * pearl pulse sequence that ends by subtracting one charge and calling the action given to Init.
 * Start looks up scene services, waits for a level and subscribes to grid and block events. The
 * first qualifying destroy may open a one-time tutorial, which defers pulsing until EnablePulsing
 * runs.
 */
using Assets.modules.Match3InGameModels.Providers.GridElements.blocks;
using Assets.Modules.utils.singletone;
using Assets.modules.Sounds;
using Assets.scripts.Controllers.UserProfileControllers;
using Assets.Scripts.inGame.boosts;
using Assets.scripts.inGame.boosts.concreteBoosts;
using Assets.scripts.inGame.InGameCycleController;
using Assets.Scripts.inGame.grid;
using Assets.Scripts.inGame.gridElement.blocks.behaviour;
using Assets.scripts.inGame;
using Assets.scripts.inGame.blob;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class CatsCircleProgress : MonoBehaviour
{
    [SerializeField]
    [Header("Анимашка уезжания колеса")]
    Animator cycleOffAnim;

    [Header("Блоки, которые реагируют на колесо")]
    [SerializeField]
    BlockModelProvider[] targetBlockModels;

    [Header("Анимируемое колесо")]
    [SerializeField]
    UIBasicSprite mainTexture;

    [SerializeField]
    GameObject pearlColor;

    [SerializeField]
    GameObject pearlGrey;

    /// <summary>
    /// Indexed by the destroyed block's bomb radius, or 1 for non-bombs; when the list is null or
    /// too short, progressDeltaDefaultVal supplies the value.
    /// </summary>
    [SerializeField]
    List<float> progressDelta;

    /// <summary>
    /// Indexed by the number of distinct basic-colored block models in the level's generation
    /// rules, giving the progress needed for one full wheel unless the level sets
    /// AccumulatableBoostAmount.
    /// </summary>
    [SerializeField]
    List<int> amuletToFull;

    /// <summary>
    /// Factor applied to each landing when more than one block of the same death color is counted;
    /// a value of zero means 1.5.
    /// </summary>
    [SerializeField]
    float chainMultiplicator;

    /// <summary>
    /// The wheel is deactivated while calcLvlNumber()+1 is below this, except on levels whose name
    /// contains "Chest".
    /// </summary>
    [SerializeField]
    int disableUntilLevel;

    [Header("Префаб тутора")]
    [SerializeField]
    GameObject tutorialPrefab;
    /// <summary>
    /// Focus group values for which the tutorial is not armed.
    /// </summary>
    [SerializeField]
    List<int> exceptFG;


    [Header("Block generator")]
    [SerializeField]
    private SetConcreteBlockGeneratorBoost setConcreteBlocksGeneratorBoost;

    /// <summary>
    /// Number of scale steps before a full charge is spent; with 6 the pearl goes up, down, up,
    /// down, up, down, which is three full pulses ending at scale 1.
    /// </summary>
    [SerializeField]
    int pulsesCount = 6;

    [SerializeField]
    float pulseDuration1 = 0.3f;

    [SerializeField]
    float pulseDuration2 = 0.7f;

    [Header("Анимация наполнения")]
    [SerializeField]
    [Header("Анимация DamageParts")]
    GameObject damageParts;

    [Header("Время перед уничтожением DamageParts")]
    [SerializeField]
    float timeToDestroyDamagePart = 1f;

    [SerializeField]
    [Header("Время перед уничтожением DamageParts")]
    float timeToDestroyAnimationDamagePart = 1f;

    [Header("Изинг первой части анимации взрывной кометы")]
    [SerializeField]
    AnimationCurve curveDamagePartFirstPart;

    [Header("Скорость первой части анимации взрывной кометы")]
    [SerializeField]
    float durationRateFirstPart = 0.5f;

    [Header("Изинг второй части анимации взрывной кометы")]
    [SerializeField]
    AnimationCurve curveDamagePart;

    [Header("Скорость второй части анимации взрывной кометы")]
    [SerializeField]
    float durationRate = 1f;

    [SerializeField]
    [Header("Эффекты")]
    GameObject powerUpEffect;

    [SerializeField]
    float powerUpEffectDuration = 2f;

    [SerializeField]
    GameObject glowEffect;

    [SerializeField]
    string chargeSound = "multicolorCharge";

    /// <summary>
    /// Fallback per-landing progress, indexed by bomb radius; for example, radius 2 gives 3.0.
    /// </summary>
    float[] progressDeltaDefaultVal = { 0f, 2.0f, 3.0f, 4.0f, 6.0f };
    /// <summary>
    /// Fallback full-wheel amount, indexed by basic color count; for example, 4 colors need 16
    /// progress.
    /// </summary>
    float[] amuletToFullDefaultVal = { 1.0f, 1.0f, 1.0f, 16.0f, 14.0f, 12.0f, 10.0f };

    /// <summary>
    /// Per death color, the number of destroyed blocks whose particles have not all landed;
    /// deathColorFlown counts those that have landed, and both entries are removed together when
    /// the counts meet.
    /// </summary>
    Dictionary<int, int> deathColorCounts = new Dictionary<int, int>();
    Dictionary<int, int> deathColorFlown = new Dictionary<int, int>();
    private UserDataBinder userDataBinder
    {
        get
        {
            return ComponentProvider.GetProviderComponent(typeof(UserDataBinder)) as UserDataBinder;
        }
    }

    string tutorialPref = "tutorOnDamageMagicCandyBlock";

    /// <summary>
    /// SetProgress picks a fill speed that closes the current gap in this many seconds.
    /// </summary>
    const float animDuration = 1f;

    /// <summary>
    /// Accumulated charge, in the same units as toFull; it may exceed toFull, and the surplus
    /// survives a spend.
    /// </summary>
    float progress;

    float currentSpeed;

    /// <summary>
    /// False while a tutorial is pending; a full wheel then queues DoPulseAction into
    /// onPulseEnabled instead of pulsing.
    /// </summary>
    public bool canPulse = true;

    int pulseCur;

    int curvB;

    /// <summary>
    /// Progress needed for one full wheel; it starts at 1 and is replaced in OnGridBuilt.
    /// </summary>
    float toFull;

    /// <summary>
    /// Rises when a damage animation starts and falls when its second leg lands; it holds back the
    /// preWin hide and the idle glow.
    /// </summary>
    int partsFlying;

    public CatsCircleProgress()
    {
        pulseCur = 0;
    }

    private static InGameGrid Grid
    {
        get
        {
            return SceneComponentProvider.GetComponent(typeof(InGameGrid)) as InGameGrid;
        }
    }

    /// <summary>
    /// Invoked once each time a full charge is spent in DoPulseAction.
    /// </summary>
    private Action useAmuletAction;

    private GameObject tutorialObject;

    private bool needGetOut;

    private Camera uiCamera;

    private Camera mainCamera;

    /// <summary>
    /// Tracks the looping charge sound so Update sends Play, Pause, Unpause or Stop only on
    /// transitions; pausedOnGamePause is kept apart from paused so that resuming timeScale restores
    /// only sounds stopped by the game pause.
    /// </summary>
    enum SoundState
    {
        stopped,
        playing,
        paused,
        pausedOnGamePause,
    }
    private SoundState chargeSoundState;

    private AbstractInGameCycleController inGameCycleController;

    private BlockFactoryController blockFactoryController;

    private BlobManager BlobManager
    {
        get
        {
            return SceneComponentProvider.GetComponent(typeof(BlobManager)) as BlobManager;
        }
    }

    void Start()
    {
        RegisterComponents();
        StartCoroutine(WaitAndInitialize());
    }

    /// <summary>
    /// Must run before WaitAndInitialize reads inGameCycleController; the two cameras map the
    /// wheel's UI position into world space for the particle target.
    /// </summary>
    void RegisterComponents()
    {
        inGameCycleController = SceneComponentProvider.GetComponent(typeof(AbstractInGameCycleController)) as AbstractInGameCycleController;
        InGameCameraManager cameraManager = SceneComponentProvider.GetComponent(typeof(InGameCameraManager)) as InGameCameraManager;
        uiCamera = cameraManager.mainUICamera;
        mainCamera = cameraManager.mainCamera;
    }

    /// <summary>
    /// Resets the charge state, then polls every frame because CurrentLvl can still be null right
    /// after Start.
    /// </summary>
    IEnumerator WaitAndInitialize()
    {
        pulseCur = 0;
        progress = 0;
        toFull = 1f;
        // The idle glow appears 5 seconds after this time if nothing is flying.
        lastGlowTime = Time.time;
        while (inGameCycleController.CurrentLvl == null)
        {
            yield return null;
        }

        // For example, with disableUntilLevel 5, levels whose calcLvlNumber() is 0 to 3 hide the
        // wheel unless the level name contains "Chest".
        if (inGameCycleController.CurrentLvl.calcLvlNumber() + 1 < disableUntilLevel)
        {
            if (!inGameCycleController.CurrentLvl.name.Contains("Chest"))
            {
                gameObject.SetActive(false);
                yield break;
            }
        }

        SetProgress(0f);

        // Covers both a grid that is already built and one built later; OnGridBuilt unsubscribes
        // itself so it runs once.
        if (Grid.isBuildComplete)
        {
            OnGridBuilt();
        }
        else
        {
            Grid.BuildComplete += OnGridBuilt;
        }
        inGameCycleController.CurrentGameResultChangeEventHandler += OnGameResultChanged;

    }

    /// <summary>
    /// Stores the callback for a spent charge; without it, spending only resets the pearl and
    /// lowers progress.
    /// </summary>
    public void Init(Action amuletAction)
    {
        useAmuletAction = amuletAction;
    }

    /// <summary>
    /// Hooks existing and future target blocks, arms the tutorial when allowed, then picks toFull.
    /// </summary>
    private void OnGridBuilt()
    {
        Grid.BuildComplete -= OnGridBuilt;
        SubscribeOnEverythingExisting();
        blockFactoryController = SceneComponentProvider.GetComponent(typeof(BlockFactoryController)) as BlockFactoryController;

        int val = Singleton<UserProfileController>.Instance.UserProfile.FocusGroup.levelsFocusGroup;
        // The tutorial is armed only while the saved pref string is empty and the focus group is
        // not excluded; GameResultChange writes "1" after a won level in which it was shown.
        if (userDataBinder != null && String.IsNullOrEmpty(userDataBinder.GetString(tutorialPref, string.Empty)) && !exceptFG.Contains(val))
        {
            inGameCycleController.CurrentGameResultChangeEventHandler += GameResultChange;
            blockFactoryController.onCreateBlockEvent += OnBlockCreatedTutorial;
            canPulse = false;
        }
        // Registered in every case, so with the tutorial armed each target block gets both destroy
        // handlers.
        blockFactoryController.onCreateBlockEvent += OnBlockCreated;

        // A level-defined amount overrides the color-count table and skips the scan below.
        if (inGameCycleController.CurrentLvl.InGame.AccumulatableBoostAmount != 0)
        {
            toFull = inGameCycleController.CurrentLvl.InGame.AccumulatableBoostAmount;
            return;
        }

        // The set counts each basic-colored model id once, even when it appears in several
        // generation rules.
        HashSet<int> basicColored = new HashSet<int>();
        BlockModelBankProvider modelBank = SceneComponentProvider.GetComponent(typeof(BlockModelBankProvider)) as BlockModelBankProvider;
        foreach (var generationModel in inGameCycleController.CurrentLvl.InGame.GenerationRulesModels)
        {
            foreach (int modelId in generationModel.Blocks)
            {
                BlockModel model = modelBank.modelBank.getModelById(modelId) as BlockModel;
                if (model.IsBasicColored())
                {
                    basicColored.Add(modelId);
                }
            }
        }

        // For example, 5 distinct colors with a 4-entry amuletToFull uses the default table and
        // gets 14; a list of 6 or more entries would use amuletToFull[5].
        int amuletIdx = basicColored.Count;
        if (amuletToFull == null || amuletToFull.Count <= amuletIdx)
        {
            toFull = amuletToFullDefaultVal[amuletIdx];
        }
        else
        {
            toFull = amuletToFull[amuletIdx];
        }
    }

    /// <summary>
    /// Subscribes only target candy blocks; OnBlockDestroyed removes its own subscription when it
    /// fires.
    /// </summary>
    private void OnBlockCreated(Block block)
    {
        if (!IsTargetBlock(block))
        {
            return;
        }

        MagicCandyBlock magicCandyBlock = block as MagicCandyBlock;
        if (magicCandyBlock != null)
        {
            magicCandyBlock.PreDestroyStarted += OnBlockDestroyed;
        }
    }

    /// <summary>
    /// Walks every cell of the current sector and follows each block's decoratedBlock chain, so
    /// target blocks wrapped by decorators are found too.
    /// </summary>
    private void SubscribeOnEverythingExisting()
    {
        var allCellPositions = Grid.currentSector.allCellPositionList;
        for (int i = allCellPositions.Count - 1; i >= 0; i--)
        {
            if (allCellPositions[i].cell != null)
            {
                Block block = allCellPositions[i].cell.block;
                while (block != null)
                {
                    if (IsTargetBlock(block))
                    {
                        MagicCandyBlock targetBlock = block as MagicCandyBlock;
                        if (targetBlock != null)
                        {
                            targetBlock.PreDestroyStarted += OnBlockDestroyed;
                        }
                    }
                    block = block.decoratedBlock;
                }
            }
        }
    }

    /// <summary>
    /// Unsubscribes first so a block can add charge only once.
    /// </summary>
    private void OnBlockDestroyed(MagicCandyBlock block)
    {
        block.PreDestroyStarted -= OnBlockDestroyed;

        // Coroutines cannot start on an inactive GameObject, so a hidden wheel ignores the
        // destroy.
        if (!gameObject.activeSelf)
        {
            return;
        }

        // No new charge is added once the level is in preWin or win.
        if (inGameCycleController.CurrentGameResult == AbstractInGameCycleController.GameResult.preWin || inGameCycleController.CurrentGameResult == AbstractInGameCycleController.GameResult.win)
        {
            return;
        }
        BombBlock comet = block as BombBlock;

        // For example, a radius-2 bomb with an empty progressDelta list takes 3.0 from the default
        // table; any other candy uses index 1.
        int b = comet != null ? comet.Radius : 1;

        float delta = progressDelta != null && b < progressDelta.Count ? progressDelta[b] : progressDeltaDefaultVal[b];
        if (progressDelta != null && b < progressDelta.Count)
        {
            delta = progressDelta[b];
        }

        StartCoroutine(DoDamageAnimation(block, delta));

        // Counted at destroy time so that TweenComplete knows the group's size when particles
        // land; the first block of a color also starts its landed count at 0.
        if (!deathColorCounts.ContainsKey(block.deathColor))
        {
            deathColorCounts.Add(block.deathColor, 1);
            deathColorFlown[block.deathColor] = 0;
        }
        else
        {
            deathColorCounts[block.deathColor] = deathColorCounts[block.deathColor] + 1;
        }
    }

    /// <summary>
    /// Waits for the block's own delay, spawns the damage particle at the block, and sends it on a
    /// short first leg to a random point above and to the right.
    /// </summary>
    IEnumerator DoDamageAnimation(MagicCandyBlock block, float progressDelta)
    {
        // Incremented before the delay so pending particles already hold back the preWin hide.
        partsFlying++;
        yield return new WaitForSeconds(block.delayToStartCircleAnimation);

        if (damageParts == null || gameObject == null)
        {
            yield break;
        }

        GameObject obj = NGUITools.AddChild(gameObject, damageParts);
        obj.SetActive(true);
        obj.transform.position = block.transform.position;

        Vector3 worldPos = mainCamera.ViewportToWorldPointForPerspectiveCamera(uiCamera.WorldToViewportPoint(transform.position), 0);
        Vector3 src = obj.transform.position;
        // The first-leg target is offset 0.5 to 0.7 in x and 1 to 1.4 in y from the block; for
        // example, a source at (2,3) lands between (2.5,4) and (2.7,4.4), at the wheel's z.
        Vector2 randomizeVectorMax = new Vector2(0.7f, 1.4f);
        Vector2 randomizeVectorMin = new Vector2(0.5f, 1f);
        float randX = UnityEngine.Random.Range(src.x + randomizeVectorMin.x, src.x + randomizeVectorMax.x);
        float randY = UnityEngine.Random.Range(src.y + randomizeVectorMin.y, src.y + randomizeVectorMax.y);
        Vector3 dst = new Vector3(randX, randY, transform.position.z);

        float distance = Vector3.Distance(src, dst);

        Vector3 cp1, cp2;
        BezierVectors(src, dst, out cp1, out cp2, true);
        // Passes the controller a duration derived from the leg's length, with 0.05 seconds added.
        inGameCycleController.ConfirmActivityFor(durationRateFirstPart * distance + 0.05f);
        // The duration scales with distance, so the particle keeps a steady speed per unit of
        // travel whatever the block's position; the second leg is chained from onComplete.
        LeanTween.move(obj, new Vector3[] { src, cp2, cp1, dst }, durationRate * distance).setEase(curveDamagePartFirstPart).onComplete = delegate ()
        {
            TweenFirstPartComplete(obj, progressDelta, block);
        };
    }

    /// <summary>
    /// The second leg targets the wheel: its UI-camera viewport point is turned into a main-camera
    /// world point at depth 0, and the wheel's z is kept.
    /// </summary>
    void TweenFirstPartComplete(GameObject obj, float progressDelta, MagicCandyBlock block)
    {
        Vector3 worldPos = mainCamera.ViewportToWorldPointForPerspectiveCamera(uiCamera.WorldToViewportPoint(transform.position), 0);
        Vector3 src = obj.transform.position;
        Vector3 dst = new Vector3(worldPos.x, worldPos.y, transform.position.z);

        float distance = Vector3.Distance(src, dst);

        Vector3 cp1, cp2;
        BezierVectors(src, dst, out cp1, out cp2);
        inGameCycleController.ConfirmActivityFor(durationRate * distance + 0.05f);
        LeanTween.move(obj, new Vector3[] { src, cp2, cp1, dst }, durationRate * distance).setEase(curveDamagePart).onComplete = delegate ()
        {
            // Decremented before TweenComplete so its preWin check already counts this particle as
            // landed.
            DecreaseFlyingCount();
            TweenComplete(obj, progressDelta, block.deathColor);
        };
    }

    void DecreaseFlyingCount()
    {
        partsFlying--;
    }

    /// <summary>
    /// Starts the particle fade, adds this landing's charge, and closes the color group after its
    /// last particle.
    /// </summary>
    void TweenComplete(GameObject obj, float progressDelta, int deathColor)
    {
        StartCoroutine(WaitForDestroyObject(obj));

        int current = 0;
        if (deathColorFlown.ContainsKey(deathColor))
        {
            current = deathColorFlown[deathColor];
        }

        int capacity = 0;
        if (deathColorCounts.ContainsKey(deathColor))
        {
            capacity = deathColorCounts[deathColor];
        }

        // For example, three blocks of one color with delta 2.0 and chainMultiplicator 0 add 3.0
        // each, 9 in total, while a lone block adds 2.0; capacity is read at landing time, so
        // blocks destroyed while others fly join the group.
        float multiplicator = capacity > 1 ? chainMultiplicator == 0 ? 1.5f : chainMultiplicator : 1f;

        float delta = multiplicator * progressDelta;

        SetProgress(progress + delta);

        current++;

        // After the last landing of a group both entries are cleared, so the next blocks of that
        // color start a fresh group.
        if (current == capacity)
        {
            deathColorFlown.Remove(deathColor);
            deathColorCounts.Remove(deathColor);
        }
        else
        {
            deathColorFlown[deathColor] = current;
        }

        // Covers a preWin reached while particles were flying; OnGameResultChanged covers a preWin
        // reached with none in flight.
        if (inGameCycleController.CurrentGameResult == AbstractInGameCycleController.GameResult.preWin && partsFlying <= 0)
        {
            StartCoroutine(WaitingForStopCoroutine());
        }

        Singleton<AudioManager>.Instance.SoundController.Play("multicolorEnergyDestroy", gameObject.transform.position);
    }

    /// <summary>
    /// Fades the particles and sprites over timeToDestroyAnimationDamagePart, destroys the object
    /// after timeToDestroyDamagePart, and keeps powerUpEffect on until powerUpEffectDuration after
    /// the latest landing.
    /// </summary>
    IEnumerator WaitForDestroyObject(GameObject obj)
    {
        ParticleSystem[] systems = obj.GetComponentsInChildren<ParticleSystem>();
        SpriteRenderer[] renderers = obj.GetComponentsInChildren<SpriteRenderer>();
        if (systems != null && renderers != null)
        {
            Action<float, object> action = new Action<float, object>(ChangeParticleColor);
            for (int i = systems.Length - 1; i >= 0; i--)
            {
                LeanTween.value(systems[i].gameObject, action, 1, 0, timeToDestroyAnimationDamagePart);
            }
            for (int j = renderers.Length - 1; j >= 0; j--)
            {
                LeanTween.alpha(renderers[j].gameObject, 0, timeToDestroyAnimationDamagePart);
            }
        }

        // Turning the effect off and on restarts it on every landing; with the defaults of 1 and 2
        // seconds, the object is destroyed after 1 second and the counter drops 1 second later.
        powerParts++;
        powerUpEffect.SetActive(false);
        powerUpEffect.SetActive(true);

        yield return new WaitForSeconds(timeToDestroyDamagePart);
        Destroy(obj);

        yield return new WaitForSeconds(powerUpEffectDuration - timeToDestroyDamagePart);
        powerParts--;
        if (powerParts == 0)
        {
            powerUpEffect.SetActive(false);
        }
    }

    /// <summary>
    /// Coroutines stop when the GameObject is deactivated, so pending decrements in
    /// WaitForDestroyObject would not run; resetting here stops the counter from staying above
    /// zero.
    /// </summary>
    void OnDisable()
    {
        if (powerUpEffect != null)
        {
            powerUpEffect.SetActive(false);
        }
        powerParts = 0;
    }

    /// <summary>
    /// LeanTween.value callback that receives the tweened GameObject; it sets the alpha of the
    /// particle system's start color, which affects particles emitted afterwards.
    /// </summary>
    void ChangeParticleColor(float param, System.Object obj)
    {
        GameObject part = obj as GameObject;
        if (part == null)
        {
            return;
        }

        ParticleSystem system = part.GetComponent<ParticleSystem>();

        if (system == null)
        {
            return;
        }

        Color color = system.startColor;
        system.startColor = new Color(color.r, color.g, color.b, param);
    }

    /// <summary>
    /// cp1 lies a fraction of the way from src toward dst, and cp2 a fraction back from dst; for
    /// example, strong with src (0,0) and dst (1,2) gives cp1 x,y = (0.7,0.4) and cp2 x,y =
    /// (0.8,0.8), and non-strong swaps the fractions.
    /// </summary>
    void BezierVectors(Vector3 src, Vector3 dst, out Vector3 cp1, out Vector3 cp2, bool strong = false)
    {
        Vector3 pointmax, pointmin;

        if (strong)
        {
            pointmax = new Vector3(0.7f, 0.2f, 1f);
            pointmin = new Vector3(0.2f, 0.6f, 1f);
        }
        else
        {
            pointmax = new Vector3(0.2f, 0.6f, 1f);
            pointmin = new Vector3(0.7f, 0.2f, 1f);
        }

        Vector3 diff = dst - src;
        cp1 = src + new Vector3(diff.x * pointmax.x, diff.y * pointmax.y, src.z);
        diff = -diff;
        cp2 = dst + new Vector3(diff.x * pointmin.x, diff.y * pointmin.y, src.z);
    }

    int powerParts;

    float lastGlowTime;

    /// <summary>
    /// Shows the glow after 5 seconds without flying or landing particles, keeps the charge sound
    /// in step with time scale, and moves the fill toward the target ratio.
    /// </summary>
    void Update()
    {
        if (partsFlying > 0 || powerParts > 0)
        {
            lastGlowTime = Time.time;
            glowEffect.SetActive(false);
        }
        if (Time.time - lastGlowTime > 5f)
        {
            glowEffect.SetActive(true);
        }

        if (inGameCycleController != null)
        {
            // A time scale of 0 is treated as a game pause, and only a playing sound is paused for
            // it.
            if (chargeSoundState == SoundState.playing && Time.timeScale == 0.0f)
            {
                Singleton<AudioManager>.Instance.SoundController.Pause(chargeSound);
                chargeSoundState = SoundState.pausedOnGamePause;
            }
            else if (chargeSoundState == SoundState.pausedOnGamePause && Time.timeScale > 0.0f)
            {
                Singleton<AudioManager>.Instance.SoundController.Unpause(chargeSound);
                chargeSoundState = SoundState.playing;
            }
        }

        // A full wheel stays frozen until SetProgress lowers progress, which resets the fill to 0.
        if (mainTexture.fillAmount == 1)
        {
            return;
        }

        // The fill rises by currentSpeed per second but never past progress/toFull; for example,
        // toFull 16, progress 8 and speed 0.5 reach half fill after 1 second.
        mainTexture.fillAmount = Math.Min(progress / toFull, mainTexture.fillAmount + currentSpeed * Time.deltaTime);

        // On reaching full, the sound stops and the pulse starts now or is queued until
        // EnablePulsing.
        if (Mathf.Approximately(mainTexture.fillAmount, 1f))
        {
            if (chargeSoundState != SoundState.stopped)
            {
                Singleton<AudioManager>.Instance.SoundController.Stop(chargeSound);
                chargeSoundState = SoundState.stopped;
            }
            if (canPulse)
            {
                DoPulseAction();
            }
            else
            {
                onPulseEnabled += DoPulseAction;
            }
        }
        else if (Mathf.Approximately(mainTexture.fillAmount, progress / toFull))
        {
            if (chargeSoundState == SoundState.playing)
            {
                Singleton<AudioManager>.Instance.SoundController.Pause(chargeSound);
                chargeSoundState = SoundState.paused;
            }
        }
        else
        {
            // Still moving, so the sound starts or resumes.
            if (chargeSoundState == SoundState.stopped)
            {
                Singleton<AudioManager>.Instance.SoundController.Play(chargeSound);
                chargeSoundState = SoundState.playing;
            }
            else if (chargeSoundState == SoundState.paused)
            {
                Singleton<AudioManager>.Instance.SoundController.Unpause(chargeSound);
                chargeSoundState = SoundState.playing;
            }
        }
    }

    public void AddProgresDebug(float delta)
    {
        SetProgress(progress + delta);
    }

    /// <summary>
    /// A lower value restarts the fill from 0 so the wheel refills to the remainder; for example,
    /// toFull 16 and progress 20 spent to 4 refill from empty to 0.25.
    /// </summary>
    void SetProgress(float val)
    {
        if (val < progress)
        {
            mainTexture.fillAmount = 0;
        }
        progress = val;
        // The speed closes the gap in animDuration but is floored at 0.1 per second; for example,
        // a 0.05 gap fills at 0.1 per second and takes 0.5 seconds.
        float maxSpeed = (Math.Min(progress / toFull, 1f) - mainTexture.fillAmount) / animDuration;
        currentSpeed = maxSpeed;
        if (currentSpeed < 0.1f)
        {
            currentSpeed = 0.1f;
        }
        // Zero empties the wheel at once instead of animating.
        if (val == 0f)
        {
            mainTexture.fillAmount = 0f;
        }
    }

    /// <summary>
    /// A step machine chained through LeanTween onComplete callbacks: a grey pearl starts a
    /// sequence, odd steps shrink over pulseDuration2, even steps grow over pulseDuration1, and
    /// reaching pulsesCount spends the charge.
    /// </summary>
    void DoPulseAction()
    {
        if (pearlGrey.activeSelf)
        {
            pearlColor.transform.localScale = Vector3.one;
            pulseCur = 1;
            pearlGrey.SetActive(false);
            pearlColor.SetActive(true);
            LeanTween.scale(pearlColor, new Vector3(1.05f, 1.05f, 1.05f), pulseDuration1).onComplete = DoPulseAction;
            Singleton<AudioManager>.Instance.SoundController.Play("multicolorFullyCharged", gameObject.transform.position);
        }
        else
        {
            if (pulseCur >= pulsesCount)
            {
                // Subtracting toFull keeps any surplus, and because SetProgress zeroes the fill,
                // Update resumes filling toward the remainder.
                SetProgress(progress - toFull);
                pulseCur = 0;
                pearlColor.SetActive(false);
                pearlGrey.SetActive(true);
                if (useAmuletAction != null)
                {
                    useAmuletAction();
                }
            }
            else
            {
                if (pulseCur % 2 == 0)
                {
                    LeanTween.scale(pearlColor, new Vector3(1.05f, 1.05f, 1.05f), pulseDuration1).onComplete = DoPulseAction;
                    pulseCur++;
                }
                else
                {
                    LeanTween.scale(pearlColor, new Vector3(1f, 1f, 1f), pulseDuration2).onComplete = DoPulseAction;
                    pulseCur++;
                }
            }
        }
    }

    /// <summary>
    /// Adds the tutorial destroy handler to new target blocks while the tutorial is armed.
    /// </summary>
    private void OnBlockCreatedTutorial(Block block)
    {
        if (!IsTargetBlock(block))
        {
            return;
        }

        MagicCandyBlock magicCandyBlock = block as MagicCandyBlock;
        if (magicCandyBlock != null)
        {
            magicCandyBlock.PreDestroyStarted += OnBlockDestroyedTutorial;
        }
    }

    bool tutorialAlreadyShow = false;
    Action onPulseEnabled;
    Transform oldTransform;

    /// <summary>
    /// The first tutorial-eligible destroy stops arming new blocks; handlers already attached to
    /// other blocks stay and are ignored later through tutorialAlreadyShow.
    /// </summary>
    private void OnBlockDestroyedTutorial(MagicCandyBlock block)
    {
        blockFactoryController.onCreateBlockEvent -= OnBlockCreatedTutorial;
        block.PreDestroyStarted -= OnBlockDestroyedTutorial;

		var passer = LobbyToInGamePasser.getInstance();

		if (!tutorialAlreadyShow && !passer.IsEditor)
		{
			StartCoroutine(WaitAndShowTutorial());
		}
	}

	/// <summary>
	/// Run when the tutorial object is destroyed: restores the wheel's parent and UI layer,
	/// re-enables its sprite and this component, changes the block generator strategy, and runs any
	/// pulse that was queued while pulsing was disabled.
	/// </summary>
	public void EnablePulsing()
    {
        transform.parent = oldTransform;
        transform.MoveToLayer(LayerMask.NameToLayer("mainUI"));
        gameObject.SetActive(false);
        gameObject.SetActive(true);
        GetComponent<UISprite>().enabled = true;
        GetComponent<CatsCircleProgress>().enabled = true;
        setConcreteBlocksGeneratorBoost.UseFriendlyPlaceStartegy();
        canPulse = true;
        if (onPulseEnabled != null)
        {
            onPulseEnabled();
            onPulseEnabled = null;
        }
    }

    /// <summary>
    /// On a win, a tutorial still on screen is hidden and its input lock released; otherwise, a
    /// tutorial shown earlier is saved as seen so later levels don't arm it.
    /// </summary>
    void GameResultChange(AbstractInGameCycleController.GameResult prevRes, AbstractInGameCycleController.GameResult newRes)
    {
        if (newRes == AbstractInGameCycleController.GameResult.win)
        {
            if (tutorialObject != null && tutorialObject.activeSelf)
            {
                tutorialObject.SetActive(false);
                inGameCycleController.GridInputController.ReleaseLock(this);
            }
            else if (tutorialAlreadyShow)
            {
                userDataBinder.SavePrefsModifications(tutorialPref, "1");
            }
        }
    }

    /// <summary>
    /// Locks grid input and waits until no blobs, activity or ended resources remain and the game
    /// is resumed; it bails out and restores pulsing on loss, preWin or win.
    /// </summary>
    IEnumerator WaitAndShowTutorial()
    {
		tutorialAlreadyShow = true;
		inGameCycleController.GridInputController.AddLock(this);
		while (BlobManager.ActiveBlobAmount > 0 || inGameCycleController.IsSomethingHappening()
            || inGameCycleController.CanSomethingHappen ||
            inGameCycleController.CurrentEndedInGameResources.Count > 0 ||
            inGameCycleController.CurrentInGameState != AbstractInGameCycleController.InGameState.resumed)
        {
            yield return null;
            if (inGameCycleController == null ||
                inGameCycleController.GridInputController == null ||
                inGameCycleController.CurrentGameResult == AbstractInGameCycleController.GameResult.loss ||
                inGameCycleController.CurrentGameResult == AbstractInGameCycleController.GameResult.preWin ||
                inGameCycleController.CurrentGameResult == AbstractInGameCycleController.GameResult.win)
            {
                inGameCycleController.GridInputController.ReleaseLock(this);
                canPulse = true;
                if (onPulseEnabled != null)
                {
                    onPulseEnabled();
                    onPulseEnabled = null;
                }
                tutorialAlreadyShow = false;
                yield break;
            }
        }

        // Only required, still unexecuted win conditions count; if none remain, the tutorial is
        // skipped and pulsing is restored.
        var allCompleted = true;
        foreach (var winCondition in inGameCycleController.CurrentUnexecutedWinConditions)
        {
            if (winCondition.winConditionModel.Required)
            {
                allCompleted = false;
                break;
            }
        }
        if (allCompleted)
        {
            inGameCycleController.GridInputController.ReleaseLock(this);
            canPulse = true;
            if (onPulseEnabled != null)
            {
                onPulseEnabled();
                onPulseEnabled = null;
            }
            tutorialAlreadyShow = false;
            yield break;
        }


        inGameCycleController.GridInputController.AddLock(this);
        tutorialObject = NGUITools.AddChild(Singleton<OverlayUIRootComponent>.Instance.gameObject, tutorialPrefab);
        ItselfDestroyer destroyer = tutorialObject.GetComponent(typeof(ItselfDestroyer)) as ItselfDestroyer;
        if (destroyer != null)
        {
            // Closing the tutorial restores the wheel and releases the input lock.
            destroyer.DestroyHandler += delegate
            {
                EnablePulsing();
                inGameCycleController.GridInputController.ReleaseLock(this);
            };
        }
        transform.MoveToLayer(LayerMask.NameToLayer("overlayUI"));
        tutorialObject.SetActive(true);
        inGameCycleController.GridInputController.ReleaseLock(this);
        // The parent is saved before reparenting under the tutorial so EnablePulsing can put the
        // wheel back.
        oldTransform = transform.parent;
        transform.parent = tutorialObject.transform;
        // Toggling active runs OnDisable and OnEnable under the new parent; OnDisable also clears
        // the power-up effect and powerParts.
        gameObject.SetActive(false);
        gameObject.SetActive(true);
    }

    /// <summary>
    /// With an animator assigned, a preWin reached with nothing in flight hides the wheel at once;
    /// any end result also stops tracking newly created blocks.
    /// </summary>
    void OnGameResultChanged(AbstractInGameCycleController.GameResult prev, AbstractInGameCycleController.GameResult current)
    {
        if (cycleOffAnim != null)
        {
            if (current == AbstractInGameCycleController.GameResult.preWin && partsFlying <= 0)
            {
                StartCoroutine(WaitingForStopCoroutine());
            }
        }
        if (current == AbstractInGameCycleController.GameResult.preWin ||
            current == AbstractInGameCycleController.GameResult.win ||
            current == AbstractInGameCycleController.GameResult.loss)
        {
            blockFactoryController.onCreateBlockEvent -= OnBlockCreatedTutorial;
            blockFactoryController.onCreateBlockEvent -= OnBlockCreated;
        }
    }

    /// <summary>
    /// Waits until the fill exactly equals the progress ratio before triggering the "hide"
    /// animation, so the wheel shows its final charge first.
    /// </summary>
    IEnumerator WaitingForStopCoroutine()
    {
        while (progress / toFull != mainTexture.fillAmount)
        {
            yield return null;
        }
        cycleOffAnim.enabled = true;
        cycleOffAnim.SetTrigger("hide");
    }

    /// <summary>
    /// Accepts only MagicCandyBlock instances whose model View matches the View of any configured
    /// target model.
    /// </summary>
    bool IsTargetBlock(Block block)
    {
        if (!(block is MagicCandyBlock))
        {
            return false;
        }

        for (int i = targetBlockModels.Length - 1; i >= 0; i--)
        {
            var tbm = targetBlockModels[i];
            BlockModel targetModel = tbm.Model as BlockModel;
            if (targetModel != null && targetModel.View == block.blockModel.View)
            {
                return true;
            }
        }
        return false;
    }
}
