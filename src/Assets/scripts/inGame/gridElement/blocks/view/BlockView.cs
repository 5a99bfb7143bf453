/*
 * Drives the visuals of a pooled grid block: setModel binds it to a Block model and subscribes to
 * the model's events, and each event becomes Animator parameters, sounds, tweens or pooled
 * explosion effects. Awake resolves explosion pools by name and records which whitelisted Animator
 * parameters the controller really defines, and most animator calls check that set first. A death
 * starts in onDestroyEvent, continues through OnDestroyEvent, can include a flight via fly and
 * onFlied, and ends in destroySelf, which removes the model from the grid's flying blocks and
 * returns the object to its pool or destroys it. Reuse from the pool relies on setModel, OnEnable
 * and OnDisable resetting the per-life flags.
 */
using System;
using System.Collections.Generic;
using Assets.modules.utils;
using Assets.modules.utils.pool;
using Assets.Modules.utils;
using Assets.Modules.utils.singletone;
using Assets.scripts.Controllers;
using Assets.scripts.inGame;
using Assets.scripts.Sounds;
using Assets.Scripts.inGame;
using Assets.Scripts.inGame.grid;
using InGame;
using UnityEngine;

namespace Assets.scripts.inGame.gridElement.blocks.view
{
    public class BlockView : PoolableMonoBehaviour
    {
        public Animator  animator;

        [Header("Idle")]
        public float minIdleSwitchT = 5f;
        public float maxIdleSwitchT = 30.0f;

        [Header("Fingerline")]
        public Transform bridge;

        [Header("Main in Animation")]
        public Transform mainObject;

        [Header("Destroy")]
        public FlyingToTargetTimeAnimation FlyingToTargetTimeAnimation;

		public Color explosionColor = Color.white;

        /// <summary>
        /// Set true by the model's alternative-death event and false by the normal-death event and
        /// OnDisable; while true, a death skips the explosion views and plays the fly sound instead
        /// of the destroy sound.
        /// </summary>
        public bool IsAlternativeDeath { get; protected set; }

        [Header("Sounds")]
        public ElementSounds SoundsProvider;

        [SerializeField]
        private List<string> explosionPoolsName;

		protected List<ObjectPoolWrapper> explosionPools = new List<ObjectPoolWrapper>();

        /// <summary>
        /// Cached once in Awake, so sprites added as children later are not dimmed by blackout or
        /// reordered by ChangeViewDepth.
        /// </summary>
        protected List<SpriteRenderer>       childrenSpriteRenderers;

        protected InGame.BlockTrail currentBlockTrail;
        /// <summary>
        /// Looked up from the scene on every access; EnableBlockTrail reads it once into a local.
        /// </summary>
        protected InGame.BlockTrailProvider BlockTrailProvider
        {
            get
            {
                return SceneComponentProvider.GetComponent(typeof(InGame.BlockTrailProvider)) as InGame.BlockTrailProvider;
            }
        }

		/// <summary>
		/// Filled in Awake with the names from usedAnimatorParams that the Animator controller
		/// really declares; handlers check it so they only set parameters that exist.
		/// </summary>
		protected HashSet<string> availableAnimatorParams = new HashSet<string>();
		/// <summary>
		/// Whitelist compared against the controller's parameters; only names listed here can
		/// become available.
		/// </summary>
		private readonly HashSet<string> usedAnimatorParams = new HashSet<string>{"lifeCount", "isAlternativeDeath", "destroy", "damage",
			"inChain", "generatedCrunch", "generated", "fall", "onFell", "onFlied", "idle1", "idle2", "idle3", "rotate", "multicolor", "onDamage"};

        [NonSerialized]
		public bool isDisableAnimator = true;

		[Header("OnDataChanged")]
		[SerializeField] private bool setTriggerOnDataChanged;
		[SerializeField] private string triggerNameOnDataChanged;

        [Header("Explosion")]
        public bool explosionsOnDamage;
        [NonSerialized]
        public bool isDestroyed = false;

        public Block    block;

        [Header("Life")]
        public TextMesh lifeCountText;

        /// <summary>
        /// Uses cachedModel once block has been cleared, as onDestroyEvent does after handling a
        /// death; with neither, it logs an error and returns a NaN vector.
        /// </summary>
        public Vector3 AlternativeDeathDstPos
        {
            get
            {
                if (block != null)
                {
                    return WinConditionAnimTargetManager.GetTargetForAnim(block.blockModel, this);
                }

                if (cachedModel != null)
                {
                    return WinConditionAnimTargetManager.GetTargetForAnim(cachedModel, this);
                }

                Debug.LogError("There is no block model", this);
                return new Vector3(float.NaN, float.NaN, float.NaN);
            }
        }

        public virtual bool IsHidingBlock
        {
            get { return false; }
        }

        /// <summary>
        /// Resolved lazily through the property; OnDisable reads this field directly so disabling
        /// never triggers the scene lookup.
        /// </summary>
        private InGameCycleController.ShuffleInGameCycleController _inGameCycleController;
        private InGameCycleController.ShuffleInGameCycleController inGameCycleController
        {
            get
            {
                if (_inGameCycleController == null)
                {
                    _inGameCycleController = SceneComponentProvider.GetComponent(typeof(InGameCycleController.ShuffleInGameCycleController)) as InGameCycleController.ShuffleInGameCycleController;
                }
                return _inGameCycleController;
            }
        }

        /// <summary>
        /// Both flags are reset to true in setModel; UseExplosionsOnDeath gates the explosion views
        /// and UseAnimationOnDeath gates the destroy trigger in the death path.
        /// </summary>
        [NonSerialized]
        public bool UseExplosionsOnDeath;

        [NonSerialized]
        public bool UseAnimationOnDeath;

        /// <summary>
        /// When set, OnDestroyEvent only moves the view to layer 0 and neither triggers the destroy
        /// animation nor calls destroySelf.
        /// </summary>
        [NonSerialized]
        public bool IsGathering;

        public SpriteRendererSet Sprites;

        public string blockTrailName;

        public virtual void UpdateView()
        {

        }

        /// <summary>
        /// Binds this view to a block in both directions (block.view and the event subscriptions);
        /// the flags are reset here because a pooled instance keeps values from its previous use.
        /// </summary>
        public virtual void setModel(Block block)
        {
            this.block = block;
            block.view = this;

            UseExplosionsOnDeath = true;
            UseAnimationOnDeath = true;
            IsGathering = false;
            isDestroyed = false;

            Sprites = GetComponent<SpriteRendererSet>();

            subscribeOnModelEvents();

			// Seeds the animator and the text with the model's current life count; later changes
			// arrive through updateLifeCount.
			if(animator != null && availableAnimatorParams.Contains("lifeCount"))
			{
				animator.enabled = true;
                animator.SetInteger("lifeCount", block.lifeCount);
			}

            if (lifeCountText != null)
            {
                lifeCountText.text = block.lifeCount.ToString();
            }
        }

        public virtual void SetAccent(int inGameAccentLayer)
        {

        }

        public void OnGeneratedHide()
        {
            if (animator != null && availableAnimatorParams.Contains("generatedCrunch"))
            {
                animator.enabled = true;
                animator.SetTrigger("generatedCrunch");
            }
        }

        public virtual void OnCellChange(CellPosition cellPosition)
        {
            
        }

        /// <summary>
        /// Shuffle start and end attach and detach a trail; see EnableBlockTrail for how the trail
        /// instance is reused.
        /// </summary>
        public void OnShuffleStarted()
        {
            EnableBlockTrail();
        }

        public void OnShuffleEnded()
        {
            DisableBlockTrail();
        }

        public event Action<BlockView> OnGameObjectDestroyed;

        public virtual void Rotate()
        {
			if(animator != null && availableAnimatorParams.Contains("rotate"))
			{
                animator.enabled = true;
				animator.SetTrigger("rotate");
			}
		}

        /// <summary>
        /// Common end of the death paths: removes the cached model from the grid's flying set,
        /// clears it, notifies OnGameObjectDestroyed subscribers, stops tweens, then returns the
        /// object to its pool when parentOnRelease is set or destroys it otherwise.
        /// </summary>
        public virtual void destroySelf()
        {
            var _inGameGrid = SceneComponentProvider.GetComponent(typeof(InGameGrid)) as InGameGrid;
            if (_inGameGrid != null)
            {
                _inGameGrid.RemoveFlyingBlock(cachedModel);
            }
            cachedModel = null;

            if (OnGameObjectDestroyed != null)
            {
                OnGameObjectDestroyed(this);
            }

			isDestroyed = true;

            // Cancelling here stops running fall or flight tweens from moving the object after it
            // is released.
            LeanTween.cancel(this.gameObject);

            if (animator != null)
            {
                animator.enabled = true;

                // With an animator, the resetState state is played and the object is parked at x =
                // -1000, then released with 1f instead of the no-argument release used without an
                // animator.
                animator.Play("resetState");

                transform.position = new Vector3(-1000, 0, 0);

                if (parentOnRelease != null)
                {
                    onReadyToRelease(1f);
                }
                else
                {
                    Destroy(gameObject);
                }
            }
            else
            {
                if (parentOnRelease != null)
                {
                    onReadyToRelease();
                }
                else
                {
                    Destroy(gameObject);
                }
            }
        }

        /// <summary>
        /// Kept from OnDestroyEvent so destroySelf can remove it from the grid's flying blocks and
        /// AlternativeDeathDstPos can still target it after block is cleared.
        /// </summary>
        private BlockModel cachedModel;

        /// <summary>
        /// Guards fly against repeat calls; reset in OnEnable so a reused pooled instance can fly
        /// again.
        /// </summary>
        private bool isFlying = false;

        /// <summary>
        /// Starts the flight from the current position to AlternativeDeathDstPos; the animation
        /// calls onFlied when done and returns a duration that is reported to the cycle controller
        /// through ConfirmActivityFor.
        /// </summary>
        public virtual void fly()
        {
            // this == null uses Unity's overloaded equality, which is true once the object has
            // been destroyed.
            if (this == null || inGameCycleController == null)
            {
                return;
            }
            if (isFlying)
            {
                return;
            }
            // The flag is set before the animation controller check, so a missing controller still
            // blocks later attempts until OnEnable runs.
            isFlying = true;
            var animController = FlyingToTargetTimeAnimation.GetInstance();

            if (animController == null)
            {
                return;
            }

            var lifeT = animController.ApplyFlyingAnimation(gameObject, transform.position, AlternativeDeathDstPos, onFlied);
            
            inGameCycleController.ConfirmActivityFor(lifeT);

			if (SoundsProvider != null)
			{
                SendSoundEvent(SoundsProvider.SoundOnFly);
            }
        }

        protected override void Awake()
        {
            base.Awake();
            childrenSpriteRenderers = new List<SpriteRenderer>(GetComponentsInChildren<SpriteRenderer>()); // for blackout

			// Without the controller the pool list stays empty and deaths produce no explosion
			// views.
			var explosionblocksController = SceneComponentProvider.GetComponent(typeof(ExplosionBlocksController)) as ExplosionBlocksController;

			if(explosionblocksController != null)
			{
				// Names are read from last to first, so explosionPools holds them reversed;
				// createBlockExplosionViews also walks backwards, so explosions come out in
				// serialized order. Example: names A, B, C are stored as C, B, A and spawned as A,
				// B, C.
				for(int i = explosionPoolsName.Count - 1; i >= 0; i--)
				{
	                var name = explosionPoolsName[i];

					explosionPools.Add(explosionblocksController.GetPoolByName(name));
				}
			}

			// Only parameters present in both the controller and usedAnimatorParams are recorded.
			if(animator != null)
			{
				var parameters = animator.parameters;

				for (int i = 0; i < parameters.Length; i++)
				{
					if(usedAnimatorParams.Contains(parameters[i].name))
					{
						availableAnimatorParams.Add(parameters[i].name);
					}
				}
			}
        }

        protected void OnEnable()
        {
            isFlying = false;
        }

        protected override void onBusy()
        {
            base.onBusy();
        }

        /// <summary>
        /// Drops the model reference and the alternative-death flag and stops the idle cycle so a
        /// pooled instance starts fresh; tweens keep running only when the current game result is a
        /// win.
        /// </summary>
        protected virtual void OnDisable()
        {
            block = null;
            IsAlternativeDeath = false;
            StopSwitchIdleCycle();
            if (_inGameCycleController != null && inGameCycleController.CurrentGameResult != InGameCycleController.AbstractInGameCycleController.GameResult.win)
            {
                LeanTween.cancel(this.gameObject);
            }
        }

        protected virtual void PlayStartSound()
        {
			if (SoundsProvider != null)
			{
                SendSoundEvent(SoundsProvider.SoundOnStart);
            }
        }

        /// <summary>
        /// Each handler added here has a matching removal in unsubscribeOnModelEvents; an override
        /// that adds one should remove it there as well.
        /// </summary>
        protected virtual void subscribeOnModelEvents()
        {
            block.destroyEventHandler        += onDestroyEvent;
            block.damageEventHandler         += onDamageEvent;
            block.focusChangeEventHandler    += onFocusChangeEvent;
            block.onTouchEventHandler        += onTouchEvent;
            block.OnGeneratedEventHandler    += OnGeneratedEvent;
            block.onFallEventHandler         += onFallEvent;
            block.onFellEventHandler         += onFellEvent;
            block.onHighlightEventHandler    += onHighlightEvent;
            block.onBlackoutEventHandler     += onBlackoutEvent;
            block.bridgeChangeEventHanlder   += onBridgeChangeEvent;
            block.onAlternativeDethEventHandler += onAlternativeDethEvent;
            block.onNormalDethEventHandler      += onNormalDethEvent;
	        block.BlockDataChanged += OnBlockDataChanged;
        }

        /// <summary>
        /// Does nothing when no block is bound, so it can be called after block has been cleared.
        /// </summary>
        protected virtual void unsubscribeOnModelEvents()
        {
            if(block == null)
            {
                return;
            }
            block.destroyEventHandler -= onDestroyEvent;
            block.damageEventHandler -= onDamageEvent;
            block.focusChangeEventHandler -= onFocusChangeEvent;
            block.onTouchEventHandler -= onTouchEvent;
            block.OnGeneratedEventHandler -= OnGeneratedEvent;
            block.onFallEventHandler -= onFallEvent;
            block.onFellEventHandler -= onFellEvent;
            block.onHighlightEventHandler -= onHighlightEvent;
            block.onBlackoutEventHandler -= onBlackoutEvent;
            block.bridgeChangeEventHanlder -= onBridgeChangeEvent;
            block.onAlternativeDethEventHandler -= onAlternativeDethEvent;
            block.onNormalDethEventHandler -= onNormalDethEvent;

	        block.BlockDataChanged -= OnBlockDataChanged;
        }

		protected virtual void OnBlockDataChanged(Block blockModel)
		{
			if (animator != null && setTriggerOnDataChanged)
			{
                animator.enabled = true;
                animator.SetTrigger(triggerNameOnDataChanged);
			}
		}

        /// <summary>
        /// Entry point of a model-driven death: detaches from the model first so no further events
        /// reach this view, reparents under the cycle controller's ExplosionsStorage, then runs the
        /// animated death or, for a silent destroy, goes straight to destroySelf.
        /// </summary>
        protected virtual void onDestroyEvent(Block _block, bool isSilent)
        {
            unsubscribeOnModelEvents();

			if(gameObject != null && inGameCycleController != null)
			{
				transform.parent = inGameCycleController.ExplosionsStorage;
			}

			isDisableAnimator = false;

            if(!isSilent)
            {
                if (UseExplosionsOnDeath && !IsAlternativeDeath)
                {
                    createBlockExplosionViews().ForEach(expl =>
                    {
                        expl.Explode();
                    });
                }

                // OnDestroyEvent runs before block is nulled below because it reads
                // block.blockModel and block.view.
                OnDestroyEvent();   
            }
			else
			{
				destroySelf();
			}

			block = null;
        }

        /// <summary>
        /// Chooses how the view dies. With an isAlternativeDeath parameter, the model is cached and
        /// registered with the grid as flying before the bool is set, and an alternative death
        /// moves to layer 0. Then a gathering view only moves to layer 0, an animator with destroy
        /// plays it when UseAnimationOnDeath is set, and otherwise destroySelf runs at once.
        /// </summary>
        protected virtual void OnDestroyEvent()
        {
            if (animator != null && availableAnimatorParams.Contains("isAlternativeDeath") && block != null && block.view != null)
            {
                var _inGameGrid = SceneComponentProvider.GetComponent(typeof(InGameGrid)) as InGameGrid;
                if (_inGameGrid == null)
                {
                    // Without a grid the whole method stops here, skipping the sounds and the
                    // destroy trigger too.
                    return;
                }
                
                cachedModel = block.blockModel;

                _inGameGrid.AddFlyingBlock(block.blockModel);

                animator.enabled = true;
                  
                animator.SetBool("isAlternativeDeath", IsAlternativeDeath);

                if (IsAlternativeDeath)
                {
                    GameObjectUtils.MoveToLayer(transform, 0);
                }
            }

			if (SoundsProvider != null)
			{
                if (IsAlternativeDeath)
                {
                    SendSoundEvent(SoundsProvider.SoundOnStartFly);
                }
                else
                {
                    SendSoundEvent(SoundsProvider.SoundOnDestroy);
                }
            }

            if (IsGathering)
            {
                GameObjectUtils.MoveToLayer(transform, 0);
            }
            else if (animator != null && availableAnimatorParams.Contains("destroy") && UseAnimationOnDeath)
            {
                animator.enabled = true;
                animator.SetTrigger("destroy");
            }
            else
            {
                destroySelf();
            }
        }

		/// <summary>
		/// Takes one view from each pool, placed at the block's position and tinted with
		/// explosionColor; null pools and pools that return no object are skipped, so the list can
		/// be shorter than explosionPools or empty.
		/// </summary>
		protected virtual List<BlockExplosionView> createBlockExplosionViews()
        {
			var views = new List<BlockExplosionView>();

			if(explosionPools == null)
			{
				return views;
			}

            for (int i = explosionPools.Count - 1; i >= 0; i--)
            {
                var pool = explosionPools[i];
				
                if (pool == null)
                {
                    continue;
                }

				var view = pool.getObject<BlockExplosionView>();

				if (view == null)
                {
					continue;
                }

				view.transform.position = transform.position;

				view.SetExplosionColor(explosionColor);

                views.Add(view);
			}

			return views;
		}

        /// <summary>
        /// Updates the life display, then plays the damage sound, the idle sound while lives
        /// remain, the damage trigger, and explosion views when explosionsOnDamage is set. For
        /// example lifeCount going from 2 to 1 plays both sounds, while reaching 0 plays only the
        /// damage sound.
        /// </summary>
        protected virtual void onDamageEvent(Block _block)
        {
			updateLifeCount();

			if (SoundsProvider != null)
			{
				SendSoundEvent(SoundsProvider.SoundOnDamage);
			}

			if (block.lifeCount > 0 && SoundsProvider != null)
			{
				if (block.lifeCount > 0)
				{
					SendSoundEvent(SoundsProvider.SoundOnIdle);
				}
			}

			if (animator != null && availableAnimatorParams.Contains("damage"))
            {
                animator.enabled = true;
                animator.SetTrigger("damage");
			}

			if(explosionsOnDamage)
			{
				createBlockExplosionViews().ForEach(expl =>
				{
					expl.Explode();
				});
			}
		}

        /// <summary>
        /// Mirrors focus into the inChain bool, so the animator holds that state until focus is
        /// lost.
        /// </summary>
        public virtual void onFocusChangeEvent(Block _block, bool isInFocus)
        {
			if (animator != null && availableAnimatorParams.Contains("inChain"))
			{
				animator.enabled = true;
                animator.SetBool("inChain", isInFocus);
			}
		}

        /// <summary>
        /// Only touch-down reacts; release is ignored.
        /// </summary>
        protected virtual void onTouchEvent(Block _block, bool isTouchDown)
        {
            if (!isTouchDown)
            {
                return;
            }

			if (SoundsProvider != null)
			{
				SendSoundEvent(SoundsProvider.SoundOnTouchDown);
			}

			if (animator != null && availableAnimatorParams.Contains("click"))
            {
				animator.enabled = true;
                animator.SetTrigger("click");
			}
		}

        protected virtual void OnGeneratedEvent(Block b)
        {
			if (animator != null && availableAnimatorParams.Contains("generated"))
			{
				animator.enabled = true;
                animator.SetTrigger("generated");
			}
		}

        /// <summary>
        /// Sets fall to true; onFellEvent clears it on landing.
        /// </summary>
        protected virtual void onFallEvent(Block _block)
        {
			if (animator != null && availableAnimatorParams.Contains("fall"))
			{
				animator.enabled = true;
                animator.SetBool("fall", true);
			}
        }

        /// <summary>
        /// On landing, clears fall and plays a three-stage squash on the first child using
        /// BlockTweenParams: a push toward the gravity side, a rebound to the opposite side, and a
        /// return to rest. Each stage's completion snaps the child to its exact end values before
        /// starting the next.
        /// </summary>
        protected virtual void onFellEvent(Block _block)
        {
        if (animator == null)
        {
            return;
        }

        if (availableAnimatorParams.Contains("fall"))
        {
            animator.enabled = true;
            animator.SetBool("fall", false);
        }

        var tweenParams = BlockTweenParams.Instance;

        if (tweenParams == null)
        {
            return;
        }

        if (block == null || block.cellPosition == null)
        {
            return;
        }

        // For Left and Right the X and Y scale deltas are swapped so the squash follows the
        // horizontal axis. Example for Down with OnFellDeltaFirstFallPosition 0.1 and
        // OnFellDeltaPosition 0.05: the child moves to (0, -0.1, 0), then to (0, 0.05, 0), then
        // back to zero.
        var dir = block.cellPosition.gravityDir;

        Vector3 positionVector = Vector3.zero;
        Vector3 scaleVector = Vector3.zero;

        Vector3 scaleFirstFallVector = Vector3.zero;
        Vector3 positionFirstFallVector = Vector3.zero;

        // A direction matching none of the cases leaves all four vectors at zero.
        switch (dir)
        {
            case (int)CellPosition.GravityDir.Down:
                positionVector = new Vector3(0, tweenParams.OnFellDeltaPosition, 0);
                scaleVector = new Vector3(tweenParams.OnFellDeltaScaleX, tweenParams.OnFellDeltaScaleY, 1);
                scaleFirstFallVector = new Vector3(tweenParams.OnFellDeltaFirstFallScaleX, tweenParams.OnFellDeltaFirstFallScaleY, 1);
                positionFirstFallVector = new Vector3(0, -tweenParams.OnFellDeltaFirstFallPosition, 0);
                break;
            case (int)CellPosition.GravityDir.Up:
                positionVector = new Vector3(0, -tweenParams.OnFellDeltaPosition, 0);
                scaleVector = new Vector3(tweenParams.OnFellDeltaScaleX, tweenParams.OnFellDeltaScaleY, 1);
                scaleFirstFallVector = new Vector3(tweenParams.OnFellDeltaFirstFallScaleX, tweenParams.OnFellDeltaFirstFallScaleY, 1);
                positionFirstFallVector = new Vector3(0, tweenParams.OnFellDeltaFirstFallPosition, 0);
                break;
            case (int)CellPosition.GravityDir.Left:
                positionVector = new Vector3(tweenParams.OnFellDeltaPosition, 0, 0);
                scaleVector = new Vector3(tweenParams.OnFellDeltaScaleY, tweenParams.OnFellDeltaScaleX, 1);
                scaleFirstFallVector = new Vector3(tweenParams.OnFellDeltaFirstFallScaleY, tweenParams.OnFellDeltaFirstFallScaleX, 1);
                positionFirstFallVector = new Vector3(-tweenParams.OnFellDeltaFirstFallPosition, 0, 0);
                break;
            case (int)CellPosition.GravityDir.Right:
                positionVector = new Vector3(-tweenParams.OnFellDeltaPosition, 0, 0);
                scaleVector = new Vector3(tweenParams.OnFellDeltaScaleY, tweenParams.OnFellDeltaScaleX, 1);
                scaleFirstFallVector = new Vector3(tweenParams.OnFellDeltaFirstFallScaleY, tweenParams.OnFellDeltaFirstFallScaleX, 1);
                positionFirstFallVector = new Vector3(tweenParams.OnFellDeltaFirstFallPosition, 0, 0);
                break;
        }

        var childTr = transform.GetChild(0);

        if (childTr == null)
        {
            return;
        }

        // Resets the child to rest so each landing starts from the same pose.
        childTr.localPosition = Vector3.zero;
        childTr.localScale    = Vector3.one;

        LeanTween.moveLocal(childTr.gameObject, positionFirstFallVector, tweenParams.OnFellTimeFirstFall).setEase(tweenParams.OnFellDeltaFirstFallPositionCurve);
        LeanTween.scale(childTr.gameObject, scaleFirstFallVector, tweenParams.OnFellTimeFirstFall).setEase(tweenParams.OnFellDeltaFirstFallPositionCurve).setOnComplete(() =>
        {
            // These checks rely on Unity's overloaded null test, which becomes true when the
            // objects are destroyed while the tween is still running.
            if (transform == null ||
                childTr == null   || 
                tweenParams == null)
            {
                return;
            }

            childTr.localScale    = scaleFirstFallVector;
            childTr.localPosition = positionFirstFallVector;
            
            LeanTween.moveLocal(childTr.gameObject, positionVector, tweenParams.OnFellTimeUp).setEase(tweenParams.OnFellPositionCurveUp);
            LeanTween.scale(childTr.gameObject, scaleVector, tweenParams.OnFellTimeUp).setEase(tweenParams.OnFellScaleCurveUp).setOnComplete(() =>
            {
                if (transform == null ||
                    childTr   == null ||
                    tweenParams == null)
                {
                    return;
                }

                childTr.localPosition = positionVector;
                childTr.localScale    = scaleVector;

                LeanTween.moveLocal(childTr.gameObject, Vector3.zero, tweenParams.OnFellTimeDown).setEase(tweenParams.OnFellPositionCurveDown);
                LeanTween.scale(childTr.gameObject, Vector3.one, tweenParams.OnFellTimeDown).setEase(tweenParams.OnFellScaleCurveDown).setOnComplete(() =>
                {
                    if (transform == null ||
                        childTr   == null)
                    {
                        return;
                    }
                    childTr.localPosition = Vector3.zero;
                    childTr.localScale    = Vector3.one;
                });
            });
        });

        if (SoundsProvider != null)
        {
            SendSoundEvent(SoundsProvider.SoundOnFall);
        }
        }

        /// <summary>
        /// Reads IsAlternativeDeath at call time, so onAlternativeDethEvent must run first for the
        /// alternative branch to be chosen.
        /// </summary>
        public virtual void MulticolorAnimation()
        {
            if (animator != null)
            {
                animator.enabled = true;
                animator.SetBool("isAlternativeDeath", IsAlternativeDeath);
                animator.SetTrigger("multicolor");
            }
        }

        /// <summary>
        /// Only records the choice; the dst argument is not used, and the flight target comes from
        /// AlternativeDeathDstPos.
        /// </summary>
        protected virtual void onAlternativeDethEvent(Block _block, Vector3 dst)
        {
			IsAlternativeDeath = true;
		}

        /// <summary>
        /// Completion callback of the flight started in fly: plays onFlied when the animator has
        /// it, otherwise finishes at once through destroySelf; the arrival sound plays in both
        /// cases.
        /// </summary>
        protected virtual void onFlied()
        {
            if (animator != null && availableAnimatorParams.Contains("onFlied"))
            {
                animator.enabled = true;
                animator.SetTrigger("onFlied");
            }
            else
            {
                destroySelf();
            }

			if (SoundsProvider != null)
			{
				SendSoundEvent(SoundsProvider.SoundOnFlown);
			}
        }

        /// <summary>
        /// The text shows the count only while it is positive and is blank at zero or below, e.g. 3
        /// shows 3 and 0 shows an empty text.
        /// </summary>
        protected virtual void updateLifeCount()
        {
            if (lifeCountText != null)
            {
                lifeCountText.text = block.lifeCount > 0 ? (block.lifeCount + string.Empty) : string.Empty;
            }

            if (animator != null && availableAnimatorParams.Contains("lifeCount") && block != null)
			{
                animator.enabled = true;
                animator.SetInteger("lifeCount", block.lifeCount);
			}
		}

        protected virtual void onNormalDethEvent(Block _block)
        {
			IsAlternativeDeath = false;
		}

        protected virtual void onHighlightEvent(Block _block, bool turn)
        {
            onBlackoutEvent(_block, turn);
        }

        /// <summary>
        /// Keeps each sprite's RGB and sets alpha to 0.7 when turned on and back to 1 when off;
        /// highlight uses the same dimming.
        /// </summary>
        protected virtual void onBlackoutEvent(Block _block, bool turn)
        {
            foreach (SpriteRenderer spr in childrenSpriteRenderers)
            {
                spr.color = new Color(spr.color.r, spr.color.g, spr.color.b, turn ? 0.7f : 1.0f);
            }
        }

        /// <summary>
        /// Rotates the bridge around Z to 180 degrees plus the angle of (dx, dy); for example dx 1,
        /// dy 0 gives 180 degrees and dx 0, dy 1 gives 270. Turning it off only hides the bridge.
        /// </summary>
        public virtual void onBridgeChangeEvent(Block _block, bool turn, int dx, int dy)
        {
            if(turn)
            {
                if(bridge == null)
                {
                    return;
                }
                bridge.localRotation = Quaternion.AngleAxis(180 + Mathf.Rad2Deg * Mathf.Atan2(dy, dx), new Vector3(0, 0, 1));
                bridge.gameObject.SetActive(true);
            }
            else
            {
                if(bridge == null)
                {
                    return;
                }
                bridge.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Schedules switchIdle after a random delay between minIdleSwitchT and maxIdleSwitchT,
        /// only when both bounds are positive. With 5 and 30 and a random value of 0.4 the delay is
        /// 5 + 0.4 * 25 = 15 seconds.
        /// </summary>
        private void RunSwitchIdleCycle()
        {
            if (maxIdleSwitchT > 0 && minIdleSwitchT > 0)
            {
                CoroutineRunner.Instance.DelayedCall(switchIdle, minIdleSwitchT + UnityEngine.Random.value * (maxIdleSwitchT - minIdleSwitchT));
            }
        }

        private void StopSwitchIdleCycle()
        {
            CoroutineRunner.Instance.CancelDelayedCall(switchIdle);
        }

        /// <summary>
        /// Fires one of the idle triggers the controller supports, then schedules itself again with
        /// a new random delay, so the cycle runs until StopSwitchIdleCycle cancels it.
        /// </summary>
        private void switchIdle()
        {
            if (animator != null)
            {
                string[] idles = {"idle1", "idle2", "idle3"};
                var paramName = idles[CDRandom.RandomValue(0, idles.Length)];

                if (availableAnimatorParams.Contains(paramName))
                {
                    animator.enabled = true;
                    animator.SetTrigger(paramName);
                }
            }

            CoroutineRunner.Instance.DelayedCall(switchIdle, minIdleSwitchT + UnityEngine.Random.value * (maxIdleSwitchT - minIdleSwitchT));
        }

        /// <summary>
        /// Unset sound slots in SoundsProvider are skipped rather than played.
        /// </summary>
        protected void SendSoundEvent(SoundEvent soundEvent)
        {
            if(soundEvent != null)
            {
                soundEvent.Play();
            }
        }

        /// <summary>
        /// Applies one sorting order to every sprite cached in Awake, so the child sprites end up
        /// sharing the same order.
        /// </summary>
        public void ChangeViewDepth(int depth)
        {
            foreach (var spr in childrenSpriteRenderers)
            {
                spr.sortingOrder = depth;
            }
        }

        /// <summary>
        /// Plays a named event through the AudioManager singleton at the world origin, independent
        /// of SoundsProvider.
        /// </summary>
        public void PlaySoundEvent(string eventName)
        {
            Singleton<Assets.modules.Sounds.AudioManager>.Instance.SoundController
                .Play(eventName, Vector3.zero);
        }

        /// <summary>
        /// Fetches a trail from BlockTrailProvider the first time, parents it to this view with an
        /// identity local transform, and reuses it while it exists; OnTrailDestroyed clears the
        /// reference so the next call fetches a fresh trail.
        /// </summary>
        protected void EnableBlockTrail()
        {
            if (this == null || string.IsNullOrEmpty(blockTrailName))
            {
                return;
            }

            if (currentBlockTrail == null)
            {
                var btProvider = BlockTrailProvider;

                if (btProvider == null)
                {
                    return;
                }

                currentBlockTrail = btProvider.GetBlockTrail(blockTrailName);

                if (currentBlockTrail == null)
                {
                    return;
                }

                currentBlockTrail.transform.parent = transform;
                currentBlockTrail.transform.localPosition = Vector3.zero;
                currentBlockTrail.transform.localRotation = Quaternion.identity;
                currentBlockTrail.transform.localScale = Vector3.one;

                // This subscription is what clears currentBlockTrail once the trail reports its
                // destruction.
                currentBlockTrail.TrailDestroyed += OnTrailDestroyed;
            }

            currentBlockTrail.StartEmitting();
        }

        /// <summary>
        /// Stops emission and schedules removal; currentBlockTrail stays set until the trail
        /// reports its destruction, so an EnableBlockTrail in between restarts the same trail.
        /// </summary>
        protected void DisableBlockTrail()
        {
            if (string.IsNullOrEmpty(blockTrailName))
            {
                return;
            }

            if (currentBlockTrail == null)
            {
                return;
            }

            currentBlockTrail.StopEmitting();
            currentBlockTrail.ScheduleDestroy();
        }

        void OnTrailDestroyed(InGame.BlockTrail blockTrail)
        {
            blockTrail.TrailDestroyed -= OnTrailDestroyed;
            currentBlockTrail = null;
        }
    }
}
