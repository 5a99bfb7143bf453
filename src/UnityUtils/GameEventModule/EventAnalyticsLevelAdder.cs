namespace UnityUtils.GameEventModule
{
    using System;
    using Assets.Modules.utils.singletone;
    using Assets.scripts.moduleImplementations.GEManagerImpl.geUserDataManager;
    using Assets.scripts.Controllers.UserProfileControllers;

    /// <summary>
    /// Class that adds additional level info to analytics.
    /// </summary>
    public class EventAnalyticsLevelAdder : IGameEventProcessor
    {
        /// <summary>
        /// Looked up again on every access; yields null if the provider returns no
        /// AbstractGEManager.
        /// </summary>
        private static AbstractGEUserDataManager UDManager
        {
            get
            {
                AbstractGEManager manager = ComponentProvider.GetProviderComponent(typeof(AbstractGEManager)) as AbstractGEManager;
                return manager == null ? null : manager.getUserDataManager();
            }
        }

        /// <summary>
        /// Processes the event.
        /// </summary>
        /// <param name="eventId">The event id.</param>
        /// <param name="eventArgs">The event arguments.</param>
        public void ProcessEvent(string eventId, GameEventsArgs eventArgs)
        {
            // Skips the event until user data has loaded, so no stale or default level count is
            // reported.
            if (UDManager == null || !UDManager.IsLoaded)
            {
                return;
            }

            try
            {
                this.StoreCompletedLevelsCount(eventArgs);
            }
            catch (Exception e)
            {
                DebugConsole.Log(e);
            }
        }

        private void StoreCompletedLevelsCount(GameEventsArgs eventArgs)
        {
            eventArgs.SetArg("CompletedLevels", UDManager.GetUserLevel());
        }
    }
}
