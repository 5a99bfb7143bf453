/*
 * This is a Dialogue Database quest record extended with game data. That data covers a parent
 * quest name, a linked QuestModel, a scene, an editor node rectangle, bundle and reward names,
 * star, level and location requirements, a progress delta and a final flag. The copy constructor
 * carries all of these over after the base Item copy. MigrateToFields fills only some of them from
 * the record's named fields. CanStartNextQuest reads the live quest state from QuestLog by Name.
 */
using System;
using UnityEngine;
using PixelCrushers.DialogueSystem.ChatMapper;
using static Assets.Scripts.Lobby.QuestSceneManager;

namespace PixelCrushers.DialogueSystem
{
    /// <summary>
    /// A quest is an Item with Quest=true.
    /// </summary>
    [System.Serializable]
    public class Quest : Item
    {
        public string parentQuestName = string.Empty;

        [SerializeField]
        public QuestModel questModel;

        public QuestScene questScene;
        public Rect nodeRect;

        public string requiredBundleName = string.Empty;
        public string rewardProduct;

        /// <summary>
        /// Базовое кол-во требуемых звезд.
        /// </summary>
        public int baseRequiredStars;

        /// <summary>
        /// The stars set: the getter reads and the setter writes baseRequiredStars.
        /// </summary>
        public int RequiredStars { get => baseRequiredStars; set => baseRequiredStars = value; }
        public int RequiredLevel;
        public string WaitTarget;

        /// <summary>
        /// QuestLogProgressView matches this against database location ids. QuestLocation.Lobby is
        /// 1.
        /// </summary>
        public int Location;

        /// <summary>
        /// Database location ids that quests are placed in.
        /// </summary>
        public static class QuestLocation
        {
            public const int Lobby = 1;
        }

        [SerializeField]
        public int QuestDelta;

        public bool IsFinal;

        #region Initialization

        public Quest()
        { }

        /// <summary>
        /// Every field declared in this class is copied after the base Item copy, so a copied quest
        /// keeps its model link and requirements.
        /// </summary>
        public Quest(Quest sourceQuest) : base(sourceQuest)
        {
            questModel = sourceQuest.questModel;
            parentQuestName = sourceQuest.parentQuestName;
            nodeRect = sourceQuest.nodeRect;

            questScene = sourceQuest.questScene;
            QuestDelta = sourceQuest.QuestDelta;
            RequiredLevel = sourceQuest.RequiredLevel;
            IsFinal = sourceQuest.IsFinal;
            Location = sourceQuest.Location;
            WaitTarget = sourceQuest.WaitTarget;
            requiredBundleName = sourceQuest.requiredBundleName;
            rewardProduct = sourceQuest.rewardProduct;
            baseRequiredStars = sourceQuest.baseRequiredStars;
        }

        /// <summary>
        /// The record is filled from an imported Chat Mapper item through Assign.
        /// </summary>
        public Quest(ChatMapper.Item chatMapperItem)
        {
            Assign(chatMapperItem);
        }

        #endregion

        /// <summary>
        /// This is true when the quest's state has either the ReadyToBeAbandoned or the Abandoned
        /// bit set.
        /// </summary>
        public bool CanStartNextQuest { get => (QuestLog.GetQuestState(Name) & (QuestState.ReadyToBeAbandoned | QuestState.Abandoned)) != 0; }

        #region Migration

        /// <summary>
        /// Attaches the model and clears its isEmptyModel flag.
        /// </summary>
        public void Link(QuestModel model)
        {
            questModel = model;
            questModel.isEmptyModel = false;
        }

        /// <summary>
        /// After the base migration, this reads WaitTarget, QuestLocation, Required Level, IsFinal
        /// and Required Bundle. Stars, delta, parent, reward and scene are not set here.
        /// </summary>
        public override void MigrateToFields()
        {
            base.MigrateToFields();

            WaitTarget = LookupValue("WaitTarget");
            Location = LookupInt("QuestLocation");
            RequiredLevel = LookupInt("Required Level");
            IsFinal = LookupBool("IsFinal");

            requiredBundleName = LookupValue("Required Bundle");
        }

        #endregion
    }
}
