/*
 * Routes player boost input to Boost components and turns their lifecycle into resource spending
 * and game events. A button press maps through buttonMap to a Boost, activateBoost switches the
 * single active boost, and tryActivate checks the skill's resource before calling Boost.activate.
 * While a boost is active the switcher listens for its using and break events. On use it charges
 * the skill, posts a boostUsing event and locks the skill until the boost reports its action
 * complete. Between EnableDelayedModifications and ApplyDelayedModifications, charges and events
 * are queued instead of applied at once.
 */
using Assets.Modules.utils.singletone;
using Assets.scripts.moduleImplementations.GEManagerImpl.geModelManager.models;
using Assets.scripts.moduleImplementations.GEManagerImpl.geUserDataManager;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityUtils.GameEventModule;

namespace Assets.scripts.inGame.boosts
{
    public class BoostSwitcher : MonoBehaviour
    {
        /// <summary>
        /// Boosts handled by this switcher; entry i is the boost for boostButtons[i], and entries
        /// may be null or repeated.
        /// </summary>
        public List<Boost> boosts;

        /// <summary>
        /// Buttons parallel to boosts by index; a null entry leaves that boost without a button.
        /// </summary>
        public List<UIButton> boostButtons;

        private bool _isLock;
        /// <summary>
        /// Built lazily on first access to buttonMap and never rebuilt, so later changes to either
        /// list are not reflected in it.
        /// </summary>
        private Dictionary<UIButton, Boost> _buttonMap;

        /// <summary>
        /// Resource modifications held back while delayed mode is on; ApplyDelayedModifications
        /// applies them in one batch and then clears the list.
        /// </summary>
        private readonly List<UDModification> delayedModifications = new List<UDModification>();
        /// <summary>
        /// Queued game events as event name plus arguments; the name is registered with the event
        /// manager only when the queue is flushed.
        /// </summary>
        private readonly List<Tuple<string, GameEventsArgs>> delayedEvents = new List<Tuple<string, GameEventsArgs>>();
        /// <summary>
        /// Reference count per skill: each lockSkill adds one, each unlockSkill removes one, and
        /// activateBoost refuses a skill while it has an entry. For example two locks and then one
        /// unlock leave a count of 1, so the skill is still blocked.
        /// </summary>
        private readonly Dictionary<ResourceModel, int> skillLockers = new Dictionary<ResourceModel, int>();

        private AbstractGEManager geManager;
        private GameEventManager eventManager;
        private LobbyToInGamePasser passer;
        /// <summary>
        /// Checked in onBoostUsingEvent on every use to choose between queueing and applying
        /// charges and events.
        /// </summary>
        private bool isDelayedModificationsEnabled;

        public bool isLock
        {
            get
            {
                return _isLock;
            }
            set
            {
                // Setting the same value again does nothing, so an already locked switcher does
                // not deactivate a second time.
                if (_isLock == value)
                    return;

                _isLock = value;

                // Locking forces the current boost off; unlocking only clears the flag and does
                // not reactivate anything.
                Boost activatedBoost = currentActivatedBoost;
                if (_isLock && activatedBoost != null)
                    activatedBoost.deactivate();
            }
        }

        public Boost currentActivatedBoost
        {
            get
            {
                // м.б. ссылки пустые в бусте?
                foreach (Boost boost in boosts)
                {
                    // Returns the first active boost in list order, or null when none is active;
                    // null entries are skipped.
                    if (boost != null && boost.isActive)
                    {
                        return boost;
                    }
                }

                return null;
            }
        }

        public Dictionary<UIButton, Boost> buttonMap
        {
            get
            {
                if (_buttonMap == null)
                {
                    _buttonMap = new Dictionary<UIButton, Boost>();
                    // Needs boosts to have at least as many entries as boostButtons;
                    // Dictionary.Add throws if the same button appears twice.
                    for (int i = 0; i < boostButtons.Count; ++i)
                    {
                        if (boostButtons[i] == null)
                            continue;

                        _buttonMap.Add(boostButtons[i], boosts[i]);
                    }
                }

                return _buttonMap;
            }
        }

        public void init()
        {
        }

        public void deinit()
        {
            // Drops every skill lock at once, whatever its count.
            skillLockers.Clear();
        }

        public void lockSkill(HashSet<ResourceModel> lockedSkills)
        {
            foreach (ResourceModel lockedSkill in lockedSkills)
            {
                // A skill already present gains another reference instead of a second entry.
                if (skillLockers.ContainsKey(lockedSkill))
                {
                    skillLockers[lockedSkill]++;
                }
                else
                {
                    skillLockers.Add(lockedSkill, 1);
                }
            }
        }

        public void unlockSkill(HashSet<ResourceModel> lockedSkills)
        {
            if (skillLockers == null || lockedSkills == null)
            {
                DebugConsole.Log("Skills null");
                return;
            }

            foreach (ResourceModel lockedSkill in lockedSkills)
            {
                if (skillLockers.ContainsKey(lockedSkill))
                {
                    // The count is decremented first, and the entry is removed when it reaches
                    // zero, which ends the lock.
                    if (--skillLockers[lockedSkill] <= 0)
                    {
                        skillLockers.Remove(lockedSkill);
                    }
                }
                else
                {
                    // Unlocking a skill with no entry only logs a warning and leaves the counts
                    // unchanged.
                    DebugConsole.Log(string.Format("skillLockers not contains skill! name:{0}!", lockedSkill.Name), LogType.Warning, false);
                }
            }
        }

        public void LockSkills(int[] skillIndexes)
        {
            // nothing to do
        }

        public void UnlockSkills(int[] skillIndexes)
        {
            // nothing to do
        }

        public void activateBoost(Boost boost)
        {
            // While the switcher is locked, presses are ignored entirely.
            if (isLock)
                return;

            // if skill locked cann't activate and use with auto
            if (skillLockers.ContainsKey(boost.skill))
                return;

            // Acts as a toggle: the current boost is turned off, and the pressed boost is
            // activated only if it was not that one, so pressing the active boost's button
            // switches it off.
            Boost activeBoost = currentActivatedBoost;
            if (activeBoost != null)
                activeBoost.deactivate();

            if (boost != activeBoost)
                TryActivateBoost(boost);
        }

        public void TryActivateBoost(Boost boost)
        {
            tryActivate(boost);
        }

        public void EnableDelayedModifications()
        {
            isDelayedModificationsEnabled = true;
        }

        public void DisableDelayedModifications()
        {
            isDelayedModificationsEnabled = false;
        }

        public void ApplyDelayedModifications()
        {
            // Returns without clearing when a manager is missing, so the queued items stay for a
            // later call.
            if (geManager == null)
                return;

            AbstractGEUserDataManager userDataManager = geManager.getUserDataManager();
            if (userDataManager == null)
                return;

            if (eventManager == null)
                return;

            // All queued modifications go in one call before any queued event; the events then
            // follow in the order they were queued.
            userDataManager.applayUDModifications(delayedModifications, true, false, false);

            for (int i = 0; i < delayedEvents.Count; ++i)
            {
                eventManager.Notify(
                    eventManager.RegisterGameEvent(delayedEvents[i].Item1), 
                    delayedEvents[i].Item2, 
                    false
                );
            }

            // Both queues are cleared only after everything has been handed over.
            delayedModifications.Clear();
            delayedEvents.Clear();
        }

        // функционал запуска этого бэа теперь находится в компоненте IAn через onUsing которого запускаеьтся эвент usingEventHandler 
        //а этот эвент слушает onBoostUsingEvent
        private void onBoostUsingEvent(object sender, Boost.BoostUsingEventArgs eArgs)
        {
            Boost activeBoost = (Boost)sender;
            // Handlers are removed first so a boost reports use at most once per activation;
            // deactivate below would also remove them through onBoostDeactivateEvent.
            activeBoost.usingEventHandler -= onBoostUsingEvent;
            activeBoost.breakEventHandler -= onBoostBreakeEvent;


            // Listeners see the boost while it is still active, before deactivate raises the
            // deactivation event.
            if (boostUsingEventHandler != null)
                boostUsingEventHandler(activeBoost);

            activeBoost.deactivate(); // boost.isActive == false

            int amount = 1;

            // In editor mode no resource is charged, no event is posted and no skill lock is
            // taken, but completion is still tracked.
            if (passer.IsEditor)
            {
                activeBoost.actionCompleteEvent += onBoostActionCompleteEvent;
                return;
            }

            if (activeBoost.skill != null && !activeBoost.IsDebugBoost)
            {
                if (activeBoost is IngameRestoreBoost && ((IngameRestoreBoost)activeBoost).depleteResourceOnUse)
                {
                    // A depleting restore boost spends its whole resource, so amount is the value
                    // before depletion, e.g. 4 when four charges were held.
                    amount = activeBoost.skill.ResourceUserData.Value;
                    List<UDModification> modificationList = activeBoost.skill.ResourceUserData.CreateDepletingModification();

                    if (isDelayedModificationsEnabled)
                        delayedModifications.AddRange(modificationList);
                    else
                        geManager.getUserDataManager().applayUDModifications(modificationList, true, false, false);
                }
                else
                {
                    int amountBefore = activeBoost.skill.ResourceUserData.Value;
                    List<UDModification> modificationList = activeBoost.skill.ResourceUserData.CreateeModificationsOnSkillUsing();

                    if (isDelayedModificationsEnabled)
                        delayedModifications.AddRange(modificationList);
                    else
                        geManager.getUserDataManager().applayUDModifications(modificationList, true, false, false);

                    // amount is the drop in value caused by the modifications, e.g. 3 before and 2
                    // after gives 1. In delayed mode the list is only queued here, so Value is
                    // read before anything is applied.
                    amount = amountBefore - activeBoost.skill.ResourceUserData.Value;
                }
            }

            if (!activeBoost.IsDebugBoost)
            {
                // A boost without a skill reports an empty name, and amount stays 1 in that case.
                string skillName = activeBoost.skill == null ? string.Empty : activeBoost.skill.Name;

                GameEventsArgs args = new GameEventsArgs(null);
                args.SetArg(BoostEvents.BoostUsing.Args.boostName, skillName);
                args.SetArg(BoostEvents.BoostUsing.Args.isPreInGameBoost, activeBoost.isPreInGameBoost);
                args.SetArg(BoostEvents.BoostUsing.Args.isAutoActivatedBoost, activeBoost.isAutoActivatedBoost);

                args.SetArg("amount", amount);
                args.SetArg(BoostEvents.BoostUsing.Args.lvlTitle, LobbyToInGamePasser.getInstance().LastRunnedLvl.Title);

                if (isDelayedModificationsEnabled)
                    delayedEvents.Add(new Tuple<string, GameEventsArgs>("BoostSwitcher.boostUsing", args));
                else
                    eventManager.Notify(eventManager.RegisterGameEvent("BoostSwitcher.boostUsing"), args, false);
            }

            // The skill stays locked from use until the boost raises its action complete event,
            // which releases one reference through unlockSkill.
            activeBoost.actionCompleteEvent += onBoostActionCompleteEvent;

            if (activeBoost.skill != null)
                lockSkill(new HashSet<ResourceModel> { activeBoost.skill });
        }

        private void onBoostBreakeEvent(Boost boost)
        {
            // A break ends the activation without charging the resource or locking the skill.
            boost.usingEventHandler -= onBoostUsingEvent;
            boost.breakEventHandler -= onBoostBreakeEvent;

            if (boostBreakEvent != null)
                boostBreakEvent(boost);

            boost.deactivate(); // boost.isActive == false
        }

        private void onBoostActionCompleteEvent(Boost boost)
        {
            // One-shot handler: onBoostUsingEvent adds it again on each use.
            boost.actionCompleteEvent -= onBoostActionCompleteEvent;

            if (boost.skill != null)
                unlockSkill(new HashSet<ResourceModel> { boost.skill });

            if (boostActionCompleteEvent != null)
                boostActionCompleteEvent(boost);
        }

        private void Awake()
        {
            geManager = (AbstractGEManager)ComponentProvider.GetProviderComponent(typeof(AbstractGEManager));
            eventManager = (GameEventManager)ComponentProvider.GetProviderComponent(typeof(GameEventManager));
            passer = LobbyToInGamePasser.getInstance();

            // Subscribes once per distinct non-null boost; an entry equal to an earlier one is
            // skipped, so repeated entries in the list do not deliver events twice.
            for (int i = 0; i < boosts.Count; i++)
            {
                bool dublicate = false;
                for (int j = 0; j < i; j++)
                    if (boosts[j] == boosts[i])
                    {
                        dublicate = true;
                        break;
                    }
                if (!dublicate && boosts[i] != null)
                {
                    boosts[i].activateEventHandler += onBoostActivateEvent;
                    boosts[i].deactivateEventHandler += onBoostDeactivateEvent;
                }
            }
        }

        private void OnDestroy()
        {
            // Removing a handler that was never added, or that was already removed for a repeated
            // entry, has no effect on a C# event.
            boosts.ForEach(
                (Boost boost) =>
                {
                    boost.activateEventHandler -= onBoostActivateEvent;
                    boost.deactivateEventHandler -= onBoostDeactivateEvent;
                    boost.usingEventHandler -= onBoostUsingEvent;
                    boost.breakEventHandler -= onBoostBreakeEvent;
                }
            );
        }

        private bool tryActivate(Boost boost)
        {
            // In editor mode the boost is activated directly, with no click event and no resource
            // check.
            if (passer.IsEditor)
            {
                boost.activate();
                return true;
            }

            GameEventsArgs args = new GameEventsArgs(null);
            args.SetArg(BoostEvents.BoostClick.Args.boostName, boost.skill.name);
            args.SetArg(BoostEvents.BoostClick.Args.isPreInGameBoost, boost.isPreInGameBoost);
            args.SetArg(BoostEvents.BoostClick.Args.isAutoActivatedBoost, boost.isAutoActivatedBoost);

            args.SetArg(BoostEvents.BoostClick.Args.lvlTitle, LobbyToInGamePasser.getInstance().LastRunnedLvl.Title);
            // The click event is posted before the resource check, so it is sent even when
            // activation then fails.
            eventManager.Notify(eventManager.RegisterGameEvent("BoostSwitcher.boostClick"), args, false);

            // Activation needs a debug boost, an infinite resource or a value above zero;
            // otherwise only failureBoostUsingEventHandler is raised.
            if (boost.IsDebugBoost || boost.skill.ResourceUserData.IsInfinited || boost.skill.ResourceUserData.Value > 0)
            {
                boost.activate();
            }
            else
            {
                if (failureBoostUsingEventHandler != null)
                    failureBoostUsingEventHandler(boost);
            }

            return true;
        }

        private void onBoostActivateEvent(Boost boost)
        {
            // Using and break are listened to only while the boost is active;
            // onBoostDeactivateEvent removes them again.
            boost.usingEventHandler += onBoostUsingEvent;
            boost.breakEventHandler += onBoostBreakeEvent;

            if (activateBoostEventHandler != null)
                activateBoostEventHandler(boost);
        }

        private void onBoostDeactivateEvent(Boost boost)
        {
            boost.usingEventHandler -= onBoostUsingEvent;
            boost.breakEventHandler -= onBoostBreakeEvent;

            if (deactivateBoostEventHandler != null)
                deactivateBoostEventHandler(boost);
        }

        public void onBoostButton()
        {
            // UIEventTrigger.current identifies the pressed button; a call that did not come from
            // a trigger does nothing.
            UIEventTrigger activeUIEventTrigger = UIEventTrigger.current;
            if (activeUIEventTrigger != null)
            {
                Boost boost;

                if (passer.IsEditor)
                {
                    // The editor path skips the availability check and passes on whatever
                    // TryGetValue produced.
                    buttonMap.TryGetValue(UIEventTrigger.current.GetComponent<UIButton>(), out boost);
                    activateBoost(boost);
                    return;
                }

                // The cast assumes the user data manager is a QUAVATRAUserDataManger and throws if it
                // is another type.
                var userDataManager = ((QUAVATRAUserDataManger)geManager.getUserDataManager());
                // Outside editor mode a non-debug boost must also pass IsSkillAvailable, and a
                // button missing from buttonMap is ignored.
                if (buttonMap.TryGetValue(UIEventTrigger.current.GetComponent<UIButton>(), out boost) &&
                    (boost.IsDebugBoost || userDataManager.IsSkillAvailable(boost.skill)))
                {
                    activateBoost(boost);
                }
            }
        }

        /// <summary>
        /// Events follow the boost lifecycle: failure when no resource is left, use before the
        /// boost is deactivated, activate and deactivate after Boost's own events, action complete
        /// after the skill lock is released, and break before deactivation.
        /// </summary>
        public event Action<Boost> failureBoostUsingEventHandler;
        public event Action<Boost> boostUsingEventHandler;
        public event Action<Boost> activateBoostEventHandler;
        public event Action<Boost> deactivateBoostEventHandler;
        public event Action<Boost> boostActionCompleteEvent;
        public event Action<Boost> boostBreakEvent;
    }
}
