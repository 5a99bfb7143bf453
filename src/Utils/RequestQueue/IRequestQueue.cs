/*
 * Contracts for a request queue: services process requests and expose a busy flag and an idle
 * event, and requests raise a processed event carrying an IRequest.
 */
using System;

namespace Utils.RequestQueue
{
  public interface IService
  {
    void ProccessRequest(IRequest request);
    bool IsBusy { get; }
    event Action IdleEventHandler;
  }

  public interface IRequestQueue
  {
    void AddRequest(IRequest request);
  }

  public interface IRequest
  {
    void OnProcessed();
    event Action<IRequest> HasBeenProcessedEventHandler;
  }
}
