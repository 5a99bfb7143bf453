/*
 * Component that forwards each request to a BaseRequestQueue, built on first use around the
 * IService found on iServiceGameObject.
 */
using UnityEngine;

namespace Utils.RequestQueue
{
    public class BaseRequestQueueMonoBehaviour : MonoBehaviour, IRequestQueue
    {
        public GameObject iServiceGameObject;

        private IService _service;
        private IService service
        {
            get
            {
                // The service is looked up only when the queue delegate is first built, on the
                // first AddRequest.
                if (_service == null)
                    _service = iServiceGameObject.GetComponent(typeof(IService)) as IService;
                return _service;
            }
        }

        private IRequestQueue _requestQueueDelegate;
        private IRequestQueue requestQueueDelegate
        {
            get
            {
                if (_requestQueueDelegate == null)
                    _requestQueueDelegate = new BaseRequestQueue(service);
                return _requestQueueDelegate;
            }
        }

        public void AddRequest(IRequest request)
        {
            requestQueueDelegate.AddRequest(request);
        }
    }
}
