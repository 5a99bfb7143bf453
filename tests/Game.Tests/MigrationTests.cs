/*
 * Each test writes a user data file in an older schema into the folder a fresh world start
 * returns, drops the pooled connections, loads the game so its model manager migrates that file,
 * and then checks the result both through the loaded models and through raw queries on the file.
 * Every query opens its own connection.
 */
using System.IO;
using GEM;
using Microsoft.Data.Sqlite;
using Xunit;

namespace Game.Tests
{
    // The user data file of an older version, migrated by the game's GE manager as the game loads it.
    public class MigrationTests
    {
        // The tables of a version before the quests, iso objects, conversations and offers.
        private const string OlderTables = @"CREATE TABLE resources (modelName TEXT PRIMARY KEY,
                    count INTEGER NOT NULL DEFAULT 0, d_count INTEGER NOT NULL DEFAULT 0, max INTEGER NOT NULL DEFAULT 0, d_max INTEGER NOT NULL DEFAULT 0,
                    infinite_until INTEGER NOT NULL DEFAULT 0, d_infinite_until INTEGER NOT NULL DEFAULT 0,
                    modified_at INTEGER NOT NULL DEFAULT 0, d_modified_at INTEGER NOT NULL DEFAULT 0,
                    increment_seconds INTEGER NOT NULL DEFAULT 0, d_increment_seconds INTEGER NOT NULL DEFAULT 0,
                    increment INTEGER NOT NULL DEFAULT 0, d_increment INTEGER NOT NULL DEFAULT 0);
                CREATE TABLE lvls (modelName TEXT PRIMARY KEY, score INTEGER NOT NULL DEFAULT 0, d_score INTEGER NOT NULL DEFAULT 0,
                    stars INTEGER NOT NULL DEFAULT 0, d_stars INTEGER NOT NULL DEFAULT 0);
                CREATE TABLE episodes (modelName TEXT PRIMARY KEY, opened INTEGER NOT NULL DEFAULT 0, d_opened INTEGER NOT NULL DEFAULT 0);
                CREATE TABLE DeepLinks (id INTEGER, name TEXT PRIMARY KEY, link TEXT);
                CREATE TABLE DeepLinksUD (modelName TEXT PRIMARY KEY, used INTEGER NOT NULL DEFAULT 0, d_used INTEGER NOT NULL DEFAULT 0);
                CREATE TABLE PersistentPrefsUD (modelName TEXT PRIMARY KEY, data TEXT, d_data INTEGER NOT NULL DEFAULT 0,
                    name TEXT GENERATED ALWAYS AS (modelName) VIRTUAL);";

        /// <summary>
        /// Returns the first column of the first row, or null when the statement yields no rows, as
        /// for the schema scripts run through it; $name is bound only when a name is given.
        /// </summary>
        private static object Scalar(string file, string query, string name = null)
        {
            using (var db = new SqliteConnection("Data Source=" + file))
            {
                db.Open();
                var command = db.CreateCommand();
                command.CommandText = query;
                if (name != null)
                    command.Parameters.AddWithValue("$name", name);
                return command.ExecuteScalar();
            }
        }

        [Fact]
        public void AnOlderUserDataFileIsMigratedAtStartAndReadsBackInTheCurrentForm()
        {
            // Before the quests, iso objects, conversations and offers, the levels' state and the resources' incremental
            // max and restore start: the player has 777 gold, last changed at 1234.
            string file = Path.Combine(World.Start(), DBFileNames.FbOfflineUds);
            Scalar(file, OlderTables + @"
                INSERT INTO resources (modelName, count, max, modified_at) VALUES ('gold', 777, 1000000, 1234);");
            // Pooled connections keep the file open, so they are closed here to let the game's
            // load open the file on its own.
            SqliteConnection.ClearAllPools();

            var models = (CommonGEModelManager)World.LoadGame().getModelManager();

            var gold = models.GoldResource.ResourceUserData;
            Assert.Equal(777, gold.Value);
            // The old modified_at value, 1234, becomes the restore start time, while the count of
            // 777 is kept as the value.
            Assert.Equal(1234, gold.LastRestoreStartTime);
            foreach (string table in new[] { "quests", "isoObjects", "conversations", "offers" })
                Assert.Equal(1L, Scalar(file, "SELECT count(*) FROM sqlite_master WHERE type = 'table' AND name = $name", table));
            // The gold row predates incremental_max, so after migration it reads 0.
            Assert.Equal(0L, Scalar(file, "SELECT incremental_max FROM resources WHERE modelName = $name", "gold"));
            // lvls has no rows, so this only passes if the migration added a state column that the
            // query can name.
            Assert.Equal(0L, Scalar(file, "SELECT count(*) FROM lvls WHERE state <> 0"));
        }

        [Fact]
        public void AnOlderQuestsTableGetsTheSeenColumnsAtStart()
        {
            // The quests table of a version before the seen flag.
            string file = Path.Combine(World.Start(), DBFileNames.FbOfflineUds);
            Scalar(file, OlderTables + @"
                CREATE TABLE quests (modelId INTEGER NOT NULL, startTime INTEGER, d_startTime INTEGER,
                    state INTEGER, d_state INTEGER, modelName TEXT, PRIMARY KEY(modelId));");
            SqliteConnection.ClearAllPools();

            World.LoadGame();

            Assert.Equal(2L, Scalar(file, "SELECT count(*) FROM pragma_table_info('quests') WHERE name IN ('seen', 'd_seen')"));
        }
    }
}
