/*
 * A filler whose idles are always available: Init hands a copy of the whole array to the container
 * once, with nothing to remove, and this class never removes them.
 */
using System.Collections.Generic;
using DS = PixelCrushers.DialogueSystem;

namespace Lobby
{

    public sealed class SimpleIdleContainerFiller : IdleContainerFiller
    {
        public IdleItem[] idles;
        public override IdleItem[] IdleItems
        {
            get
            {
                return idles;
            }
        }

        public override void Init(DynamicIdleContainer idleContainer)
        {
            base.Init(idleContainer);

            idleContainer.UpdateIdleContainer(
                    new List<IdleItem>(idles),
                    null
                );
        }
    }
}
