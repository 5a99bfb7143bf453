/*
 * Debug overlay that shows data sync progress. It listens to the user data manager's sync start
 * and completion events to flash and fade an icon, and each frame it shows the row count of the
 * modifications table from the unsynced database in a label. The tool action toggles the object's
 * active state, and OnEnable and OnDisable subscribe and unsubscribe the handlers, so events only
 * reach it while it is active. The start handler cancels any running fade, and the completion
 * handler starts a new fade and keeps its handle so that a later start or a disable can stop it.
 */
using Assets.Modules.utils.singletone;
using SQLite;
using System.Collections;
using UnityEngine;

namespace Assets.Scripts.DebugTools
{
    public class SyncMonitor : BaseDebugTool
    {
        #region Properties
        public UISprite syncIcon;
        public UILabel remainingLabel;

        public float fadeOutDuration = 2f;

        /// <summary>
        /// Resolves the manager on each access through the component provider. It returns null if
        /// the provider singleton is absent or the provider holds no AbstractGEManager, so callers
        /// must check for null.
        /// </summary>
        private AbstractGEUserDataManager UDManager
        {
            get
            {
                if (Singleton<ComponentProvider>.Instance == null)
                {
                    return null;
                }

                var gameManager = ComponentProvider.GetProviderComponent(typeof(AbstractGEManager)) as AbstractGEManager;

                if (gameManager == null)
                {
                    return null;
                }

                return gameManager.getUserDataManager();
            }
        }
        #endregion

        #region Fields
        private Coroutine currentFadeOutCoroutine;
        #endregion

        #region Methods
        protected override void ToolAction()
        {
            // Deactivating triggers OnDisable, which unsubscribes from sync events, and activating
            // resubscribes in OnEnable.
            gameObject.SetActive(!gameObject.activeSelf);

            CompleteAction();
        }

        private void OnModificationsSyncStarted()
        {
            StopFadeOut();

            syncIcon.color = Color.white;
            syncIcon.alpha = 1f;
        }

        private void OnModificationsSyncCompleted(bool result)
        {
            currentFadeOutCoroutine = StartCoroutine(IconFadeOutCoroutine(result));
        }

        ISqliteDatabase db;
        private void Update()
        {
            if (remainingLabel == null)
            {
                return;
            }

            // The database is fetched lazily, and the fetch is retried every frame until the
            // manager returns one.
            if (db == null)
            {
                db = SqliteDatabaseManager.Instance.GetDatabase("unsynced.sqlite");
                if(db == null)
                {
                    return;
                }
            }

            // The count query runs every frame while the object is active, and a missing or empty
            // result shows # instead of a number.
            var result = db.ExecuteQuery("SELECT COUNT(*) FROM modifications;");

            if (result == null || result.Rows.Count == 0 || result.Columns.Count == 0)
            {
                remainingLabel.text = "#";
                return;
            }
            else
            {
                remainingLabel.text = result[0][result.Columns[0]].ToString();
            }
        }

        private IEnumerator IconFadeOutCoroutine(bool result)
        {
            var time = 0f;
            syncIcon.color = result ? Color.white : Color.red;

            while (time < fadeOutDuration)
            {
                // Alpha falls linearly in unscaled time, so the fade still runs when the time
                // scale is zero. With a 2 second duration, alpha is 0.75 after 0.5 seconds.
                syncIcon.alpha = 1 - time / fadeOutDuration;
                yield return null;
                time += Time.unscaledDeltaTime;
            }

            syncIcon.alpha = 0f;
        }

        private void StopFadeOut()
        {
            if (currentFadeOutCoroutine == null)
            {
                return;
            }

            StopCoroutine(currentFadeOutCoroutine);
            currentFadeOutCoroutine = null;
        }
        #endregion

        #region MonoBehaviour Callbacks
        private void OnEnable()
        {
            var userDataManager = UDManager;

            if (userDataManager == null)
            {
                // Returning here skips hiding the icon, so it keeps its previous alpha.
                Debug.LogError("Failed to get udmanager");
                return;
            }

            userDataManager.ModificationsSyncStarted += OnModificationsSyncStarted;
            userDataManager.ModificationsSyncCompleted += OnModificationsSyncCompleted;

            syncIcon.alpha = 0f;
        }

        private void OnDisable()
        {
            var userDataManager = UDManager;

            if (userDataManager == null)
            {
                return;
            }

            userDataManager.ModificationsSyncStarted -= OnModificationsSyncStarted;
            userDataManager.ModificationsSyncCompleted -= OnModificationsSyncCompleted;

            StopFadeOut();
        }
        #endregion
    }
}
