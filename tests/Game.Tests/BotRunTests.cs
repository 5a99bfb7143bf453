/*
 * Drives a bot run in the level scene: each test puts the shared lobby passer into bot mode with a
 * queue of levels and begins the first. It then adds the bot finish scenario, lets a Thrower's
 * first Update raise an exception, and runs the world until it has. The checks then read the bot
 * state and the files written under the persistent data path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Assets.Modules.utils.singletone;
using Assets.Scripts.inGame.scenarios.BotScenarios;
using Assets.scripts.inGame.InGameCycleController;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // A bot run: the level scene's bot finish scenario records each level played and goes on to the next.
    public class BotRunTests
    {
        [Fact]
        public void AnExceptionInABotRunsLevelRecordsThatLevelAndTheRunGoesOnToTheNext()
        {
            var cycle = LevelTests.StartLevel();
            var gem = (AbstractGEManager)ComponentProvider.GetProviderComponent(typeof(AbstractGEManager));
            var second = (LvlModel)gem.getModelManager().getModelByName(typeof(LvlModel), "2");
            var passer = LobbyToInGamePasser.getInstance();
            passer.IsRunBot = true;
            // The level already started heads the queue, so the recorded pass can be matched to it
            // and the run's next level to level 2.
            passer.BotState = new BotRunningState
            {
                LevelPassQueue = new List<LvlModel> { cycle.CurrentLvl, second },
                TargetLevelPass = 1,
                Players = new List<BotPlayerInfo> { new BotPlayerInfo(0) }
            };
            // BeginNextLevel is called before the scenario is added and must hand back that queue
            // head.
            Assert.Same(cycle.CurrentLvl, passer.BotState.BeginNextLevel());
            var bot = World.Add<BotFinishSceneario>(null, "bot finish");

            var thrower = World.Add<Thrower>(null, "thrower");
            World.RunUntil(() => thrower.Thrown, 2);

            // One exception in one level gives exactly one pass, carrying the exception's message.
            var pass = Assert.Single(passer.BotState.PassesInfo);
            Assert.Same(cycle.CurrentLvl, pass.Level);
            Assert.Contains("level breaks", pass.ErrorMsg);
            Assert.Same(second, passer.BotState.CurrentLevel);
            Assert.Single(File.ReadAllLines(Path.Combine(Application.persistentDataPath, "bot_stat.csv")));
            UnityEngine.Object.DestroyImmediate(bot.gameObject);
        }

        [Fact]
        public void TheLastLevelsPassEndsTheRunAsFinishedAndWritesItsLog()
        {
            var cycle = LevelTests.StartLevel();
            var passer = LobbyToInGamePasser.getInstance();
            passer.IsRunBot = true;
            passer.BotState = new BotRunningState
            {
                LevelPassQueue = new List<LvlModel> { cycle.CurrentLvl },
                TargetLevelPass = 1,
                Players = new List<BotPlayerInfo> { new BotPlayerInfo(0) }
            };
            passer.BotState.BeginNextLevel();
            string log = Path.Combine(Application.persistentDataPath, "bot_logs.txt");
            // Deleted first, so File.Exists below holds only if this run wrote the log.
            File.Delete(log);
            var bot = World.Add<BotFinishSceneario>(null, "bot finish");

            var thrower = World.Add<Thrower>(null, "thrower");
            World.RunUntil(() => thrower.Thrown, 2);

            Assert.True(passer.BotState.IsFinished);
            Assert.True(File.Exists(log));
            UnityEngine.Object.DestroyImmediate(bot.gameObject);
        }

        public class Thrower : MonoBehaviour
        {
            public bool Thrown;

            private void Update()
            {
                // Thrown is set before the throw, so every later frame returns here and the
                // exception is raised once.
                if (Thrown) return;
                Thrown = true;
                throw new InvalidOperationException("level breaks");
            }
        }
    }
}
