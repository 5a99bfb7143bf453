using System;

namespace Assets.modules.ServerApi
{
    public interface IServerApiManager
    {
        /// <summary>
        /// The registered API that is a T (class or interface), or null.
        /// </summary>
        IServerApi GetServerApi(Type T);
    }
}
