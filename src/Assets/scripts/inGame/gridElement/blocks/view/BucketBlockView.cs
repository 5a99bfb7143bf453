/*
 * Shows a bucket block's countdown through an animator and a row of ray objects. Each data change
 * pushes MovesToDrop to the animator, fires the damage trigger and may play a sound chosen by that
 * value. Update re-applies the ray pattern every frame. Animator state behaviours call
 * FixRayEnabled and OnSelectorState from outside.
 */
using Assets.Modules.utils.singletone;
using Assets.modules.Sounds;
using Assets.scripts.inGame.gridElement.blocks.behaviour;
using UnityEngine;

namespace Assets.scripts.inGame.gridElement.blocks.view

{
    public class BucketBlockView : BlockView
    {
        [SerializeField]
        private GameObject[] rays;

        /// <summary>
        /// Indexed by MovesToDrop; an out-of-range value or an empty entry plays nothing.
        /// </summary>
        [SerializeField]
        private string[] soundsToDrop;
        
        private BucketBlock bucketBlock;

        /// <summary>
        /// The explicit cast throws for a block that is not a BucketBlock.
        /// </summary>
        public override void setModel(Block block)
        {
            if (block != null)
            {
                bucketBlock = (BucketBlock)block;
            }

            base.setModel(block);
            if (animator != null)
            {
                animator.enabled = true;
                animator.SetInteger("movesToDrop", bucketBlock.MovesToDrop);
            }
        }

        protected override void OnBlockDataChanged(Block sender)
        {
            base.OnBlockDataChanged(sender);
            if (animator != null)
            {
                animator.enabled = true;
                animator.SetInteger("movesToDrop", bucketBlock.MovesToDrop);
                animator.SetTrigger("damage");
                if (bucketBlock.MovesToDrop >= 0 && bucketBlock.MovesToDrop < soundsToDrop.Length && !string.IsNullOrEmpty(soundsToDrop[bucketBlock.MovesToDrop]))
                {
                    Singleton<AudioManager>.Instance.SoundController.Play(soundsToDrop[bucketBlock.MovesToDrop], transform.position);    
                }
            }
        }

        /// <summary>
        /// Re-applies the ray pattern on every frame once rays are assigned.
        /// </summary>
        private void Update()
        {
            if (rays == null || rays.Length == 0)
            {
                return;
            }
            FixRayEnabled();
        }

        /// <summary>
        /// Turns on the first 5 - MovesToDrop rays and turns off the rest. For example, MovesToDrop
        /// 3 turns on rays 0 and 1. The first loop stops at rays.Length, so only assigned rays
        /// are turned on.
        /// </summary>
        public void FixRayEnabled()
        {
            for (var i = 0 ; i < 5 - bucketBlock.MovesToDrop && i < rays.Length ; i++)
            {
                if (rays[i] == null)
                {
                    continue;
                }
                rays[i].SetActive(true);
            }

            for (var i = 5 - bucketBlock.MovesToDrop; i < rays.Length ; i++)
            {
                if ((rays[i] == null))
                {
                    continue;
                }
                rays[i].SetActive(false);
            }
        }

        /// <summary>
        /// Passes the call to the model; BucketViewSelector calls this when its animator state is
        /// entered.
        /// </summary>
        public void OnSelectorState()
        {
            bucketBlock.OnSelectorState();
        }
    }
}
