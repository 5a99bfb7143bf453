using System;
using System.Collections.Generic;

namespace Assets.Scripts.SocialClientModule.Interfaces
{
    /// <summary>
    /// One Graph API object: read, posted or deleted by its id. T is the parsed result; a null
    /// result in the events means failure.
    /// </summary>
    public interface IFacebookGraphNode<T>
    {
        string ObjectId { get; set; }

        event Action<T> PostActionCompleted;
        event Action<T> GetActionCompleted;
        event Action<bool> DeleteActionCompleted;

        bool Parse(T dataSource);

        void Get(Dictionary<string, string> parameters = null);

        void Post(Dictionary<string, string> parameters = null);

        void Delete();
    }
}
