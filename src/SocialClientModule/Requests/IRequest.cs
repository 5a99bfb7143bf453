/*
 * Request contract with a settable object id; completion is raised as an event carrying T.
 */
using System;

namespace SocialClientModule.Requests
{
  public interface IRequest<T>
  {
    string ObjectId { get; set; }
    event Action<T> RequestComplete;
  }
}
