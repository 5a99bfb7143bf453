/*
 * A user-data migration that creates the offers table in the SQLite file named through the base
 * class. CheckCondition lets the migration run only when the base condition holds and
 * sqlite_master lists no table named offers. ApplyMigration then creates the table and reports
 * success.
 */
using Assets.Scripts.Controllers.UserProfileControllers.Migrations;
using SQLite;
using System.Text;

namespace Sales
{
    public class OffersUDMigration : MigrationConditionAction
    {
        public OffersUDMigration(int minFileVersion, int maxFileVersion, string fileName, int newFileVersion, bool updateFileVersion = true, bool saveFileVersion = false) : base(minFileVersion, maxFileVersion, fileName, newFileVersion, updateFileVersion, saveFileVersion)
        {
        }

        public override bool CheckCondition()
        {
            if (!base.CheckCondition())
                return false;

            var database = SqliteDatabaseManager.Instance.GetDatabase(_fileName);
            var result = database.ExecuteQuery(string.Format("SELECT * from sqlite_master WHERE type='table' and name='{0}';", "offers"));
            if (result.Rows.Count == 0)
                return true;

            return false;
        }

        protected override bool ApplyMigration()
        {
            var database = SqliteDatabaseManager.Instance.GetDatabase(_fileName);
            StringBuilder sb = new StringBuilder();
            // Builds a statement like CREATE TABLE IF NOT EXISTS offers (modelName text PRIMARY
            // KEY,offered integer NOT NULL,d_offered integer NOT NULL, … ,d_next_start_time
            // integer NOT NULL); that is, modelName plus six fields, each with a plain integer
            // column and a d_ integer column.
            sb.AppendFormat("CREATE TABLE IF NOT EXISTS {0} (", "offers");
            sb.AppendFormat("{0} text PRIMARY KEY,", "modelName");
            sb.AppendFormat("{0} integer NOT NULL,", "offered");
            sb.AppendFormat("d_{0} integer NOT NULL,", "offered");
            sb.AppendFormat("{0} integer NOT NULL,", "bought");
            sb.AppendFormat("d_{0} integer NOT NULL,", "bought");
            sb.AppendFormat("{0} integer NOT NULL,", "start_time");
            sb.AppendFormat("d_{0} integer NOT NULL,", "start_time");
            sb.AppendFormat("{0} integer NOT NULL,", "expiration_time");
            sb.AppendFormat("d_{0} integer NOT NULL,", "expiration_time");
            sb.AppendFormat("{0} integer NOT NULL,", "finished_time");
            sb.AppendFormat("d_{0} integer NOT NULL,", "finished_time");
            sb.AppendFormat("{0} integer NOT NULL,", "next_start_time");
            // The last column has no trailing comma, so the closing parenthesis can follow it
            // directly.
            sb.AppendFormat("d_{0} integer NOT NULL", "next_start_time");
            sb.AppendFormat(");");

            database.ExecuteNonQuery(sb.ToString());
            OnActionComplete(Controllers.ActionStatus.Success);
            return true;
        }
    }
}
