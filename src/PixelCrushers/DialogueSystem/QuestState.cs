using System;

namespace PixelCrushers.DialogueSystem {

    /// <summary>
    /// Specifies a quest's current state. Flags can be combined.
    /// </summary>
    [Flags]
    public enum QuestState {

        /// <summary>
        /// The quest has not been assigned yet.
        /// </summary>
        Unassigned = 1,

        /// <summary>
        /// The quest is active.
        /// </summary>
        Active = 2,

        /// <summary>
        /// All of the quest entries have been completed, and the quest can end successfully.
        /// </summary>
        CanBeDone = 4,

        /// <summary>
        /// The quest has ended in failure.
        /// </summary>
        Failure = 8,

        /// <summary>
        /// The quest has entries in Active or CanBeDone state, and the quest is in the process of 
        /// being set to success or failure state.
        /// </summary>
        BuildingInProcess = 16,

        /// <summary>
        /// The quest has ended in success.
        /// </summary>
        Success = 32,

        /// <summary>
        /// The quest is in Success or Failed state.
        /// </summary>
        FinalState = 64,

        /// <summary>
        /// The quest is ready to be abandoned. The quest can be abandoned when all quest entries
        /// have one of the following states: Active, Success, CanBeDone, Abandoned.
        /// </summary>
        ReadyToBeAbandoned = 128,

        /// <summary>
        /// The quest has been abandoned. In this state, a quest may be completed in Failure state.
        /// </summary>
        Abandoned = 256

    }
}
