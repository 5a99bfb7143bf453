using System.Collections.Generic;

namespace Utils.RequestQueue
{
    /// <summary>
    /// Hands requests to the service one at a time, in the order they were added; the next one goes
    /// out when the service reports idle.
    /// </summary>
    public class BaseRequestQueue : IRequestQueue
    {
        private readonly IService service;
        private readonly Queue<IRequest> requests = new Queue<IRequest>();

        public BaseRequestQueue(IService service)
        {
            this.service = service;
            service.IdleEventHandler += ProcessNext;
        }

        public void AddRequest(IRequest request)
        {
            requests.Enqueue(request);
            ProcessNext();
        }

        private void ProcessNext()
        {
            if (service.IsBusy || requests.Count == 0)
                return;
            service.ProccessRequest(requests.Dequeue());
        }
    }
}
