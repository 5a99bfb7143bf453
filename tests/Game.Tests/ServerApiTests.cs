using Assets.Modules.utils.singletone;
using Assets.modules.ServerApi;
using Assets.scripts.moduleImplementations.GEManagerImpl.geModelManager.models;
using Assets.scripts.moduleImplementations.ServerApi;
using SocialClientModule;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // The game's own server APIs against the game-server stand-in.
    public class ServerApiTests
    {
        private const string Host = "https://app.game-backend.example";

        [Fact]
        public void TheDeviceLogsInPingsAndAFailedRequestReachesTheCallersErrorPath()
        {
            World.Start();
            var server = World.StartServer();
            try
            {
                ComponentProvider.RegisterComponent(typeof(ISocialNetworkService), new FacebookClientManager(false));
                var auth = new CommonAuthorizationServerApi(DeviceIDHelper.Get(), 1f, Host);
                bool pinged = false;
                auth.PingSuccessCompletedEvent += (sender, answer) => pinged = true;

                auth.Login();
                Assert.True(World.RunUntil(() => auth.CurrentSessionState == SessionState.Opened));
                Assert.True(World.RunUntil(() => pinged, 10));

                // The server holds no karma tables: the request fails and the caller's error callback gets it.
                ServerApiError error = null;
                bool answered = false;
                new CommonKarmaConstantsServerApi(auth, Host).GetKarmaParameters(node => answered = true, e => error = e);
                Assert.True(World.RunUntil(() => error != null || answered));
                Assert.False(answered);
                Assert.False(string.IsNullOrEmpty(error.Type));
            }
            finally
            {
                server.Stop();
            }
        }

        // The player logged in to Facebook (the local user of the SDK stand-in), the game loaded, its session opened on
        // the server and the first start's modifications sent, as the loader leaves them.
        internal static PCGEManager LoggedInGame()
        {
            ShippedDataTests.Facebook();
            var gem = World.LoadGame();
            bool sent = false;
            gem.getUserDataManager().ModificationsSyncCompleted += ok => sent = sent || ok;
            var apis = (BaseServerApiManager)ComponentProvider.GetProviderComponent(typeof(BaseServerApiManager));
            var auth = (IAuthorizationServerApi)apis.GetServerApi(typeof(IAuthorizationServerApi));
            auth.Login();
            Assert.True(World.RunUntil(() => auth.CurrentSessionState == SessionState.Opened && sent));
            return gem;
        }

        private static int Lives(PCGEManager gem)
        {
            return ((ResourceModel)gem.getModelManager().getModelByName(typeof(ResourceModel), "life")).ResourceUserData.Value;
        }

        // The game's pull of the modifications of the account's other devices.
        private static PCGEManager Pulled(PCGEManager gem)
        {
            bool synced = false;
            gem.getUserDataManager().ModificationsFromServerSynced += () => synced = true;
            gem.getUserDataManager().DoModificationsSyncFromServer();
            Assert.True(World.RunUntil(() => synced));
            return gem;
        }

        // The player's next install (new persistent data, so a new device id) on the same Facebook account.
        private static PCGEManager SyncedNewInstall()
        {
            World.Start();
            return Pulled(LoggedInGame());
        }

        private static void SpendALife(PCGEManager gem)
        {
            var life = (ResourceModel)gem.getModelManager().getModelByName(typeof(ResourceModel), "life");
            gem.getUserDataManager().applayUDModifications(life.ResourceUserData.CreateeModificationsOnSkillUsing());
        }

        [Fact]
        public void ALifeSpentOnOneDeviceIsSentAndReachesTheAccountsNextDevice()
        {
            World.Start();
            var server = World.StartServer();
            try
            {
                var gem = LoggedInGame();
                int lives = Lives(gem);
                bool sent = false;
                gem.getUserDataManager().ModificationsSyncCompleted += ok => sent = ok;

                SpendALife(gem);

                Assert.True(World.RunUntil(() => sent));
                // The device's own pull leaves out its own modifications: the life is not taken twice.
                Assert.Equal(lives - 1, Lives(Pulled(gem)));
                Assert.Equal(lives - 1, Lives(SyncedNewInstall()));
            }
            finally
            {
                server.Stop();
            }
        }

        // The store of the modifications not yet sent, made with no deletion callback: a deletion ends and a read asked for
        // after it runs, without the deleted modification.
        [Fact]
        public void TheUnsentModificationsStoreDeletesOnceWithNoDeletionCallback()
        {
            World.Start();
            UserDataSync.ModificationInfo[] read = null;
            var storage = new UserDataSync.ModificationsStorage(DeviceIDHelper.Get(), mods => read = mods, null);
            storage.StoreModification(UDModification.createUDModification(typeof(ResourceModel), "gold", "value", null, 5));
            storage.GetStoredModifications();
            Assert.True(World.RunUntil(() => read != null));
            Assert.Single(read);

            storage.DeleteModificationsFromStorage(new System.Collections.Generic.List<int> { read[0].id });
            read = null;
            storage.GetStoredModifications();
            Assert.True(World.RunUntil(() => read != null, 10));
            Assert.Empty(read);
        }

        // A send that fails keeps the modifications; the next send takes them along.
        [Fact]
        public void ModificationsThatFailedToSendGoWithTheNextSend()
        {
            World.Start();
            var server = World.StartServer();
            try
            {
                var gem = LoggedInGame();
                int lives = Lives(gem);
                bool? sent = null;
                gem.getUserDataManager().ModificationsSyncCompleted += ok => sent = ok;

                server.Stop();
                SpendALife(gem);
                Assert.True(World.RunUntil(() => sent != null));
                Assert.False(sent.Value);

                server.Start(server.Port);
                sent = null;
                SpendALife(gem);
                Assert.True(World.RunUntil(() => sent == true, 45));
                Assert.Equal(lives - 2, Lives(SyncedNewInstall()));
            }
            finally
            {
                server.Stop();
            }
        }

        // The web file provider without the update API waits for it; with it, it takes the server's newer version of
        // a file already in the sandbox in its place.
        [Fact]
        public void TheWebFileProviderTakesTheServersNewerVersionOverTheSandboxCopy()
        {
            string persistent = World.Start();
            var server = World.StartServer();
            try
            {
                string file = System.IO.Path.Combine(persistent, "file6.txt");
                System.IO.File.WriteAllText(file, "old");
                new Assets.modules.FileManager.WebFileProvider("file5.txt", "file6.txt", Assets.Modules.utils.FileUtils.FileUtils.FileContentType.binaryData, 4);

                server.PutFile("file6.txt", "new");
                ComponentProvider.RegisterComponent(typeof(BaseServerApiManager), new PCServerApiManager(DeviceIDHelper.Get()));
                new Assets.modules.FileManager.WebFileProvider("file5.txt", "file6.txt", Assets.Modules.utils.FileUtils.FileUtils.FileContentType.binaryData, 4);
                Assert.True(World.RunUntil(() => PlayerPrefs.GetInt("file6.txt_current_version", -1) == 1, 10));
                Assert.Equal("new", System.IO.File.ReadAllText(file));
            }
            finally
            {
                server.Stop();
            }
        }

        // A sandbox copy as new as the shipped file is not copied again, and the web file provider still takes the
        // server's newer version in its place.
        [Fact]
        public void TheWebFileProviderTakesTheServersNewerVersionOverASandboxCopyAsNewAsTheShippedOne()
        {
            string assets = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "match3-tests", System.Guid.NewGuid().ToString("N"));
            System.IO.Directory.CreateDirectory(System.IO.Path.Combine(assets, "StreamingAssets"));
            System.IO.File.WriteAllText(System.IO.Path.Combine(assets, "StreamingAssets", "file5.txt"), "shipped");
            string persistent = World.Start(null, assets);
            var server = World.StartServer();
            try
            {
                string file = System.IO.Path.Combine(persistent, "file6.txt");
                System.IO.File.WriteAllText(file, "shipped");
                PlayerPrefs.SetInt("file6.txt_current_version", 0);

                server.PutFile("file6.txt", "new");
                ComponentProvider.RegisterComponent(typeof(BaseServerApiManager), new PCServerApiManager(DeviceIDHelper.Get()));
                new Assets.modules.FileManager.WebFileProvider("file5.txt", "file6.txt", Assets.Modules.utils.FileUtils.FileUtils.FileContentType.binaryData, 0);
                Assert.True(World.RunUntil(() => PlayerPrefs.GetInt("file6.txt_current_version", -1) == 1, 10));
                Assert.Equal("new", System.IO.File.ReadAllText(file));
            }
            finally
            {
                server.Stop();
            }
        }
    }
}
