/*
 * Registry from each server API's concrete type to its instance, filled by subclasses through
 * RegistrateServerApi and queried by interface or base type.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

namespace Assets.modules.ServerApi
{
    public class BaseServerApiManager : IServerApiManager
    {
        protected Dictionary<Type, IServerApi> serverApis;

        protected BaseServerApiManager()
        {
            serverApis = new Dictionary<Type, IServerApi>();
        }

        public IServerApi GetServerApi(Type T)
        {
            foreach (var serverApi in serverApis)
            {
                // Matches any registered type assignable to T, so asking for an interface returns
                // an implementation; when none matches, a warning is logged and null is returned.
                if (T.IsAssignableFrom(serverApi.Key))
                {
                    return serverApi.Value;
                }
            }

            Debug.LogWarning(string.Format("can not find {0} server api", T.Name));

            return null;
        }

        protected void RegistrateServerApi(IServerApi serverApi)
        {
            // Keyed by runtime type, so registering a second instance of the same class throws
            // ArgumentException.
            serverApis.Add(serverApi.GetType(), serverApi);
        }
    }
}
