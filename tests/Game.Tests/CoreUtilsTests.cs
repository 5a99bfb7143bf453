using System;
using System.Collections.Generic;
using System.IO;
using Assets.modules.utils.Json;
using Assets.Modules.utils.FileUtils;
using Assets.Modules.utils.singletone;
using Assets.scripts.inGame;
using Assets.scripts.moduleImplementations.GEManagerImpl.geModelManager.models;
using Assets.scripts.moduleImplementations.GEManagerImpl.geUserDataManager;
using Assets.scripts.moduleImplementations.ServerApi;
using Assets.modules.ServerApi;
using SQLite;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using UnityUtils.GameEventModule;
using Xunit;

namespace Game.Tests
{
    // The game's service locator, event handlers, JSON module, database rows, resource timer and file utilities, as the
    // loader, the models and the user data use them.
    public class CoreUtilsTests
    {
        [Fact]
        public void ServicesAreFoundByTheTypeTheyAreAskedForAndSceneEntriesGoWithTheirScene()
        {
            World.Start();
            // The loader registers the merge provider under its interface; callers may ask for the class.
            var byRank = new MergeDirectionProviderByRank();
            ComponentProvider.RegisterComponent(typeof(IMergeDirectionProvider), byRank);
            Assert.Same(byRank, ComponentProvider.GetProviderComponent(typeof(MergeDirectionProviderByRank)));
            // RegisterInSingleScope makes a service once and hands the same one on.
            var events = ComponentProvider.RegisterInSingleScope(typeof(GameEventManager));
            Assert.Same(events, ComponentProvider.RegisterInSingleScope(typeof(GameEventManager)));

            var inScene = new GameObject("scene object").AddComponent<CameraHolder>();
            SceneComponentProvider.RegisterComponent(typeof(CameraHolder), inScene);
            Assert.Same(inScene, SceneComponentProvider.GetComponent(typeof(CameraHolder)));

            SceneManager.LoadScene("tmp");
            Engine.RunFrames(2);

            Assert.Null(SceneComponentProvider.GetComponent(typeof(CameraHolder)));
            Assert.Same(events, ComponentProvider.GetProviderComponent(typeof(GameEventManager)));
        }

        [Fact]
        public void ABlockModelWrittenToJsonTextReadsBackEqual()
        {
            var tornado = new TornadoBlockModel { GeneratedBlock = 7, Period = 3, Speed = 2, Direction = 1 };

            string text = tornado.ToJson().ToString();
            var read = new TornadoBlockModel();
            read.FromJson((JSONClass)JSON.Parse(text));

            Assert.Equal(tornado, read);
            Assert.Equal(7, JSON.Parse(text)["generatedBlock"].AsInt);
        }

        // The player's lives after a restart whose saved restore start is moved back (the game was away that long), and
        // the life timer that the user-data manager runs for them.
        private static ResourceTimer LifeTimerAfterAway(string persistent, int seconds)
        {
            using (var db = new Microsoft.Data.Sqlite.SqliteConnection("Data Source=" + Path.Combine(persistent, DBFileNames.FbOfflineUds)))
            {
                db.Open();
                var command = db.CreateCommand();
                command.CommandText = "UPDATE resources SET last_restore_start_time = last_restore_start_time - $s WHERE modelName = 'life'";
                command.Parameters.AddWithValue("$s", seconds);
                Assert.Equal(1, command.ExecuteNonQuery());
            }
            World.Start(persistent);
            var gem = World.LoadGame();
            var life = (ResourceModel)gem.getModelManager().getModelByName(typeof(ResourceModel), "life");
            return ((QUAVATRAUserDataManger)gem.getUserDataManager()).GetResourceTimer(life);
        }

        // Every full restore period since the restore start adds a life; periods that passed while the game was away
        // come at once, the next is counted from the last one due, and the lives stop at their cap.
        [Fact]
        public void TheLifeTimerAddsALifePerRestorePeriodUpToTheCap()
        {
            string persistent = World.Start();
            var gem = World.LoadGame();
            var life = ((ResourceModel)gem.getModelManager().getModelByName(typeof(ResourceModel), "life")).ResourceUserData;
            int period = life.RestorePeriod;
            for (int i = 0; i < 3; i++)
                gem.getUserDataManager().applayUDModifications(life.CreateeModificationsOnSkillUsing());
            int start = life.LastRestoreStartTime;
            World.RunUntilSaved();

            var timer = LifeTimerAfterAway(persistent, 2 * period + 60);
            Assert.Equal(2 + 2, timer.ResourceUserData.Value);
            Assert.Equal(start - 60, timer.ResourceUserData.LastRestoreStartTime);
            // Counted from the moved restore start: less the seconds the spend and the restart took.
            int taken = Assets.modules.utils.TimeUtils.GetUnixTimeStamp() - start;
            Assert.InRange(timer.TimeToRestore, TimeSpan.FromSeconds(period - 62 - taken), TimeSpan.FromSeconds(period - 58 - taken));
            World.RunUntilSaved();

            timer = LifeTimerAfterAway(persistent, 10 * period);
            Assert.Equal(5, timer.ResourceUserData.Value);
            Assert.Equal(TimeSpan.Zero, timer.TimeToRestore);
        }

        // A sandbox file that a read can't copy from the bundle (none is shipped) reads as null, and stays free for the
        // next write and read.
        [Fact]
        public void AFailedSandboxReadLeavesTheFileFreeForTheNextWriteAndRead()
        {
            World.Start();
            var args = new FileUtils.FileUtilsOpArgs(FileUtils.StorageType.sandbox, "not_shipped.bin", FileUtils.FileContentType.binaryData);
            object read = "none";
            FileUtils.ReadFile(args, content => read = content);
            Assert.True(World.RunUntil(() => read == null, 5));

            bool written = false;
            FileUtils.WriteInFile(args, ok => written = ok, new byte[] { 1, 2 });
            Assert.True(World.RunUntil(() => written, 5));
            FileUtils.ReadFile(args, content => read = content);
            Assert.True(World.RunUntil(() => read != null, 5));
            Assert.Equal(new byte[] { 1, 2 }, read);
        }

        // A read of a provider's sandbox file asked for while the provider copies a newer shipped version over it waits for
        // the copy and reads the whole new file.
        [Fact]
        public void ASandboxReadDuringTheProvidersCopyOfANewerShippedFileReadsTheWholeNewFile()
        {
            string assets = Path.Combine(Path.GetTempPath(), "match3-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(assets, "StreamingAssets"));
            var shipped = new byte[64 << 20];
            new System.Random(3).NextBytes(shipped);
            File.WriteAllBytes(Path.Combine(assets, "StreamingAssets", "file3.txt"), shipped);
            string file = Path.Combine(World.Start(null, assets), "file4.txt");
            try
            {
                File.WriteAllText(file, "old");
                PlayerPrefs.SetInt("file4.txt_current_version", 1);

                var provider = new Assets.modules.FileManager.BundleToSandboxFileProvider("file3.txt", "file4.txt", FileUtils.FileContentType.binaryData, 2);
                // Until the copy has begun to write the new file.
                var clock = System.Diagnostics.Stopwatch.StartNew();
                while (!(new FileInfo(file) is var info && info.Exists && info.Length != 3) && clock.Elapsed.TotalSeconds < 5)
                {
                }
                object read = null;
                FileUtils.ReadFile(provider.FileOpArgs, content => read = content ?? "none");
                Assert.True(World.RunUntil(() => read != null && PlayerPrefs.GetInt("file4.txt_current_version", -1) == 2, 10));
                Assert.True(shipped.AsSpan().SequenceEqual(Assert.IsType<byte[]>(read)), "the read got " + ((byte[])read).Length + " bytes");
            }
            finally
            {
                Directory.Delete(assets, true);
                File.Delete(file);
            }
        }

        // A handler added for an event id through the observer that subscribes it is called with the notified event.
        [Fact]
        public void AHandlerAddedThroughTheObserverIsCalledWhenItsEventIsNotified()
        {
            World.Start();
            var events = (GameEventManager)ComponentProvider.RegisterInSingleScope(typeof(GameEventManager));
            var observer = new ObserverEventHandler();
            GameEventsArgs heard = null;
            observer.AddEventHandler("level_won", events, new ObserverEventHandler.EventHandlerDelegate(args => heard = args));

            var sent = new GameEventsArgs();
            events.Notify("level_won", sent);
            Assert.Same(sent, heard);
        }

        // A model saved to its table and loaded back: a serializable property is stored as base64 and read back as its value.
        [Fact]
        public void AModelsSerializablePropertyReadsBackFromItsDatabaseRow()
        {
            World.Start();
            SqliteDatabaseManager.Instance.GetDatabase("notes.db").ExecuteNonQuery("CREATE TABLE notes (id TEXT PRIMARY KEY, tags TEXT)");
            Assert.True(SqliteDataProvider.InsertOrReplaceData("notes.db", "notes", new Note { Id = "a", Tags = new List<string> { "x", "y" } }, false));

            List<object> loaded = null;
            SqliteDataProvider.LoadData("notes.db", "notes", typeof(Note), rows => loaded = rows);
            var note = (Note)Assert.Single(loaded);
            Assert.Equal("a", note.Id);
            Assert.Equal(new List<string> { "x", "y" }, note.Tags);
        }

        public class Note
        {
            public string Id { get; set; }
            public List<string> Tags { get; set; }
        }

        public class CameraHolder : MonoBehaviour
        {
        }
    }
}
