/*
 * Base for the parts of a composite popup: subclasses implement Init and call SendInitializedEvent
 * when ready, which raises PartInitialized with the part so the owning popup can count it.
 */
using System;
using UnityEngine;

namespace Assets.Modules.PopupManager
{
    public abstract class CompositePopupPart : MonoBehaviour
    {
        public event Action<CompositePopupPart> PartInitialized;

        protected void SendInitializedEvent()
        {
            if (this.PartInitialized != null)
            {
                this.PartInitialized(this);
            }
        }

        public abstract void Init(object initParams = null);
    }
}
