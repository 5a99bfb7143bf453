using System.Collections.Generic;
using SocialClientModule.Helpers;
using SocialClientModule.Models;

namespace SocialClientModule.Requests
{
	/// <summary>
	/// Request за право в приложении спамить друзьям запросы
	/// </summary>
	public class FacebookInviteRequest : AppRequest
    {
		#region Constructors

		public FacebookInviteRequest(RequestModel requestDataModel): base(requestDataModel)
		{
		}

		#endregion

		#region Public Methods

        /// <summary>
        /// Requires a non-null model with a non-empty message.
        /// </summary>
        public override bool VerifyRequestModel(RequestModel requestModel)
        {
            return requestModel != null && !string.IsNullOrEmpty(requestModel.Message);
        }

        public override void Post(Dictionary<string, string> parameters = null)
		{
			// An unverified request still fires OnPostAction with null so callers get a failed
			// result.
			if(IsRequestVerified)
                FacebookSdkHelper.SendAppRequest(AppRequestModel, OnPostAction);
			else
				OnPostAction(null);
		}

		#endregion
	}
}
