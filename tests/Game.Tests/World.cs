using System;
using System.IO;
using UnityEngine.StandIn;
using Xunit;

// The engine stand-in is one world per process: tests take turns.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    // A fresh world as the player makes it: data under src/Assets, persistent data in a new temp folder.
    internal static class World
    {
        public static readonly string Root = FindRoot();

        public static string Start(string persistent = null)
        {
            persistent = persistent ?? Path.Combine(Path.GetTempPath(), "match3-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(persistent);
            Engine.Init(Path.Combine(Root, "src", "Assets"), persistent);
            return persistent;
        }

        // Frames until done or the wall-clock limit: the game's storage and web work runs on other threads, so
        // frames take a little real time as on a device.
        public static bool RunUntil(Func<bool> done, double seconds = 20)
        {
            var clock = System.Diagnostics.Stopwatch.StartNew();
            while (!done())
            {
                if (clock.Elapsed.TotalSeconds > seconds || Engine.QuitRequested) return false;
                Engine.Frame(1f / 60f);
                System.Threading.Thread.Sleep(1);
            }
            return true;
        }

        // The game-server stand-in on a free loopback port, with every server name of the game pointed at it.
        public static GameServer.Server StartServer()
        {
            var server = new GameServer.Server();
            server.Start(0);
            Environment.SetEnvironmentVariable("UNITY_HOSTS", server.UnityHosts);
            return server;
        }

        // Above the test binaries, or above this source file when the binaries are built elsewhere (--artifacts-path).
        private static string FindRoot([System.Runtime.CompilerServices.CallerFilePath] string source = "")
        {
            foreach (string start in new[] { AppContext.BaseDirectory, Path.GetDirectoryName(source) })
                for (var dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
                    if (Directory.Exists(Path.Combine(dir.FullName, "src", "Assets")))
                        return dir.FullName;
            throw new InvalidOperationException("no src/Assets above the test binaries");
        }
    }
}
