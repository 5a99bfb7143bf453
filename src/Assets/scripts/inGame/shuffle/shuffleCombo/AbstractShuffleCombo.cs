/*
 * Base for a combo triggered by two cell positions; subclasses name the affected cells. Blocks
 * queued with MarkBlockForDestructAtActivation are destroyed when Activate runs, followed by the
 * combo sound and a request that the game cycle stay active for GetConfirmTime seconds. Listeners
 * learn the outcome through ComboCompleted: true from CompleteCombo, and false from Abort, which
 * calls CleanUp first. The damaging-controller factory and the cycle controller are looked up from
 * the scene on every read rather than stored.
 */
using System.Collections.Generic;
using UnityEngine;
using Assets.Scripts;
using Assets.Scripts.inGame.grid;
using Assets.Modules.utils.singletone;
using Assets.Modules.utils;
using System;
using Assets.modules.Sounds;
using Assets.scripts.inGame.InGameCycleController;
using Assets.scripts.inGame;
namespace Assets.Scripts.inGame.shuffle.shuffleCombo
{
    public abstract class AbstractShuffleCombo
    {
        protected const string SOUND_GROUP = "comboSounds";

        public event Action<AbstractShuffleCombo, bool> ComboCompleted;

        private int bonusScore;

        protected string comboSoundVariation;

        protected CellPosition targetCellPos;
        protected CellPosition otherCellPos;

        public abstract HashSet<CellPosition> GetAffectedCellPositions();
        /// <summary>
        /// Filled by MarkBlockForDestructAtActivation; Activate destroys each entry and then clears
        /// the list.
        /// </summary>
        protected List<Block> blocksToDestroyAtActivation = new List<Block>();

        protected static CellPositionDamagingControllerFactory CellPosDmgControllerFactory
        {
            get
            {
                return (CellPositionDamagingControllerFactory)SceneComponentProvider.GetComponent(typeof(CellPositionDamagingControllerFactory));
            }
        }

        protected static BaseInGameCycleController ingameCycleController
        {
            get
            {
                return (BaseInGameCycleController)SceneComponentProvider.GetComponent(typeof(BaseInGameCycleController));
            }
        }

        public AbstractShuffleCombo(CellPosition targetCellPos, CellPosition otherCellPos, string comboSoundVariation)
        {
            this.comboSoundVariation = comboSoundVariation;
            this.targetCellPos = targetCellPos;
            this.otherCellPos = otherCellPos;
        }

        /// <summary>
        /// Destroys queued blocks before the sound and the activity request; an empty or null sound
        /// name plays nothing. Overrides that call this get the same order.
        /// </summary>
        public virtual void Activate(InGameGrid grid)
        {
            for (int i = 0; i < blocksToDestroyAtActivation.Count; i++)
            {
                blocksToDestroyAtActivation[i].destroySelf();
            }
            blocksToDestroyAtActivation.Clear();
            
            if (!string.IsNullOrEmpty(comboSoundVariation))
            {
                Singleton<AudioManager>.Instance.SoundController.Play(comboSoundVariation);
            }

            ConfirmActivity();
        }

        /// <summary>
        /// A MagicCandyBlock is first told which combo it belongs to, and its death explosions and
        /// death animation are turned off.
        /// </summary>
        public void MarkBlockForDestructAtActivation(Block b)
        {
            if (b is MagicCandyBlock)
            {
                (b as MagicCandyBlock).PrepareForCombo(this);
                b.view.UseExplosionsOnDeath = false;
                b.view.UseAnimationOnDeath = false;
            }

            blocksToDestroyAtActivation.Add(b);
        }

        /// <summary>
        /// A non-empty message is logged as a warning; then CleanUp runs before listeners are told
        /// of a failure.
        /// </summary>
        public void Abort(string errorMsg)
        {
            if (!string.IsNullOrEmpty(errorMsg))
            {
                Debug.LogWarning(errorMsg);
            }

            CleanUp();
            SendCompleteEvent(false);
        }

        protected virtual void CleanUp() { }

        protected virtual void CompleteCombo()
        {
            SendCompleteEvent(true);
        }

        private void SendCompleteEvent(bool success)
        {
            if (ComboCompleted != null)
            {
                ComboCompleted(this, success);
            }
        }

        private void ConfirmActivity()
        {
            if (ingameCycleController != null)
            {
                ingameCycleController.ConfirmActivityFor(GetConfirmTime());
            }
        }

        /// <summary>
        /// Default of 0.1 seconds; subclasses override it to keep the cycle active longer.
        /// </summary>
        protected virtual float GetConfirmTime()
        {
            return 0.1f;
        }
    }
}
