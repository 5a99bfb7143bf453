using System;
using Assets.modules.utils.Json;

namespace Assets.modules.ServerApi
{
    /// <summary>
    /// Decides the merge direction from the login answer that asked for a merge.
    /// </summary>
    public interface IMergeDirectionProvider
    {
        void GetDirection(JSONNode loginAnswer, Action<MergeDirection> callback);
    }
}
