/*
 * Shows a magic candy block and plays its pre-destroy sequence. When the model raises
 * PreDestroyStarted, the view fires its explosions, moves itself to layer 0 and starts the
 * PreDestroy animation. ApplyDamage and DestroyBlock pass through to the model's delayed damage
 * and forced destruction.
 */
using UnityEngine;


namespace Assets.scripts.inGame.gridElement.blocks.view
{
    public class MagicCandyBlockView : BlockView
    {
        private MagicCandyBlock magicCandyBlock;

        /// <summary>
        /// The cast throws for a block that is not a MagicCandyBlock, and it runs before
        /// base.setModel.
        /// </summary>
        public override void setModel(Block block)
        {
            magicCandyBlock = (MagicCandyBlock)block;
            base.setModel(block);        
        }
        
        /// <summary>
        /// magicCandyBlock is dereferenced here, so it must be set before this runs.
        /// </summary>
        protected override void subscribeOnModelEvents()
        {
            base.subscribeOnModelEvents();
            magicCandyBlock.PreDestroyStarted += OnPreDestroyStarted;
        }
        
        protected override void unsubscribeOnModelEvents()
        {
            if (magicCandyBlock != null)
            {
                magicCandyBlock.PreDestroyStarted -= OnPreDestroyStarted;
            }
            base.unsubscribeOnModelEvents();
        }
        
        protected override void OnDisable()
        {
            magicCandyBlock = null;
            base.OnDisable();
        }

        protected virtual void OnPreDestroyStarted(MagicCandyBlock b)
        {
            
            if(UseExplosionsOnDeath)
                createBlockExplosionViews().ForEach(expl => 
                {
                    expl.Explode();
                });
            // The flag is cleared so the explosions fire only once, even if the event repeats.
            UseExplosionsOnDeath = false; 

            if (animator != null)
            {
                GameObjectUtils.MoveToLayer(transform, 0);
                animator.enabled = true;
                animator.SetTrigger("PreDestroy");
            }
        }

        public virtual void ApplyDamage()
        {
            magicCandyBlock.ApplyDelayedDamage();
        }
        
        public void DestroyBlock()
        {
            magicCandyBlock.DestroySelfForced(false);
        }
    }
}
