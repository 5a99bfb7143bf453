/*
 * Drives a Unity popup that copies the levels picked in a level selector from the current editor
 * server to another server, then prepares SQLite migration data for the copied levels. Awake takes
 * the in-game SQLite strategy from EditorGEManager, and Start fills the source label and then the
 * destination list. The upload handler sends the level names through the server API. When the
 * destination is a mobile host, the reply's list of changed levels decides which selected levels
 * get migration commands built.
 */
using UnityEngine;
using System.Linq;
using Match3Editor.ServerApi;
using Assets.modules.utils.Json;
using Assets.modules.MigrationManager;
using SQLite;

namespace LevelCloning
{
    public class LevelModelCloningController : MonoBehaviour
    {
        [SerializeField]
        LevelSelectorWidget lvlSelector;
        [Space(10)]
        [SerializeField]
        UILabel srcHostLabel;
        [SerializeField]
        UIPopupList dstHostPopupList;
        [SerializeField]
        UILabel selectedLevelCount;
        [SerializeField]
        UILabel cloningProgressLabel;
        [Space(10)]
        [SerializeField]
        GameObject popup;

        /// <summary>
        /// Set by UpdateSrcHostLabel and read by UpdateDstHostPopupList to leave the source out of
        /// the destinations, so Start must run the label update first.
        /// </summary>
        string srcHostUrl;
        BaseServerApi serverApi;
        /// <summary>
        /// True from the moment a clone request is sent until its callback runs, so repeated upload
        /// clicks in between do nothing.
        /// </summary>
        bool isCloning;
        /// <summary>
        /// Taken from EditorGEManager in Awake and may be null, which
        /// GetLevelMigrationCommandOnLevelUpdate checks before use.
        /// </summary>
        AbstractModelProviderStrategy levelMigrationStrategy;

        void Awake()
        {
            EditorGEManager geManager = FindObjectOfType<EditorGEManager>();
            levelMigrationStrategy = geManager.inGameSqliteStrategy;
        }

        void Start()
        {
            UpdateSrcHostLabel();
            UpdateDstHostPopupList();
        }

        void UpdateSrcHostLabel()
        {
            EditorGEManager geManager = FindObjectOfType<EditorGEManager>();
            serverApi = geManager.serverApi;
            srcHostUrl = serverApi.settings.url;
            srcHostLabel.text = string.Format("{0} ({1})", serverApi.settings.name, serverApi.settings.url);
        }

        /// <summary>
        /// Rebuilds both lists from scratch, so calling it again does not duplicate entries.
        /// </summary>
        void UpdateDstHostPopupList()
        {
            EditorGEManager geManager = FindObjectOfType<EditorGEManager>();
            dstHostPopupList.items.Clear();
            dstHostPopupList.itemData.Clear();
            for (int i = 0; i < ServerApiSettings.allServers.Count; i++)
            {
                ServerApiSettings srvs = ServerApiSettings.allServers[i];
                if (string.Equals(srcHostUrl, srvs.url))
                    continue;
                // When the current game is ANY, servers of every game stay in the list; otherwise
                // a server for another game is skipped.
                if (geManager.currentGame != ServerApiSettings.Game.ANY && geManager.currentGame != ServerApiSettings.allServers[i].game)
                    continue;
                dstHostPopupList.items.Add(string.Format("{0} ({1})",srvs.name, srvs.url));
                // itemData grows in step with items, so the popup's data for the chosen label is
                // that server's URL, which the upload handler reads.
                dstHostPopupList.itemData.Add(srvs.url);
            }
        }

        public void OnOpenPopupButtonClick()
        {
            selectedLevelCount.text = string.Format("selected {0} levels", lvlSelector.SelectedLevels.Count());
            cloningProgressLabel.text = string.Empty;
            popup.SetActive(true);
        }

        public void OnClosePopupButtonClick()
        {
            cloningProgressLabel.text = string.Empty;
            popup.SetActive(false);
        }

        public void OnUploadButtonClick()
        {
            if (isCloning)
                return;

            // Select is deferred, so each Count() and the CloneModels call enumerate the
            // selector's current levels again.
            var lvlNames = lvlSelector.SelectedLevels.Select((LvlModel lvl)=> { return lvl.Name; } );
            if (lvlNames.Count() <= 0)
            {
                cloningProgressLabel.text = "error: lvlNames.Count() <= 0";
                return;
            }
            // A null value stops here, before isCloning is set, so the guard is never left stuck.
            object dstHost = dstHostPopupList.data;
            if (dstHost == null)
            {
                cloningProgressLabel.text = "error: dstHost is null";
                return;
            }
            cloningProgressLabel.text = "cloning...";
            isCloning = true;
            // An empty answer counts as failure even without an error object, and both branches
            // clear isCloning so another upload can start.
            serverApi.CloneModels((string)dstHost, lvlNames, (string answer, IServerError error) => {
                if (error != null || string.IsNullOrEmpty(answer))
                {
                    cloningProgressLabel.text = string.Format("error: {0} | answer:{1}", error != null ? error.Msg : string.Empty, answer ?? string.Empty);
                    isCloning = false;
                }
                else
                {
                    cloningProgressLabel.text = string.Format("success | answer:{0}", answer ?? string.Empty);
                    isCloning = false;
                    // Only destinations that ValidateMobileHost accepts get migration work, and
                    // they receive the raw server answer.
                    if(ServerApiSettings.ValidateMobileHost((string)dstHost))
                        CreateLevelMigration(answer);
                }
                
            });
        }

        /// <summary>
        /// The answer must be JSON with a "changedLevels" array of level names; unparsable input or
        /// a missing or null field returns silently. For example, with changedLevels ["a"] and
        /// selected levels a and b, only a is processed, and only if its InGame model is set.
        /// </summary>
        void CreateLevelMigration(string answer)
        {
            var jsonNode = JSON.Parse(answer);
            if (jsonNode == null)
                return;
            if (JSON.IsNull(jsonNode, "changedLevels"))
                return;
            var changedLvlsJson = jsonNode["changedLevels"];
            var changedLvls = new System.Collections.Generic.HashSet<string>();
            for (int i = 0; i < changedLvlsJson.Count; i++)
            {
                changedLvls.Add((string)changedLvlsJson[i]);
            }
            foreach (var selectedLvl in lvlSelector.SelectedLevels)
            {
                if (!changedLvls.Contains(selectedLvl.Name))
                    continue;
                if (selectedLvl.InGame == null)
                    continue;
                
                GetLevelMigrationCommandOnLevelUpdate(selectedLvl.InGame);
                
            }
        }
        
        /// <summary>
        /// Wraps the single model in a list and asks the strategy to prepare it against the
        /// "inGameModels" table of the Levels database. It returns the first prepared entry cast to
        /// string, or null after logging when the strategy is missing or yields nothing.
        /// </summary>
        string GetLevelMigrationCommandOnLevelUpdate(Assets.scripts.inGame.InGameModel model)
        {
            var type = model.GetType();
            if (levelMigrationStrategy == null)
            {
                Debug.Log(string.Format("no migration strategy for {0} type", type.Name));
                return null;
            }
                
            var input = new SQLiteModelProviderStrategyInputData(SqliteDatabaseManager.Instance.GetDatabase(DBFileNames.Levels), "inGameModels");
            var prepared = levelMigrationStrategy.PrepareModels(type, new System.Collections.Generic.List<object>() { model }, input,false);
            if (prepared == null || prepared.Count <= 0)
            {
                Debug.LogError(string.Format("can not build migration for {0}!",type.Name));
                return null;
            }
            return (string)prepared[0];
        }

        void CreateMigration(MigrationModel migration)
        {
            // Builds the JSON sent to the server from the migration's version, database name,
            // creation time and command list.
            var upgradeInfos = new JSONClass();
            upgradeInfos["requiredIngameVersion"].AsInt = migration.RequiredInGameVersion;
            upgradeInfos["database"] = migration.DatabaseName;
            upgradeInfos["createdAt"].AsInt = migration.CreatedAt;
            upgradeInfos["commands"] = new JSONArray();
            foreach (var item in migration.SQLiteCommands)
            {
                // Assigning at index -1 adds each command to the end of the array, keeping the
                // migration's command order.
                upgradeInfos["commands"][-1] = item;
            }
            serverApi.SaveMigration(upgradeInfos, OnMigrationSaved);
        }

        /// <summary>
        /// Only logs the outcome; a failed save is not retried.
        /// </summary>
        void OnMigrationSaved(string answer, IServerError error)
        {
            if (error != null || string.IsNullOrEmpty(answer))
            {
                Debug.LogError("migration saving on server error!");
            }
            else
            {
                Debug.Log("migration saving success complete!");
            }
        }
        
    }
}
