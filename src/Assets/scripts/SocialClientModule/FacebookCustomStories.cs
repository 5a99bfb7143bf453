/*
 * Posts a story to the current user's feed. The graph path is built from the application namespace
 * and the action type that the constructor stores, and the reply goes to the base post handler.
 */
using System.Collections.Generic;
using SocialClientModule;
using SocialClientModule.Helpers;

namespace Assets.Scripts.SocialClientModule
{
    public class FacebookCustomStories : FacebookGraphNode
    {
        public FacebookCustomStories(string appNamespace, string actionType)
        {
            ActionType = actionType;
            ApplicationNamespace = appNamespace;
        }

        public string ActionType { get; private set; }

        public string ApplicationNamespace { get; private set; }

        public override void Post(Dictionary<string, string> parameters = null)
        {
            // With namespace "ns" and action type "win", the path is "me/ns:win".
            string storyAction = "me/" + ApplicationNamespace + ":" + ActionType;
            FacebookSdkHelper.PostFacebookApiObject(storyAction, OnPostAction, parameters);
        }
    }
}
