using System.Collections.Generic;
using Assets.scripts.moduleImplementations.GEManagerImpl.geModelManager.models;
using Xunit;

namespace Game.Tests
{
    // The game's models and user data, loaded by its GE manager as the loader does, from the shipped data files.
    public class GameDataTests
    {
        private static ResourceUserData Resource(PCGEManager gem, string name)
        {
            return ((ResourceModel)gem.getModelManager().getModelByName(typeof(ResourceModel), name)).ResourceUserData;
        }

        private static LvlModel Level(PCGEManager gem, string name)
        {
            return (LvlModel)gem.getModelManager().getModelByName(typeof(LvlModel), name);
        }

        [Fact]
        public void ALifeSpentAndALevelWonAreSavedAndReadBackAfterARestart()
        {
            string persistent = World.Start();
            var gem = World.LoadGame();
            int lives = Resource(gem, "life").Value;
            int gold = Resource(gem, "gold").Value;
            LvlModel first = Level(gem, "1");
            Assert.True(lives > 0);
            Assert.True(Level(gem, "2").lvlUD.isLock());

            // As a level start (BaseStartScenario) spends a life and a win (BaseWinScenario) applies the level's
            // win modifications with its score and stars.
            gem.getUserDataManager().applayUDModifications(Resource(gem, "life").CreateeModificationsOnSkillUsing());
            gem.getUserDataManager().applayUDModifications(new List<UDModification>(first.WinModifications)
            {
                LvlUserData.createModificationOnWinLvl_score(first.Id, 500),
                LvlUserData.createModificationOnWinLvl_stars(first.Id, 1)
            });
            Assert.Equal(lives - 1, Resource(gem, "life").Value);
            World.RunUntil(() => false, 1);

            World.Start(persistent);
            gem = World.LoadGame();
            Assert.Equal(lives - 1, Resource(gem, "life").Value);
            Assert.Equal(gold + 10, Resource(gem, "gold").Value);
            Assert.Equal(500, Level(gem, "1").lvlUD.score);
            Assert.False(Level(gem, "2").lvlUD.isLock());
        }
    }
}
