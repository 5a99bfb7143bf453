/*
 * Fetches user records for a list of ids in consecutive batches, working on the instance returned
 * by Clone. StartLoading resets the progress counter, and LoadMore requests the ids from _loaded
 * up to _currentEnd. When UsersGetInfoFinished fires, the users are stored in slots starting at
 * the batch start, _loaded jumps to the batch end, and the next batch is requested. Once all ids
 * are covered, UserInfoLoaded gets the filled slots as a list. A request failure raises
 * UserInfoLoadingFailed and no further batch is sent.
 */
using System;
using System.Collections.Generic;

namespace SocialClientModule 
{
    public class UserInfoLoader
    {
        private const int MAX_USERS_PER_REQUEST = 100;
        public event Action<List<ISocialUser> > UserInfoLoaded;
        public event Action<string> UserInfoLoadingFailed;

        private BaseSocialAPI _api;
        private string[] _ids;
        private int _loaded;
        private int _currentEnd;
        private ISocialUser[] _result;
        private int _maxUsersPerRequest;

        /// <summary>
        /// maxUsersPerRequest must be positive for the batches to advance.
        /// </summary>
        public UserInfoLoader(BaseSocialAPI api, List<string> ids, int maxUsersPerRequest = MAX_USERS_PER_REQUEST)
        {
            _api = api.Clone();

            _ids = ids.ToArray();
            _loaded = 0;
            _result = new ISocialUser[_ids.Length];
            _maxUsersPerRequest = maxUsersPerRequest;
        }

        public void StartLoading()
        {
            _loaded = 0;
            LoadMore();
        }

        private void LoadMore()
        {
            DebugConsole.Log("User info loading, _loaded = " + Convert.ToString(_loaded) +
                " _currentEnd = " + Convert.ToString(_currentEnd));
            if (_loaded == _ids.Length) //All loaded, make final call
            {
                List<ISocialUser> result = new List<ISocialUser>();
                for (int i = 0; i < _result.Length; i++)
                    if (_result[i] != null)
                        result.Add(_result[i]);
                
                UserInfoLoaded(new List<ISocialUser>(result));
                return;
            }

            _api.UsersGetInfoFinished += OnUsersGetInfoFinished;
            _api.APIRequestFailed += OnAPIRequestFailed;

            // For example, 250 ids with a batch size of 100 give the ranges 0 to 100, 100 to 200
            // and 200 to 250.
            _currentEnd = Math.Min(_loaded + _maxUsersPerRequest, _ids.Length);

            string[] currentIDs = new string[_currentEnd - _loaded];
            Array.Copy(_ids, _loaded, currentIDs, 0, currentIDs.Length);

            _api.UsersGetInfo(new List<string>(currentIDs));
        }

        private void OnAPIRequestFailed(string method, string message)
        {
            _api.UsersGetInfoFinished -= OnUsersGetInfoFinished;
            _api.APIRequestFailed -= OnAPIRequestFailed;

            UserInfoLoadingFailed(message);
        }

        private void OnUsersGetInfoFinished(List<ISocialUser> users)
        {
            _api.UsersGetInfoFinished -= OnUsersGetInfoFinished;
            _api.APIRequestFailed -= OnAPIRequestFailed;

            // Users are placed in arrival order and are not matched to ids. If fewer come back
            // than were requested, the remaining slots stay null and are left out of the final
            // list.
            var id = _loaded;
            foreach (var user in users)
            {
                // Extra users throw from inside the API's event callback, after both handlers have
                // already been removed.
                if (id >= _currentEnd)
                    throw new Exception("Received more users from API than requested");
                _result[id++] = user;
            }
            _loaded = _currentEnd;

            LoadMore();
        }


    }
}
