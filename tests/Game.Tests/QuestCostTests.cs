using Assets.Modules.PopupManager;
using Assets.Modules.utils.singletone;
using GEM;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // A quest's cost: the stars it requires, paid in rum through the quest controller from the quest log.
    public class QuestCostTests
    {
        [Fact]
        public void MakingAQuestTakesItsStarsInRumAndWithTooFewTheQuestLogOpensTheNotEnoughStarsPopup()
        {
            World.Start();
            var gem = World.LoadGame();
            var controller = new QuestController();
            ComponentProvider.RegisterComponent(typeof(QuestController), controller);
            var rum = ((CommonGEModelManager)gem.getModelManager()).RumResource.ResourceUserData;
            gem.getUserDataManager().applayUDModifications(rum.CreateModificationByValue(5 - rum.Value));
            DialogueManager.MasterDatabase.GetQuest("quest_1").RequiredStars = 3;

            // With 5 rum the 3-star quest is made and 2 rum remain.
            QuestLog.SetQuestState("quest_1", QuestState.CanBeDone);
            Assert.True(controller.MakeQuest("quest_1"));
            Assert.Equal(2, rum.Value);

            // With 2 the quest log's button is refused: nothing is spent and the not-enough-stars popup opens.
            QuestLog.SetQuestState("quest_1", QuestState.CanBeDone);
            World.PopupPrefab<BaseNGUIPopup>(World.Popups(), "popups/NotEnoughStars/pca_notEnoughStarsPopup");
            var window = new GameObject("Quest log").AddComponent<NGUIQuestLogWindowExtended>();
            Assert.True(World.RunUntil(() => !window.isDoingSomething, 5));
            window.ConfirmAbandonQuest("quest_1", null);
            Assert.True(World.RunUntil(() => PopupManager.Instance.IsPopupActive("NotEnoughStars/pca_notEnoughStarsPopup"), 5));
            Assert.Equal(2, rum.Value);
            Assert.Equal(QuestState.CanBeDone, QuestLog.GetQuestState("quest_1"));
        }
    }
}
