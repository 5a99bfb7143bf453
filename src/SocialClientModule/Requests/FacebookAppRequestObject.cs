/*
 * Holds one received app request. Parse reads the id, application, recipient, sender, message,
 * creation time and optional data from a response dictionary. OnGetAction runs Parse on fetched
 * data, raises RequestComplete with this object or null, then passes the data to the base handler.
 * The constructor fills every member with an empty value, so the properties are non-null before
 * any parse.
 */
using System.Collections.Generic;

namespace SocialClientModule.Requests
{
    public class FacebookAppRequestObject : FacebookGraphNode, IRequest<FacebookGraphNode>
    {
        public event System.Action<FacebookGraphNode> RequestComplete;

		#region Constructors

		public FacebookAppRequestObject()
        {
            ApplicationInfo = new Assets.Scripts.SocialClientModule.Models.FacebookAppInfo();
            TargetUser = new FacebookUser();
            FromUser = new FacebookUser();
            Message = string.Empty;
            CreatedTime = string.Empty;
            Data = string.Empty;
            ObjectId = string.Empty;
        }

		#endregion

		#region Private Methods

		private void Post(Dictionary<string, string> parameters = null)
        {
        }

        protected override void OnGetAction(Dictionary<string, object> fbResult)
        {
            // A failed parse still reaches the base handler; only the event argument becomes null.
            OnRequestComplete(Parse(fbResult) ? this : null);
            base.OnGetAction(fbResult);
        }

        private void OnRequestComplete(FacebookGraphNode requestObject)
        {
            if (RequestComplete != null) RequestComplete(requestObject);
        }

        #endregion

        public override bool Parse(Dictionary<string, object> dataSource)
        {
            try
            {
                // "id", "message" and "created_time" are required. A missing key throws
                // KeyNotFoundException, which is caught and returns false. Members assigned before
                // the failure keep their new values. For example, a reply with "id" but no
                // "message" updates ObjectId and the nested objects yet returns false.
                ObjectId = (string)dataSource["id"];
                ApplicationInfo.Parse(Assets.Scripts.SocialClientModule.Helpers.DataConverter.TryParse<Dictionary<string, object>>(
                                                       dataSource, "application"));
                TargetUser.Parse(Assets.Scripts.SocialClientModule.Helpers.DataConverter.TryParse<Dictionary<string, object>>(
                                                       dataSource, "to"));
                FromUser.Parse(Assets.Scripts.SocialClientModule.Helpers.DataConverter.TryParse<Dictionary<string, object>>(
                                                       dataSource, "from"));

                // A message that isn't a string becomes null here instead of throwing.
                Message = dataSource["message"] as string;
                CreatedTime = dataSource["created_time"] as string;
                object dataObj;
                // "data" is optional and defaults to empty. A value that isn't a string throws and
                // fails the parse.
                Data = dataSource.TryGetValue("data", out dataObj) ? (string)dataObj : string.Empty;
            }
            catch (System.Exception)
            {
                return false;
            }

            return true;
        }

        #region Public properties

        public Assets.Scripts.SocialClientModule.Models.FacebookAppInfo ApplicationInfo { get; private set; }

        public FacebookUser TargetUser { get; private set; }

        public FacebookUser FromUser { get; private set; }

        public string Message { get; private set; }

        public string CreatedTime { get; private set; }

        public string Data { get; private set; }
		#endregion
	}
}
