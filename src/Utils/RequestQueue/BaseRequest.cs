/*
 * A request that notifies subscribers through HasBeenProcessedEventHandler when OnProcessed is
 * called, and does nothing when there are none.
 */
using System;

namespace Utils.RequestQueue
{
    public class BaseRequest : IRequest
    {
        public event Action<IRequest> HasBeenProcessedEventHandler;

        public void OnProcessed()
        {
            if (HasBeenProcessedEventHandler != null)
                HasBeenProcessedEventHandler(this);
        }
    }
}
