/*
 * Loads and saves the user profile as JSON text in a single row of a SQLite table. LoadUserProfile
 * makes sure the database file exists in the sandbox, copying it from the bundle if needed.
 * BeginReadUserProfile then runs an asynchronous query, and OnQueryComplete builds the model,
 * saves it back when the row was missing or unreadable, and raises the loaded callback.
 * ParseSerializedData accepts both JSON and a Base64 binary stream.
 */
using System;
using Assets.Modules.utils.singletone;
using Assets.Modules.utils.FileUtils;
using Assets.scripts.Models.UserProfile;
using System.IO;
using Assets.modules.utils;
using Assets.modules.utils.Serializer;
using Assets.modules.utils.Json;
using Assets.scripts.Controllers.UserProfileControllers;
using FocusGroups;

namespace Assets.scripts.Controllers.UserProfileControllers
{
    public class UserProfileProvider : AbstractUserProfileProvider
    {
        private SQLite.ISqliteDatabase _sqliteDatabase;

        private readonly string DatabaseName = DBFileNames.UserProfile;

        public override void LoadUserProfile()
        {
            var dataPath = FileUtils.GetBundlePathToFile(DatabaseName);
            var savePath = FileUtils.GetSandBoxPathToFile(DatabaseName);

            if (File.Exists(savePath))
            {
                BeginReadUserProfile();
            }
            else
            {
                // When the copy reports failure, no read is started, so the loaded callback is not
                // raised from here.
                FileUtils.CopyFileFromBundleToSandbox(dataPath, savePath, true,
                    result =>
                    {
                        if (result)
                        {
                            BeginReadUserProfile();
                        }
                    });
            }
        }

        public override void SaveUserProfile()
        {
            //обновляем время последнего захода в профиль
            Singleton<UserProfileController>.Instance.OnSave();

            // The Singleton OnSave call runs just before this, so whatever it writes into the
            // model is included in this JSON.
            var userProfileJson = UserProfileModel.ToJson().ToString();
            // The row id is fixed at 1, so INSERT OR REPLACE keeps one profile row. Single quotes
            // are doubled because the JSON is embedded in a SQL string literal.
            SQLite.SqliteDatabaseManager.Instance.GetDatabase(DatabaseName).BeginExecuteNonQuery("INSERT OR REPLACE INTO user_profile (id, userid, data) VALUES (1, 'user', '" + userProfileJson.Replace("'", "''") + "');");
        }

        protected void BeginReadUserProfile()
        {
            var database = SQLite.SqliteDatabaseManager.Instance.GetDatabase(DatabaseName);
            database.ExecuteQueryCompleteEventHandler += OnQueryComplete;
            database.BeginExecuteQuery("SELECT * FROM user_profile;");
        }

        protected void OnQueryComplete(SQLite.ISqliteDatabase database, DataTable profileDataTable)
        {
            // Detached first so a later query on the same database object does not call this
            // handler again. A result that arrives after a model is already set is ignored.
            database.ExecuteQueryCompleteEventHandler -= OnQueryComplete;

            if (UserProfileModel != null)
                return;
            
            try
            { 
                var userProfileModel = profileDataTable.Rows.Count == 0 || profileDataTable.Rows[0] == null || string.IsNullOrEmpty(profileDataTable.Rows[0]["data"].ToString()) ?
                        CreateUserProfileModel() :
                        ParseSerializedData(profileDataTable.Rows[0]);

                UserProfileModel = userProfileModel;
                // Only a missing row or null data triggers an immediate save. A row with empty
                // data gets a new model that is not saved here.
                if (profileDataTable.Rows.Count == 0 || profileDataTable.Rows[0]["data"] == null)
                {
                    SaveUserProfile();
                }

                OnUserProfileLoaded(userProfileModel);
            }
            catch (Exception e)
            {
                // Any failure while building or saving the model replaces it with a fresh one that
                // uses the default focus group, and the stored row is overwritten with it.
                UnityEngine.Debug.LogException(e);
                UserProfileModel = new UserProfileModel();
                UserProfileModel.currentFocusGroupInfo = CustomBuildSettings.Instance.DefaultFocusGroup;
                SaveUserProfile();
                OnUserProfileLoaded(UserProfileModel);
            }
        }
        
        private UserProfileModel ParseSerializedData(DataRow dataRow)
        {
            var data = dataRow["data"] as string;

            UserProfileModel result;
            var parsedJson = JSONNode.Parse(data);
            if (parsedJson != null)
            {
                result = UserProfileModel.FromJson(parsedJson);
            }
            else
            {
                // Spaces are turned back into '+' because '+' belongs to the Base64 alphabet and a
                // space does not.
                data = data.Replace(" ", "+");
                var bytes = Convert.FromBase64String(data);
                var stream = new MemoryStream(bytes);
                result = StreamSerializer.DeserializeFromStream(stream) as UserProfileModel;
                // The levelsAvailable default applies only on this binary path. A missing focus
                // group is filled in below for both formats.
                if (result.currentFocusGroupInfo != null && result.currentFocusGroupInfo.levelsAvailable == 0)
                {
                    result.currentFocusGroupInfo.levelsAvailable = CustomBuildSettings.Instance.defaultLevelsAvailable;
                }
            }
            if (result.currentFocusGroupInfo == null)
            {
                result.currentFocusGroupInfo = CustomBuildSettings.Instance.DefaultFocusGroup;
            }
            return result;
        }

        private void OnUserProfileLoaded(UserProfileModel profileModel)
        {
            TryCallUserProfileLoaded(this);
        }
    }
}
