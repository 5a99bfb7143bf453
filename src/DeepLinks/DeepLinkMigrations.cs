/*
 * Migration step that creates the two SQLite tables for deep links and their per-user data.
 * CheckCondition first defers to the base version check, then asks sqlite_master whether either
 * table exists. ApplyMigration builds both CREATE TABLE statements and runs them together,
 * reporting success only when execution succeeds.
 */
using Assets.Scripts.Controllers.UserProfileControllers.Migrations;
using SQLite;
using System.Collections.Generic;
using System.Text;

namespace DeepLinks
{
    public class DeepLinkMigrations : MigrationConditionAction
    {
        public DeepLinkMigrations(int minFileVersion, int maxFileVersion, string fileName, int newFileVersion, bool updateFileVersion = true, bool saveFileVersion = false) : base(minFileVersion, maxFileVersion, fileName, newFileVersion, updateFileVersion, saveFileVersion)
        {
        }

        public override bool CheckCondition()
        {
            if(!base.CheckCondition())
            {
                return false;
            }

            ISqliteDatabase db = SqliteDatabaseManager.Instance.GetDatabase(_fileName);
            var result = db.ExecuteQuery(string.Format("SELECT * FROM sqlite_master WHERE type='table' AND name IN ('{0}', '{1}');", "DeepLinks", "DeepLinksUD"));
            // True only when neither table is present; if just one exists the query returns a row
            // and the migration is skipped.
            if(result.Rows.Count == 0)
            {
                return true;
            }

            return false;
        }

        protected override bool ApplyMigration()
        {
            ISqliteDatabase db = SqliteDatabaseManager.Instance.GetDatabase(_fileName);

            StringBuilder queryBuilder = new StringBuilder();
            List<string> queries = new List<string>(2);

            // The table is keyed by name; the id column is a plain integer, not the key.
            queryBuilder.AppendFormat("CREATE TABLE IF NOT EXISTS {0} (", "DeepLinks");
            queryBuilder.AppendFormat("{0} INTEGER,", "id");
            queryBuilder.AppendFormat("{0} text PRIMARY KEY,", "name");
            queryBuilder.AppendFormat("{0} text", "link");
            queryBuilder.AppendFormat(");");
            queries.Add(queryBuilder.ToString());

            // Clears the builder so the second statement does not carry the first one's text.
            queryBuilder.Length = 0;
            queryBuilder.AppendFormat("CREATE TABLE IF NOT EXISTS {0} (", "DeepLinksUD");
            queryBuilder.AppendFormat("{0} text PRIMARY KEY,", "modelName");
            queryBuilder.AppendFormat("{0} integer NOT NULL,", "used");
            queryBuilder.AppendFormat("d_{0} integer NOT NULL", "used");
            queryBuilder.AppendFormat(");");
            queries.Add(queryBuilder.ToString());

            // On failure the method returns false without calling OnActionComplete, so no success
            // status is reported.
            if(!db.ExecuteNonQuery(queries))
            {
                return false;
            }

            OnActionComplete(Controllers.ActionStatus.Success);
            return true;
        }
    }
}
