/*
 * Loads game-progress data for the player's in-app friends from a server API and matches it back
 * to social user objects. LoadFriends reschedules itself every 0.1 seconds until the social
 * service is logged in, not loading friends, and has an in-app friend list; it then builds an
 * id-to-user map and requests per-friend results. Both server queries, per-friend results and a
 * per-level top, send the friend ids and keep only answers whose uid is a known friend. Each one
 * then caches its outcome and raises an event with a success flag. Each query allows one request
 * at a time and reports failure for a call made while one runs or before friends are known.
 */
using System;
using System.Collections.Generic;
using Assets.Modules.utils;
using Assets.Modules.utils.singletone;
using Assets.modules.ServerApi;
using Assets.modules.utils.Json;
using UnityEngine;

namespace SocialClientModule
{
    /// <summary>
    /// One friend's progress entry; level comes from the server's rank field, and user is attached
    /// only after the uid is matched against the friend map.
    /// </summary>
    public class UserResult
    {
        public int level;
        public string uid;
        public bool isStuck;
        public ISocialUser user;

        /// <summary>
        /// int.Parse and bool.Parse throw on values that don't parse; the callers catch each entry
        /// separately, so one bad entry drops only itself.
        /// </summary>
        public static UserResult FromJSON(JSONClass c)
        {
            return new UserResult()
            {
                level = int.Parse(c["rank"]),
                uid = c["uid"],
                isStuck = bool.Parse(c["isStuck"])
            };
        }
    }

    public class UserProgressController : MonoBehaviour
    {
        IPlayerProgressProviderServerApi _serverApi;
        ISocialNetworkService _social;

        public List<UserResult> cachedUserResults { get; private set; }

        /// <summary>
        /// Set once the in-app friend list has been read; both load methods refuse to run before
        /// it.
        /// </summary>
        bool _friendsLoaded;

        List<ISocialUser> _friends;

        /// <summary>
        /// Friend id to user, rebuilt from _friends by FillUserMap and used to match server answers
        /// back to users; a repeated id keeps the later user.
        /// </summary>
        Dictionary<string, ISocialUser> _userMap;

        /// <summary>
        /// Cached tops keyed by level name, then by limit.
        /// </summary>
        Dictionary<string, Dictionary<int, List<UserLevelResult>>> cachedUserTops;
        
        /// <summary>
        /// Returns null when that level and limit pair was never loaded.
        /// </summary>
        public List<UserLevelResult> GetCachedUserTop(string levelName, int limit)
        {
            if (cachedUserTops == null || (!cachedUserTops.ContainsKey(levelName)) ||
                (!cachedUserTops[levelName].ContainsKey(limit)))
                return null;
            
            return cachedUserTops[levelName][limit];
        }

        public void ClearCaches()
        {
            if (cachedUserResults != null)
            {
                cachedUserResults.Clear();
            }

            if (cachedUserTops != null)
            {
                cachedUserTops.Clear();
            }

            if (_friends != null)
            {
                _friends.Clear();
            }

            if (_userMap != null)
            {
                _userMap.Clear();
            }
        }

        /// <summary>
        /// Resolves both services through ComponentProvider, clears earlier caches and starts the
        /// friend polling loop; Start also calls LoadFriends.
        /// </summary>
        public void Init()
        {
            _social = (ISocialNetworkService) ComponentProvider.GetProviderComponent(typeof(ISocialNetworkService));

            var sApi = (IServerApiManager) ComponentProvider.GetProviderComponent(typeof(IServerApiManager));
            _serverApi = (IPlayerProgressProviderServerApi) sApi.GetServerApi(typeof(IPlayerProgressProviderServerApi));

            ClearCaches();

            LoadFriends();
        }

        void Start()
        {
            LoadFriends();
        }

        void FillUserMap()
        {
            _userMap = new Dictionary<string, ISocialUser>();

            foreach (var user in _friends)
            {
                _userMap[user.Id] = user;
            }
        }

        /// <summary>
        /// Resolves the services on first use and returns with no retry if either provider is
        /// missing. Otherwise it reschedules itself after 0.1 s through
        /// CoroutineRunner.ImmortalInstance while the user isn't logged in or friends are still
        /// loading. It proceeds only once the in-app list is also cached.
        /// </summary>
        void LoadFriends()
        {
            if (_social == null)
            {
                _social =
                    (ISocialNetworkService) ComponentProvider.GetProviderComponent(typeof(ISocialNetworkService));
                if (_social == null)
                    return;

                var sApi = (IServerApiManager) ComponentProvider.GetProviderComponent(typeof(IServerApiManager));
                if (sApi == null)
                    return;

                _serverApi = (IPlayerProgressProviderServerApi) sApi.GetServerApi(typeof(IPlayerProgressProviderServerApi));
            }

            if (!_social.IsLogIn || _social.IsLoadingFriends)
            {
                var runner = CoroutineRunner.ImmortalInstance;
                runner.DelayedCall(LoadFriends, 0.1f, true);
                return;
            }

            // GetCachedFriends returns null until this type is cached, which is the last wait
            // condition.
            _friends = _social.GetCachedFriends(FriendsType.INAPP_FRIENDS);

            if (_friends == null)
            {
                var runner = CoroutineRunner.ImmortalInstance;
                runner.DelayedCall(LoadFriends, 0.1f, true);
                return;
            }

            _friendsLoaded = true;

            FillUserMap();

            LoadUsersResults();
        }

        bool _userResultsLoading;
        bool _usersTopLoading;

        public event Action<bool, List<UserResult>> UserResultsLoaded;
        public event Action<bool, List<UserLevelResult>> UserTopsLoaded;

        /// <summary>
        /// Raises a failure event instead of queueing when a request is already running or friends
        /// aren't loaded; otherwise sends all friend ids in one call.
        /// </summary>
        public void LoadUsersResults()
        {
            if (_userResultsLoading)
            {
                if (UserResultsLoaded != null)
                {
                    UserResultsLoaded(false, null);
                }

                return;
            }

            if (!_friendsLoaded)
            {
                if (UserResultsLoaded != null)
                {
                    UserResultsLoaded(false, null);
                }

                return;
            }

            _userResultsLoading = true;

            var ids = GetFriendsIds();

            _serverApi.LoadPlayerProgress(ids, OnPlayerProgressLoadingSuccess, OnPlayerProgressLoadingFailed);
        }

        List<string> GetFriendsIds()
        {
            var res = new List<string>();

            for (int i = 0; i < _friends.Count; i++)
            {
                res.Add(_friends[i].Id);
            }

            return res;
        }

        /// <summary>
        /// Keeps only entries that parse and whose uid belongs to a friend, attaching the user
        /// object; for example, an answer for uids a and z with friends a and b yields one result,
        /// for a. The flag is cleared and the cache replaced before the event, so a listener can
        /// start another request.
        /// </summary>
        void OnPlayerProgressLoadingSuccess(JSONNode answer)
        {
            var rawResults = answer.Childs;
            var res = new List<UserResult>();

            foreach (var e in rawResults)
            {
                try
                {
                    var r = UserResult.FromJSON((JSONClass) e);

                    if (_userMap.ContainsKey(r.uid))
                    {
                        r.user = _userMap[r.uid];
                        res.Add(r);
                    }
                }
                catch (Exception ex)
                {
                    DebugConsole.Log("Exception " + ex + " on parsing " + e);
                }
            }

            _userResultsLoading = false;

            cachedUserResults = res;
            
            if (UserResultsLoaded != null)
            {
                UserResultsLoaded(true, res);
            }
        }

        void OnPlayerProgressLoadingFailed(ServerApiError error)
        {
            // Cleared so the next call can run; failure is reported with a null list and
            // cachedUserResults keeps its previous contents.
            _userResultsLoading = false;

            if (UserResultsLoaded != null)
            {
                UserResultsLoaded(false, null);
            }
        }

        /// <summary>
        /// Same guards as LoadUsersResults. The level name and limit are stored in fields because
        /// the success callback receives only the JSON answer and needs them as cache keys.
        /// </summary>
        public void LoadUsersTop(string levelName, int limit)
        {
            if (_usersTopLoading)
            {
                if (UserTopsLoaded != null)
                {
                    UserTopsLoaded(false, null);
                }

                return;
            }

            if (!_friendsLoaded)
            {
                if (UserTopsLoaded != null)
                {
                    UserTopsLoaded(false, null);
                }

                return;
            }

            _usersTopLoading = true;
            userTopLoadingLevelName = levelName;
            userTopLoadingLimit = limit;

            var ids = GetFriendsIds();

            _serverApi.LoadPlayerTopOnLevel(ids, levelName, limit, LoadUsersTopSuccess, LoadUsersTopFailed);
        }

        string userTopLoadingLevelName;
        int userTopLoadingLimit;

        /// <summary>
        /// Filters entries as OnPlayerProgressLoadingSuccess does, then stores the list under the
        /// level and limit saved by LoadUsersTop, creating the nested dictionaries as needed, and
        /// raises UserTopsLoaded.
        /// </summary>
        void LoadUsersTopSuccess(JSONNode answer)
        {
            _usersTopLoading = false;
            var rawResults = answer.Childs;
            var res = new List<UserLevelResult>();

            foreach (var e in rawResults)
            {
                try
                {
                    var r = UserLevelResult.FromJSON((JSONClass) e);

                    if (_userMap.ContainsKey(r.uid))
                    {
                        r.user = _userMap[r.uid];

                        res.Add(r);
                    }
                }
                catch (Exception ex)
                {
                    DebugConsole.Log("Exception " + ex + " on parsing UserLevelResult from " + e);
                }
            }

            _usersTopLoading = false;

            if (cachedUserTops == null)
                cachedUserTops = new Dictionary<string, Dictionary<int, List<UserLevelResult>>>();

            if (!cachedUserTops.ContainsKey(userTopLoadingLevelName))
                cachedUserTops[userTopLoadingLevelName] = new Dictionary<int, List<UserLevelResult>>();

            if (!cachedUserTops[userTopLoadingLevelName].ContainsKey(userTopLoadingLimit))
                cachedUserTops[userTopLoadingLevelName] = new Dictionary<int, List<UserLevelResult>>();

            cachedUserTops[userTopLoadingLevelName][userTopLoadingLimit] = res;

            if (UserTopsLoaded != null)
            {
                UserTopsLoaded(true, res);
            }
        }

        void LoadUsersTopFailed(ServerApiError error)
        {
            // Cleared so the next call can run; cachedUserTops is left unchanged and failure is
            // reported with a null list.
            _usersTopLoading = false;

            if (UserTopsLoaded != null)
            {
                UserTopsLoaded(false, null);
            }
        }
        
    }
}
