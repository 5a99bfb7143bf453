/*
 * Presents a Cell on screen. setModel binds the cell, subscribes to its events and mirrors its
 * life count into the text and the animator. The event handlers then drive animator parameters and
 * sounds. On destruction, the view caches the cell's model and drops the cell, moves itself to
 * layer 0 and under the controller's ExplosionsStorage, then either plays its destroy animation or
 * removes itself at once. fly animates the view toward the win-condition target chosen from the
 * live cell or the cached model, and raises FlyEnded when the animation calls back.
 */
using System.Collections.Generic;

using Assets.Modules.utils.singletone;
using Assets.Scripts.inGame;
using Assets.scripts.controllers;
using Assets.scripts.inGame;
using Assets.scripts.inGame.gridElement.blocks;
using Assets.scripts.Sounds;

using UnityEngine;

namespace Assets.scripts.inGame.gridElement.cells.view
{
    public class CellView: MonoBehaviour
    {
        public Animator animator;
        public TextMesh lifeCountText;
        public string onSomeActionSoundName;
        public ElementSounds SoundsProvider;

        /// <summary>
        /// The bound cell. onDestroy and OnDisable set it back to null.
        /// </summary>
        [SerializeField]
        protected Cell cell;
        /// <summary>
        /// Set by the cell's death events and written into the animator's isAlternativeDeath
        /// parameter when onDestroy runs.
        /// </summary>
        protected bool isAlternativeDeath;

        /// <summary>
        /// onDestroy sets an animator parameter only if its name is in this set, and setModel adds
        /// "isAlternativeDeath".
        /// </summary>
        protected HashSet<string> availableAnimatorParams = new HashSet<string>();
        private AudioSource onSomeActionSound;

        /// <summary>
        /// Set by fly. While it is true, fly returns 0 and starts no new animation.
        /// </summary>
        protected bool isFlying;

        /// <summary>
        /// Holds the model after onDestroy clears cell, so alternativeDeathDstPos can still find a
        /// target. destroySelf clears it.
        /// </summary>
        protected CellModel cachedModel;
        public bool isDestroyed;
        public event System.Action<CellView> OnGameObjectDestroyed;

        private Vector3 alternativeDeathDstPos
        {
            get
            {
                // The live cell is tried first, then the cached model. If neither exists, an error
                // is logged and a NaN vector is returned.
                if (cell != null)
                {
                    return Assets.Scripts.inGame.WinConditionAnimTargetManager.GetTargetForAnim(cell.cellModel, this);
                }
                else if (cachedModel != null)
                {
                    return Assets.Scripts.inGame.WinConditionAnimTargetManager.GetTargetForAnim(cachedModel, this);
                }

                Debug.LogError("There is no cell model", this);
                return new Vector3(float.NaN, float.NaN, float.NaN);
            }
        }

        protected static Assets.scripts.inGame.InGameCycleController.BaseInGameCycleController ingameCycleController => SceneComponentProvider.GetComponent(typeof(Assets.scripts.inGame.InGameCycleController.BaseInGameCycleController)) as Assets.scripts.inGame.InGameCycleController.BaseInGameCycleController;

        public event System.Action<Cell> FlyEnded;

        /// <summary>
        /// cell must be assigned before subscribing, because subscribeOnModelEvents returns early
        /// on null. A null argument throws at the cell.view back-link.
        /// </summary>
        public virtual void setModel(Cell cell)
        {
            this.cell = cell;
            this.subscribeOnModelEvents();
            this.updateLifeCount();
            availableAnimatorParams.Add("isAlternativeDeath");
            cell.view = this;
        }

        /// <summary>
        /// Listeners are notified before tweens are cancelled and the object is destroyed. Passing
        /// true asks LeanTween to run the cancelled tweens' completion callbacks.
        /// </summary>
        public void destroySelf()
        {
            this.cachedModel = null;

            if (this.OnGameObjectDestroyed != null)
            {
                this.OnGameObjectDestroyed(this);
            }

            LeanTween.cancel(this.gameObject, true);
            // Set immediately, because GameObject.Destroy only removes the object later in the
            // frame.
            this.isDestroyed = true;
            GameObject.Destroy(this.gameObject);
        }

        public virtual float fly()
        {
            if (this.isFlying)
            {
                // A second call reports no added flight time, so callers do not wait twice.
                return 0;
            }

            this.isFlying = true;
            
            var flying = Assets.scripts.controllers.FlyingToTargetSpeedAnimation.GetInstance();
            // onFlied is the completion callback, and the returned duration is passed back to the
            // caller.
            float flyingTime = flying.ApplyFlyingAnimation(this.gameObject, this.transform.position, this.alternativeDeathDstPos, onFlied);

            // Keeps the game cycle marked active a little past the flight, so a flight of 0.8
            // confirms 0.9.
            ingameCycleController.ConfirmActivityFor(flyingTime + 0.1f);
            if (SoundsProvider != null && SoundsProvider.SoundOnFly != null)
            {
                SoundsProvider.SoundOnFly.Play();
            }

            return flyingTime;
        }

        public virtual void SetAccent(int inGameAccentLayer)
        {
        }

        public void PlaySoundEvent(string eventName)
        {
            Assets.Modules.utils.singletone.Singleton<Assets.modules.Sounds.AudioManager>.Instance.SoundController.Play(eventName, this.transform.position);
        }

        protected virtual void onDamageEvent(Cell _block)
        {
            ingameCycleController.ConfirmActivityFor(0.5f);
            this.updateLifeCount();

            if (SoundsProvider != null && SoundsProvider.SoundOnDamage != null)
            {
                SoundsProvider.SoundOnDamage.Play();
            }

            if (this.animator != null)
            {
                this.animator.SetTrigger("damage");
            }
        }
        protected virtual void onNearBurstEvent(Cell _block)
        {
            if (this.animator != null)
            {
                this.animator.SetTrigger("onNearBurst");
            }
        }

        /// <summary>
        /// Sets the animator's inChain flag while the cell is part of the current chain focus.
        /// </summary>
        public virtual void onFocusChangeEvent(Cell _block, bool isInFocus)
        {
            if (this.animator != null)
            {
                this.animator.SetBool("inChain", isInFocus);
            }
        }

        protected virtual void onTouchEvent(Cell _block, bool isTouchDown)
        {
            // Only touch-down plays a sound, and release is ignored.
            if (!isTouchDown)
            {
                return;
            }

            if (SoundsProvider != null && SoundsProvider.SoundOnTouchDown != null)
            {
                SoundsProvider.SoundOnTouchDown.Play();
            }
        }

        protected virtual void onFallEvent(Cell _block)
        {
            if (this.animator != null)
            {
                // Pairs with onFellEvent: fall stays true until the landing handler clears it and
                // fires onFell.
                this.animator.SetBool("fall", true);
            }
        }
        protected virtual void onFellEvent(Cell _block)
        {
            if (this.animator != null)
            {
                this.animator.SetBool("fall", false);
                this.animator.SetTrigger("onFell");
            }
        }

        protected virtual void onAlternativeDethEvent(Cell cell, Vector3 dst)
        {
            isAlternativeDeath = true;
        }

        /// <summary>
        /// FlyEnded receives the current cell, which is null if onDestroy has already run.
        /// </summary>
        protected void onFlied()
        {
            if (this.FlyEnded != null)
            {
                this.FlyEnded(this.cell);
            }
            if (this.animator != null)
            {
                this.animator.SetTrigger("onFlied");
            }

            if (SoundsProvider != null && SoundsProvider.SoundOnFlown != null)
            {
                SoundsProvider.SoundOnFlown.Play();
            }
        }

        protected virtual void Awake()
        {
            if(this.animator != null)
            {
                // Silences Animator warnings, such as those for the parameter names used in this
                // class that a controller may not define.
                this.animator.logWarnings = false;
            }
        }

        protected virtual void Start()
        {
        }

        protected virtual void subscribeOnModelEvents()
        {
            // Without a bound cell there is nothing to subscribe to.
            if(this.cell == null)
            {
                return;
            }

            this.cell.DamageEventHandler += onDamage;
            this.cell.DestroyEventHandler += onDestroy;
            this.cell.SpecialAction1EventHandler += onSpecialAction1Event;
            this.cell.OnFallEventHandler += onFallEvent;
            this.cell.OnFellEventHandler += onFellEvent;
            this.cell.OnAlternativeDethEventHandler += onAlternativeDethEvent;
            this.cell.OnNormalDethEventHandler += onNormalDethEvent;
        }

        protected virtual void onNormalDethEvent(Cell _block)
        {
            isAlternativeDeath = false;
        }

        protected virtual void unsubscribeOnModelEvents()
        {
            if (this.cell == null)
            {
                return;
            }

            this.cell.DamageEventHandler -= onDamage;
            this.cell.DestroyEventHandler -= onDestroy;
            this.cell.SpecialAction1EventHandler -= onSpecialAction1Event;
        }

        protected virtual void onDestroy(Cell _cell)
        {
            // Uses the bound cell rather than the argument, and must run before cell is cleared at
            // the end.
            cachedModel = cell.cellModel;

            // This hack is necessary for some odd reason, since the GameObject.SetLayer() properly sets the layer of the game object,
            // but not for the animated game objects
            // (there is a trick with animated game objects, but the trick with the animator does not work when the animator settings are ticked "animate physics")
            GameObjectUtils.MoveToLayer(this.transform, 0);

            this.unsubscribeOnModelEvents();

            // After reparenting, the view lives under the explosions storage rather than its
            // previous parent while it dies.
            this.transform.parent = ingameCycleController.ExplosionsStorage;
            if (this.animator != null && availableAnimatorParams.Contains("isAlternativeDeath"))
            {
                this.animator.SetBool("isAlternativeDeath", isAlternativeDeath);

                // The start-fly sound plays only when the animator has the isAlternativeDeath
                // parameter, whichever death kind is set.
                if (SoundsProvider != null && SoundsProvider.SoundOnStartFly != null)
                {
                    SoundsProvider.SoundOnStartFly.Play();
                }
            }

            // With an animator, the activity window is held open for 0.5 and the destroy trigger
            // plays. Without one, destroySelf runs at once, and that also clears the model cached
            // just above.
            if (this.animator != null)
            {
                ingameCycleController.ConfirmActivityFor(0.5f);
                this.animator.SetTrigger("destroy");
            }
            else
            {
                this.destroySelf();
            }

            // The destroy sound is skipped for an alternative death.
            if (!isAlternativeDeath && SoundsProvider != null && SoundsProvider.SoundOnDestroy != null)
            {
                SoundsProvider.SoundOnDestroy.Play();
            }

            this.cell = null;
        }

        protected virtual void onDamage(Cell _cell)
        {
            this.updateLifeCount();

            if (this.animator != null)
            {
                this.animator.SetTrigger("onDamage");
            }

            if (SoundsProvider != null && SoundsProvider.SoundOnDamage != null)
            {
                SoundsProvider.SoundOnDamage.Play();
            }

            // The idle sound plays again only while the cell still has life left after the hit.
            if (cell.lifeCount > 0 && SoundsProvider != null && SoundsProvider.SoundOnIdle != null)
            {
                SoundsProvider.SoundOnIdle.Play();
            }
        }

        protected virtual void onSpecialAction1Event(Cell _cell)
        {
            
            if (this.animator != null)
            {
                this.animator.SetTrigger("onSomeAction");
            }

            if (this.onSomeActionSound != null)
            {
                this.onSomeActionSound.Play();
            }
        }

        protected virtual void updateLifeCount()
        {
            if(this.lifeCountText != null)
            {
                // Positive counts are shown as text and zero or below shows nothing, so 3 gives
                // "3" and 0 gives an empty label.
                this.lifeCountText.text = this.cell.lifeCount > 0 ? this.cell.lifeCount + string.Empty : string.Empty;
            }

            //seting life count in animator
            if(this.animator != null)
            {
                // The animator receives the raw count, including zero.
                this.animator.SetInteger("lifeCount", cell.lifeCount);
            }
        }

        protected virtual void OnDisable()
        {
            // After a disable the view has no cell, so it needs setModel again before it can react
            // to the cell's events.
            this.unsubscribeOnModelEvents();
            this.cell = null;
            this.onSomeActionSound = null;
        }
        protected virtual void OnEnable() { }
    }
}
