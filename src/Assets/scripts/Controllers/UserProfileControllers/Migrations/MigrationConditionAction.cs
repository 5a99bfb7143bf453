/*
 * Runs a database-file migration step only when the file's stored version falls in a given range.
 * CheckCondition looks for the file in the sandbox, reads its version and keeps it in a field.
 * StartAction calls CheckCondition first, reporting Fail and returning false when the check fails,
 * and otherwise hands over to ApplyMigration, which subclasses replace with their own work. The
 * nested SomeCommonMigrations class builds preconfigured instances of those subclasses for one
 * database file.
 */
using System.Collections.Generic;
using System.IO;
using Assets.Modules.utils.FileUtils;
using Controllers;

namespace Assets.Scripts.Controllers.UserProfileControllers.Migrations
{
    public class MigrationConditionAction : ConditionAction
    {
        /// <summary>
        /// The range is inclusive, since CheckCondition compares with &gt;= and &lt;=, so equal min
        /// and max admit exactly one version. _fileName is a bare name that FileUtils resolves to a
        /// sandbox path.
        /// </summary>
        protected int _minFileVersion;
        protected int _maxFileVersion;
        protected string _fileName;

        /// <summary>
        /// These are read only by the base ApplyMigration. When _updateFileVersion is set, the
        /// version becomes _newFileVersion, and _saveFileVersion is passed on to
        /// FileUtils.SetFileVersion.
        /// </summary>
        protected bool _saveFileVersion;
        protected int _newFileVersion;
        protected bool _updateFileVersion = true;

        /// <summary>
        /// Only CheckCondition fills this, so ApplyMigration sees a meaningful value only after
        /// CheckCondition has run, which StartAction ensures.
        /// </summary>
        private int _currentFileVection;


        /// <summary>
        /// Every factory here targets DBFileNames.FbOfflineUds with both flags set. The first four
        /// use range -1 to -1 and new version 0, so only a file whose version reads -1 qualifies.
        /// </summary>
        public static class SomeCommonMigrations
        {
            public struct SaleMigrationUpdate
            {
                public int minVersion;
                public int maxVersion;
                public int newVersion;
                public string fileName;
                public bool updateFileVersion;
                public bool saveFileVersion;
                public string[] updateQuery;
            }

            public static List<SaleMigrationUpdate> SaleUpdates = new List<SaleMigrationUpdate>()
            {

            };

            public static ResourceIncrementalMaxConditionMigrationAction GetIncrementalMaxMigration()
            {
                return new ResourceIncrementalMaxConditionMigrationAction(-1, -1, DBFileNames.FbOfflineUds, 0, true, true);
            }

            public static QuestConditionMigrationAction GetQuestMigration()
            {
                return new QuestConditionMigrationAction(-1, -1, DBFileNames.FbOfflineUds, 0, true, true);
            }

            public static LvlsConditionMigrationAction GetLvlStateMigration()
            {
                return new LvlsConditionMigrationAction(-1, -1, DBFileNames.FbOfflineUds, 0, true, true);
            }

            public static IsoModelsUDMigrationAction GetIsoMigration()
            {
                return new IsoModelsUDMigrationAction(-1, -1, DBFileNames.FbOfflineUds, 0, true, true);
            }

            /// <summary>
            /// This one accepts versions -1 through 0 and targets version 1.
            /// </summary>
            public static ConversationConditionMigrationAction GetConversationMigration()
            {
                return new ConversationConditionMigrationAction(-1, 0, DBFileNames.FbOfflineUds, 1, true, true);
            }


        }

        protected string TempFileName
        {
            get { return string.Format(_fileName + "Temp", new object[]{ }); }
        }

            
        public MigrationConditionAction(int minFileVersion, int maxFileVersion, string fileName, 
            int newFileVersion, bool updateFileVersion = true, bool saveFileVersion = false)
        {
            _minFileVersion = minFileVersion;
            _maxFileVersion = maxFileVersion;
            _fileName = fileName;

            _newFileVersion = newFileVersion;
            _updateFileVersion = updateFileVersion;
            _saveFileVersion = saveFileVersion;
        }

        /// <summary>
        /// When the file is absent it returns false without touching the cached version. Otherwise
        /// it reads and caches the version, then tests it against the range.
        /// </summary>
        public override bool CheckCondition()
        {
            var path = FileUtils.GetSandBoxPathToFile(_fileName);
            if (!File.Exists(path))
            {
                return false;
            }


            _currentFileVection = FileUtils.GetFileVersion(_fileName);

            return _currentFileVection >= _minFileVersion && _currentFileVection <= _maxFileVersion;
        }

        public override bool StartAction()
        {
            if (!CheckCondition())
            {
                OnActionComplete(ActionStatus.Fail);
                return false;
            }

            return ApplyMigration();
        }

        /// <summary>
        /// The path is resolved in the sandbox before deleting, so callers pass a bare file name
        /// rather than a full path.
        /// </summary>
        protected void RemoveFile(string file)
        {
            var path = FileUtils.GetSandBoxPathToFile(file);
            FileUtils.SafeDelete(path);
        }        

        /// <summary>
        /// The version only moves upward: with current 0 and new 1 it writes 1, and with current 2
        /// and new 1 nothing changes. This base version raises no ActionComplete event and always
        /// returns true.
        /// </summary>
        protected virtual bool ApplyMigration()
        {
            if (_updateFileVersion)
            {
                if (_currentFileVection < _newFileVersion)
                {
                    FileUtils.SetFileVersion(_fileName, _newFileVersion, _saveFileVersion);
                }
            }

            return true;
        }
    }
}
