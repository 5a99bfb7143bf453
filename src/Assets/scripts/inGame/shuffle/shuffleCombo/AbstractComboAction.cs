/*
 * Runs one step of a combo over a set of target cells, optionally after a delay and optionally
 * driven by a visual effect. StartAction extends the in-game cycle's activity window, waits
 * startDelay on the shared CoroutineRunner when it exceeds 0.001, then picks a Start* hook by the
 * effect's runtime type. Subclasses override these hooks and the CompleteOn* hooks to convert or
 * damage cells. Effect events are subscribed when the effect starts, and each handler unsubscribes
 * itself when it fires. CompleteAction disposes the effect and raises ComboActionCompleted so the
 * owning combo can start chained actions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts.inGame.gridElement.blocks.behaviour;
using Assets.Modules.utils.singletone;
using Assets.Modules.utils;
using Assets.scripts.inGame.blockChain;
using Assets.scripts.inGame.InGameCycleController;

namespace Assets.Scripts.inGame.shuffle.shuffleCombo
{
    public abstract class AbstractComboAction
    {
        /// <summary>
        /// These scene services are looked up through SceneComponentProvider on every access rather
        /// than cached.
        /// </summary>
        protected static BlockFactoryController BlockFactory
        {
            get { return (BlockFactoryController)SceneComponentProvider.GetComponent(typeof(BlockFactoryController)); }
        }
        protected static CellPositionDamagingControllerFactory DmgControllerFactory
        {
            get { return (CellPositionDamagingControllerFactory)SceneComponentProvider.GetComponent(typeof(CellPositionDamagingControllerFactory)); }
        }
        protected static BaseInGameCycleController ingameCycleController
        {
            get { return (BaseInGameCycleController)SceneComponentProvider.GetComponent(typeof(BaseInGameCycleController)); }
        }

        /// <summary>
        /// RemoveTargets replaces this array with a new one instead of editing it in place.
        /// </summary>
        public CellPosition[] Targets { get; protected set; }

        protected AbstractComboEffect effect;
        private float startDelay;

        public AbstractComboAction(CellPosition[] targets, AbstractComboEffect effect, float startDelay)
        {
            Targets = targets;
            this.effect = effect;
            this.startDelay = startDelay;
        }

        /// <summary>
        /// Raised only from CompleteAction; Abort does not raise it.
        /// </summary>
        public event Action<AbstractComboAction> ComboActionCompleted;

        public void StartAction()
        {
            // Without a cycle controller the action never starts, so its completion event never
            // fires either.
            AbstractInGameCycleController icCycle = ingameCycleController;

            if (icCycle == null)
                return;

            // The extra 0.1s keeps the cycle active until the delayed start has happened; for
            // example, startDelay 0.5 confirms 0.6s.
            icCycle.ConfirmActivityFor(startDelay + 0.1f);

            // Delays of 0.001 or less start synchronously inside this call.
            if (startDelay > 0.001f)
                CoroutineRunner.Instance.StartCoroutine(WaitAndStart());
            else
                DelayedStart();
        }

        /// <summary>
        /// Does nothing by default; OnApplyAction calls it when a SingleComboEffect signals that
        /// the action should be applied.
        /// </summary>
        public virtual void ApplyAction() {}
        public void Abort()
        {
            CleanUp();
        }

        /// <summary>
        /// Keeps the targets not found in cellpos, in their original order; for example, Targets
        /// [A,B,C] with cellpos [B] become [A,C]. The same flag is reset before continue so the
        /// next target starts unmatched.
        /// </summary>
        public void RemoveTargets(List<CellPosition> cellpos)
        {
            List<CellPosition> l = new List<CellPosition>();
            Boolean same = false;
            for(int i = 0; i < Targets.Length; ++i)
            {
                for(int j = 0; j < cellpos.Count; ++j)
                {
                    if (Targets[i] == cellpos[j])
                    {
                        same = true;
                        break;
                    }
                }
                if (same)
                {
                    same = false;
                    continue;
                }
                l.Add(Targets[i]);
            }
            Targets = l.ToArray();
        }

        private IEnumerator WaitAndStart()
        {
            yield return new UnityEngine.WaitForSeconds(startDelay);
            DelayedStart();
        }

        private void DelayedStart()
        {
            // The checks run in this order and the first matching type wins; with no effect,
            // activity is extended by another 0.1s and the no-effect path runs at once.
            if (effect == null)
            {
                ingameCycleController.ConfirmActivityFor(0.1f);
                StartNoEffect();
            }
            else if (effect is SingleComboEffect)
                StartSingleEffect();
            else if (effect is MulticolorAndMulticolorComboEffect)
                StartComboEffectWithDamage();
            else if (effect is GenericSeparateComboEffect<CellPosition>)
                StartSeparateEffect();
            else
            {
                // An unsupported effect type still completes the action, so chained actions and
                // the combo are not left waiting.
                UnityEngine.Debug.LogError("No supported effect type");
                CompleteAction();
            }
        }

        protected virtual void StartNoEffect() { }
        protected virtual void StartSingleEffect()
        {
            // Handlers are attached before StartEffect so an event raised during the start is not
            // missed.
            effect.EffectFinished += OnSingleEffectFinished;
            (effect as SingleComboEffect).ApplyActionEvent += OnApplyAction;
            effect.StartEffect();
        }
        protected virtual void StartSeparateEffect()
        {
            // The effect is given Targets before it starts because it walks them one by one and
            // reports each through TargetEffectCompleted.
            effect.EffectFinished += OnSeparateEffectFinished;
            (effect as GenericSeparateComboEffect<CellPosition>).TargetEffectCompleted += OnTargetEffectCompleted;
            (effect as GenericSeparateComboEffect<CellPosition>).SetTargets(Targets);
            effect.StartEffect();
        }
        /// <summary>
        /// The base only listens for the finish; the override must start the effect itself.
        /// </summary>
        protected virtual void StartComboEffectWithDamage()
        {
            effect.EffectFinished += OnEffectWithDamageFinished;
        }

        /// <summary>
        /// Each finish handler unsubscribes itself so it runs once per action before handing off to
        /// the subclass hook.
        /// </summary>
        private void OnSingleEffectFinished(AbstractComboEffect comboEffect)
        {
            comboEffect.EffectFinished -= OnSingleEffectFinished;
            CompleteOnSingleEffect();
        }
        private void OnSeparateEffectFinished(AbstractComboEffect comboEffect)
        {
            (comboEffect as GenericSeparateComboEffect<CellPosition>).TargetEffectCompleted -= OnTargetEffectCompleted;
            comboEffect.EffectFinished -= OnSeparateEffectFinished;
            CompleteOnSeparateEffect();
        }
        private void OnEffectWithDamageFinished(AbstractComboEffect comboEffect)
        {
            effect.EffectFinished -= OnEffectWithDamageFinished;
            CompleteOnEffectWithDamage();
        }

        /// <summary>
        /// One-shot: unsubscribes from the apply signal, then runs ApplyAction.
        /// </summary>
        protected virtual void OnApplyAction(SingleComboEffect effect)
        {
            effect.ApplyActionEvent -= OnApplyAction;
            ApplyAction();
        }
        protected virtual void OnTargetEffectCompleted(GenericSeparateComboEffect<CellPosition> comboEffect, CellPosition cellPos) {}
        protected virtual void CompleteOnSingleEffect() { }
        protected virtual void CompleteOnSeparateEffect() { }
        protected virtual void CompleteOnEffectWithDamage() { }

        protected void CompleteAction()
        {
            // The effect is disposed before listeners hear of completion.
            if(effect != null)
            {
                effect.GetRidOfIt();
            }
            if (ComboActionCompleted != null)
            {
                ComboActionCompleted(this);
            }
        }
        /// <summary>
        /// Unhooks the handlers that match the effect's type, treating any non-separate effect as a
        /// single effect, then disposes the effect without raising ComboActionCompleted.
        /// </summary>
        protected virtual void CleanUp() {
            if(effect != null)
            {
                if(effect is GenericSeparateComboEffect<CellPosition>)
                {
                    (effect as GenericSeparateComboEffect<CellPosition>).TargetEffectCompleted -= OnTargetEffectCompleted;
                    effect.EffectFinished -= OnSeparateEffectFinished;
                }
                else
                    effect.EffectFinished -= OnSingleEffectFinished;

                effect.GetRidOfIt();
            }
        }
    }
}
