/*
 * Starts a level by returning a queue of actions, each of which ends by calling OnActionCompleted,
 * either directly or at the end of its coroutine. ApplyLvlStartModifications records the life
 * value before applying the start modifications, and SendLifeSinkEvent reports the difference
 * afterwards. PrepareBoostUsingQueue picks which configured boosts can be used and in what order.
 * UseBoosts activates them and completes only once every activation has reported completion or
 * failure. prevLifeValue, boostUsingQueue and currentyUsedBoosts carry state from one queued step
 * to the next.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using Assets.Modules.PopupManager;
using Assets.Modules.utils;
using Assets.Modules.utils.singletone;
using Assets.scripts.gameModules.gameSettings;
using Assets.scripts.inGame;
using Assets.scripts.inGame.boosts;
using Assets.scripts.inGame.InGameCycleController;
using Assets.scripts.moduleImplementations.GEManagerImpl.geModelManager.models;
using UnityUtils.GameEventModule;

namespace Assets.scripts.inGame.scenarios
{
    public class BaseStartScenario : StartScenario
    {
        /// <summary>
        /// One start boost entry holds the boost, a wait in seconds after using it, and how many
        /// times to activate it.
        /// </summary>
        [System.Serializable]
        public class BoostUsingSettings
        {
            public Boost Boost;
            public float UsingDelay;
            public int UseAmount;
        }

        /// <summary>
        /// Target-popup boosts are used only when named in the activated names. Amulet boosts are
        /// used only when they are not also listed as target-popup boosts.
        /// </summary>
        [Header("Start boosts")]
        [SerializeField] private List<BoostUsingSettings> targetPopupBoosters = new List<BoostUsingSettings>();
        [SerializeField] private List<BoostUsingSettings> amuletBoosters = new List<BoostUsingSettings>();

        /// <summary>
        /// This delay is waited once, before the first boost, and only in sequential mode.
        /// </summary>
        [SerializeField] private float boostUsingStartDelay = 0.5f;
        [SerializeField] private bool useBoostsParallel = false;

        protected AbstractGEManager gem;
        protected GEM.CommonGEModelManager geModelManager;
        protected GameSettings gameSettings;
        protected List<BoostUsingSettings> boostUsingQueue;
        protected PopupManager popupManager;
        /// <summary>
        /// The life value is captured just before the start modifications are applied, so that
        /// SendLifeSinkEvent can report how much was taken.
        /// </summary>
        protected int prevLifeValue;

        /// <summary>
        /// This list holds one entry per pending activation, so the same boost appears once per
        /// activation.
        /// </summary>
        private List<Boost> currentyUsedBoosts;

        /// <summary>
        /// The order matters: the modifications must come before SendLifeSinkEvent, which reads
        /// prevLifeValue, and PrepareBoostUsingQueue must come before UseBoosts, which reads
        /// boostUsingQueue. Boosts are used after StartInGame and before ResumeInGame.
        /// </summary>
        protected override Queue<System.Action> MakeQueue()
        {
            Queue<System.Action> queue = new Queue<System.Action>();
            queue.Enqueue(HoldLoader);
            queue.Enqueue(SetBg);
            queue.Enqueue(LoadInGame);
            queue.Enqueue(StopHoldingLoader);
            queue.Enqueue(ShowInGame);
            queue.Enqueue(SendStartLevelEvent);
            queue.Enqueue(ApplyLvlStartModifications);
            queue.Enqueue(SendLifeSinkEvent);
            queue.Enqueue(ShowTargets);
            queue.Enqueue(SendTargetsEvent);
            queue.Enqueue(FlyThroughSectors);
            queue.Enqueue(StartInGame);
            queue.Enqueue(PrepareBoostUsingQueue);
            queue.Enqueue(UseBoosts);
            queue.Enqueue(ShowGravityHint);
            queue.Enqueue(ResumeInGame);
            return queue;
        }

        protected override void Awake()
        {
            base.Awake();
            this.gem = (AbstractGEManager)ComponentProvider.GetProviderComponent(typeof(AbstractGEManager));
            this.geModelManager = (GEM.CommonGEModelManager)this.gem.getModelManager();
            this.gameSettings = (GameSettings)ComponentProvider.GetProviderComponent(typeof(GameSettings));
            this.popupManager = PopupManager.Instance;
            this.currentyUsedBoosts = new List<Boost>();
        }

        /// <summary>
        /// This method builds the life cost from the life resource first, then adds the level's own
        /// modifications. Overrides append to this list.
        /// </summary>
        protected virtual List<UDModification> GetStartModifications()
        {
            List<UDModification> modifications = new List<UDModification>();

            // The life model is looked up by the name "life"; a null result throws on the next
            // line.
            ResourceModel lifeResource = this.geModelManager.getModelByName(typeof(ResourceModel), "life") as ResourceModel;
            modifications.AddRange(lifeResource.ResourceUserData.CreateeModificationsOnSkillUsing());
            // The level's own start modifications (a bonus level's access), as the win scenario adds the level's win
            // modifications.
            if (this.InGameCycleController.CurrentLvl.StartModifications != null)
            {
                modifications.AddRange(this.InGameCycleController.CurrentLvl.StartModifications);
            }

            return modifications;
        }

        protected void ApplyLvlStartModifications()
        {
            // Test runs skip the modifications entirely, leaving prevLifeValue and
            // LastAppliedLevelStartModifications unchanged.
            if (passer.IsTest)
            {
                OnActionCompleted();
                return;
            }
            prevLifeValue = geModelManager.LifeResource.ResourceUserData.Value;

            AbstractGEUserDataManager userDataManager = gem.getUserDataManager();
            List<UDModification> modifications = this.GetStartModifications();

            userDataManager.applayUDModifications(modifications);
            // The passer keeps the exact list that was applied.
            passer.LastAppliedLevelStartModifications = modifications;
            OnActionCompleted();
        }

        protected void SendLifeSinkEvent()
        {
            // No event is sent for infinite lives or an unchanged value. Otherwise the amount is
            // the drop: 5 lives before and 4 after gives 1.
            if (geModelManager.LifeResource.ResourceUserData.IsInfinited || geModelManager.LifeResource.ResourceUserData.Value == prevLifeValue)
            {
                OnActionCompleted();
                return;
            }

            GameEventsArgs arg = new GameEventsArgs(null);
            arg.SetArg("Type", "ResourceEvent");
            arg.SetArg("flowType", "sink");
            arg.SetArg("resourceCurrency", geModelManager.LifeResource.Name);
            arg.SetArg("amount", prevLifeValue - geModelManager.LifeResource.ResourceUserData.Value);
            arg.SetArg("itemId", "startedGame");
            this.eventManager.Notify(this.eventManager.RegisterGameEvent("StartScenario.startMods"), arg, false);

            OnActionCompleted();
        }

        protected virtual void PrepareBoostUsingQueue()
        {
            // With an empty name set, no target-popup boost qualifies, so only amulet boosts are
            // queued.
            boostUsingQueue = BuildBoostStartUsinQueue(new List<string>());
            OnActionCompleted();
        }

        /// <summary>
        /// Returns the boosts from <see cref="targetPopupBoosters"/> whose skill.Name is in the given names collection,
        /// followed by the boosts from <see cref="amuletBoosters"/> that are not listed in <see cref="targetPopupBoosters"/>.
        /// A boost is taken only if its resource is infinite or holds at least the use amount.
        /// </summary>
        protected List<BoostUsingSettings> BuildBoostStartUsinQueue(IEnumerable<string> activatedBoostNames)
        {
            List<BoostUsingSettings> queue = new List<BoostUsingSettings>();
            HashSet<string> names = new HashSet<string>(activatedBoostNames);

            foreach (BoostUsingSettings setting in this.targetPopupBoosters)
            {
                ResourceModel resourceModel = setting.Boost.skill;
                if (resourceModel == null)
                {
                    continue;
                }
                if (!names.Contains(resourceModel.Name))
                {
                    continue;
                }
                // A target boost is skipped when its finite resource holds fewer units than
                // UseAmount; for example, 1 unit with UseAmount 2 is skipped.
                if (!resourceModel.ResourceUserData.IsInfinited && resourceModel.ResourceUserData.Value < setting.UseAmount)
                {
                    continue;
                }
                queue.Add(setting);
            }

            foreach (BoostUsingSettings setting in this.amuletBoosters)
            {
                ResourceModel resourceModel = setting.Boost.skill;
                if (resourceModel == null)
                {
                    continue;
                }
                // Because && binds tighter than ||, an infinite resource passes even when the
                // boost is also a target-popup boost. A finite one needs enough units and must not
                // be a target-popup boost.
                if (!(resourceModel.ResourceUserData.IsInfinited || resourceModel.ResourceUserData.Value >= setting.UseAmount && BoostUsableCrunch(resourceModel.Name)))
                {
                    continue;
                }
                queue.Add(setting);
            }
            return queue;
        }

        /// <summary>
        /// This returns false when any target-popup boost uses a skill with the same name.
        /// </summary>
        private bool BoostUsableCrunch(string resourceName)
        {
            for(int i =0; i < targetPopupBoosters.Count; i++)
            {
                if(targetPopupBoosters[i].Boost.skill.Name == resourceName)
                {
                    return false;
                }
            }
            return true;
        }

        protected void UseBoosts()
        {
            StartCoroutine(BoostUsingCoroutine());
        }

        protected IEnumerator BoostUsingCoroutine()
        {
            BaseInGameCycleController ingameCycleController = this.InGameCycleController;
            // When the controller or the boost switcher is missing, the step completes at once and
            // no boost is activated.
            if (ingameCycleController == null)
            {
                OnActionCompleted();
                yield break;
            }
            BoostSwitcher boostSwitcher = this.InGameCycleController.BoostController;
            if (boostSwitcher == null)
            {
                OnActionCompleted();
                yield break;
            }

            // The handlers are attached before any activation, so that no completion or failure
            // event is lost.
            boostSwitcher.boostActionCompleteEvent += OnBoostActionCompleted;
            boostSwitcher.failureBoostUsingEventHandler += OnFailedToUseBoost;
            boostSwitcher.EnableDelayedModifications();

            if (useBoostsParallel)
            {
                // In parallel mode, every activation is issued at once and then the largest
                // UsingDelay is waited. Delays of 0.3 and 0.8 wait 0.8 seconds.
                float usingDelay = 0;
                foreach (BoostUsingSettings setting in this.boostUsingQueue)
                {
                    if (setting.UsingDelay > usingDelay)
                    {
                        usingDelay = setting.UsingDelay;
                    }
                }
                foreach (BoostUsingSettings boostUsing in this.boostUsingQueue)
                {
                    for (int i = 0; i < boostUsing.UseAmount; i++)
                    {
                        this.currentyUsedBoosts.Add(boostUsing.Boost);
                        boostSwitcher.TryActivateBoost(boostUsing.Boost);
                    }
                }

                yield return new WaitForSeconds(usingDelay);
            }
            else
            {
                // In sequential mode, each entry's own delay follows its activations. An empty
                // queue waits nothing.
                bool startDelay = false;
                foreach (BoostUsingSettings boostUsing in this.boostUsingQueue)
                {
                    if (!startDelay)
                    {
                        startDelay = true;
                        yield return new WaitForSeconds(boostUsingStartDelay);
                    }

                    for (int i = 0; i < boostUsing.UseAmount; i++)
                    {
                        this.currentyUsedBoosts.Add(boostUsing.Boost);
                        boostSwitcher.TryActivateBoost(boostUsing.Boost);
                        DebugConsole.Log(boostUsing.Boost.skill.Name);
                    }
                    yield return new WaitForSeconds(boostUsing.UsingDelay);
                }
            }

            //waiting for boosts apply
            while (currentyUsedBoosts.Count > 0)
            {
                yield return null;
            }
            if (boostSwitcher == null)
            {
                yield break;
            }
            // The handlers are detached and delayed modifications are turned off before the next
            // queued step runs.
            boostSwitcher.boostActionCompleteEvent -= OnBoostActionCompleted;
            boostSwitcher.failureBoostUsingEventHandler -= OnFailedToUseBoost;
            boostSwitcher.DisableDelayedModifications();
            OnActionCompleted();
        }

        private void OnBoostActionCompleted(Boost boost)
        {
            // List.Remove drops only the first matching entry, so two activations of one boost
            // need two events.
            this.currentyUsedBoosts.Remove(boost);
        }

        private void OnFailedToUseBoost(Boost boost)
        {
            this.currentyUsedBoosts.Remove(boost);
        }
    }
}
