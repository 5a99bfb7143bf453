using System.Collections.Generic;
using Controllers;
using SQLite;

namespace Assets.Scripts.Controllers.UserProfileControllers.Migrations
{
    /// <summary>
    /// One sale data update of SomeCommonMigrations.SaleUpdates: a file whose version lies in the
    /// update's range runs its queries, then takes the update's new version.
    /// </summary>
    public class SaleMigrationConditionAction : MigrationConditionAction
    {
        private readonly string[] _queryStrings;

        public SaleMigrationConditionAction(SomeCommonMigrations.SaleMigrationUpdate update)
            : base(update.minVersion, update.maxVersion, update.fileName, update.newVersion, update.updateFileVersion, update.saveFileVersion)
        {
            _queryStrings = update.updateQuery;
        }

        protected override bool ApplyMigration()
        {
            ISqliteDatabase db = SqliteDatabaseManager.Instance.GetDatabase(_fileName);
            if (!db.ExecuteNonQuery(new List<string>(_queryStrings)))
            {
                return false;
            }

            base.ApplyMigration();
            OnActionComplete(ActionStatus.Success);
            return true;
        }
    }
}
