/*
 * Holds a social user of type T, refreshable from a T, an id or a dictionary.
 */
using System.Collections.Generic;

namespace SocialClientModule
{
  public interface IUserController<T>
  {
    T User { get; }

    void UpdateUserData(T socialNetworkUser);

    void UpdateUserData(string userId = "");

    void UpdateUserData(Dictionary<string, object> userDataDictionary);
  }
}
