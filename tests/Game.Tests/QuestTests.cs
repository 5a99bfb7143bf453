using System.Collections.Generic;
using Assets.Scripts.Lobby;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Game.Tests
{
    // The lobby's quest widgets on the game's quest data (quest_1), following the quest states as the quest log sends them.
    public class QuestTests
    {
        [Fact]
        public void TheQuestBadgeCountsTheQuestsThatCanBeDoneAsTheyBecomeDoableAndDone()
        {
            World.Start();
            World.LoadGame();
            var badge = new GameObject("Quest badge");
            badge.SetActive(false);
            var checker = badge.AddComponent<QuestChecker>();
            var label = World.Add<UILabel>(badge, "count");
            World.Set(checker, "label", label);
            badge.SetActive(true);
            Engine.RunFrames(1);
            Assert.False(badge.activeSelf);

            QuestLog.SetQuestState("quest_1", QuestState.CanBeDone);
            Assert.True(World.RunUntil(() => label.text == "1" && badge.activeSelf, 5));
            QuestLog.SetQuestState("quest_1", QuestState.ReadyToBeAbandoned);
            Assert.True(World.RunUntil(() => label.text == "0" && !badge.activeSelf, 5), "badge " + label.text);
        }

        [Fact]
        public void AQuestThatBecomesActiveShowsInTheNewQuestGrid()
        {
            World.Start();
            World.LoadGame();
            var go = new GameObject("New quests");
            go.SetActive(false);
            var grid = go.AddComponent<NewQuestGrid>();
            var uiGrid = World.Add<UIGrid>(go, "grid");
            var item = World.Add<NewQuestItem>(uiGrid.gameObject, "quest");
            item.questLocolizedName = World.Add<UILabel>(item.gameObject, "name");
            item.questImage = World.Add<UITexture>(item.gameObject, "image");
            item.gameObject.SetActive(false);
            World.Set(grid, "questItems", new List<NewQuestItem> { item });
            World.Set(grid, "grid", uiGrid);
            World.Set(grid, "rightPosition", new GameObject("right").transform);
            World.Set(grid, "showingTime", 2f);
            World.Set(grid, "movingDuration", 0.5f);
            go.SetActive(true);
            Engine.RunFrames(1);

            QuestLog.SetQuestState("quest_1", QuestState.Active);
            Assert.True(World.RunUntil(() => grid.GridState == NewQuestGrid.QuestGridState.appearing, 10), "grid " + grid.GridState);
            Assert.True(item.gameObject.activeSelf);
            Assert.Equal("quest_1", item.questName);
            Assert.Equal("Rebuild the old pier", item.questLocolizedName.text);
            Assert.True(World.RunUntil(() => grid.GridState == NewQuestGrid.QuestGridState.hidden, 10), "grid " + grid.GridState);
        }
    }
}
