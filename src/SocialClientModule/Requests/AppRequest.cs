/*
 * Sends a Facebook app request described by a RequestModel and reads the reply. Setting
 * AppRequestModel runs VerifyRequestModel. Post sends only a verified model: to the listed users
 * when UsersList has entries, otherwise in filtered form. Both routes return the reply to
 * OnPostAction. OnPostAction parses the reply into the request id and target users, raises
 * RequestComplete with this node or null, and then hands the result to the base handler.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using SocialClientModule.Helpers;
using SocialClientModule.Models;

namespace SocialClientModule.Requests
{
    public class AppRequest : FacebookGraphNode, IRequestVerification<SocialClientModule.Models.RequestModel>, IRequest<FacebookGraphNode>
    {
        #region Events

        public event Action<FacebookGraphNode> RequestComplete;

        #endregion

        /// <summary>
        /// The id argument is not used. AppRequestModel stays null and IsRequestVerified stays
        /// false, so Post on such an instance reports failure straight away.
        /// </summary>
        public AppRequest(string id = "")
        {
            ObjectId = string.Empty;
            RequestTargets = new List<FacebookUser>();
        }

        public AppRequest(RequestModel requestModel)
        {
            // A null model gives an empty ObjectId. The setter then ignores the null model, so the
            // request stays unverified.
            ObjectId = requestModel == null || string.IsNullOrEmpty(requestModel.ObjectId) 
                ? string.Empty 
                : requestModel.ObjectId;
            AppRequestModel = requestModel;
            RequestTargets = new List<FacebookUser>();
        }

		protected void OnRequestComplete(FacebookGraphNode request)
        {
            if (RequestComplete != null) RequestComplete(request);
        }

		protected override void OnPostAction(Dictionary<string, object> fbResult)
		{
			// A null reply makes Parse throw internally and return false. RequestComplete then
			// receives null, and the id patch below is skipped.
			bool parsed = Parse(fbResult);
			OnRequestComplete(parsed ? this : null);
			// An app request answers with "request" and "to" but no "id": the request id that Parse
			// took is the id by which the base handler tells a sent request from a failed one.
			if (parsed && fbResult.ContainsKey("request") && fbResult.ContainsKey("to") && !fbResult.ContainsKey("id"))
			{
				fbResult["id"] = ObjectId;
			}
            base.OnPostAction(fbResult);
        }

		private void Get(Dictionary<string, string> parameters = null)
		{
		}

		#region Public Properties

		public List<FacebookUser> RequestTargets { get; protected set; }

		public RequestModel AppRequestModel
		{
			get
			{
				return _appRequestModel;
			}
			protected set
			{
				if (value == null) return;
				_appRequestModel = value;
				IsRequestVerified = VerifyRequestModel(_appRequestModel);
			}
		}

		public bool IsRequestVerified { get; protected set; }

		#endregion

		public virtual bool VerifyRequestModel(RequestModel requestModel)
		{
		    // Needs a non-empty message and a non-null model ObjectId. A model whose ObjectId was
		    // never set is rejected here, while FacebookInviteRequest drops that check.
		    return requestModel != null  && !string.IsNullOrEmpty(requestModel.Message)
		           && requestModel.ObjectId != null;
		}

		public override bool Parse(Dictionary<string, object> dataSource)
		{
			try
			{
			    // A reply lacking "request" or "to" still counts as parsed and leaves ObjectId and
			    // RequestTargets unchanged.
			    if (!dataSource.ContainsKey("request") || !dataSource.ContainsKey("to")) return true;
                var request = (string)dataSource["request"];
			    var target = dataSource["to"];

			    // If "to" is not a collection, the targets keep their old value but ObjectId is
			    // still taken from "request".
			    if (target is ICollection)
			    {
			        ICollection dataCollection = target as ICollection;
			        var targetsList = new List<FacebookUser>();
                    foreach (var user in dataCollection)
                    {
		                // Entries that aren't strings become users with a null Id, because the
		                // ObjectId setter ignores null.
		                targetsList.Add(new FacebookUser(user as string));
			        }
			        RequestTargets = targetsList;
			    }
                ObjectId = request;
            }
			catch (Exception)
			{
				OnDataParsingFailed();
				return false;
			}

			return true;
		}

		#region Public Methods

		public override void Post(Dictionary<string, string> parameters = null)
		{
			if (!IsRequestVerified)
			{
				// Calls the base handler directly, so RequestComplete is not raised for an
				// unverified model.
				base.OnPostAction(null);
				return;
			}

            // Three ids in UsersList go to the direct send. A null or empty list sends through the
            // filter in the model.
            if (AppRequestModel.UsersList != null && AppRequestModel.UsersList.Count > 0)
                FacebookSdkHelper.SendAppRequestToUsers(AppRequestModel, OnPostAction);
            else
                FacebookSdkHelper.SendAppRequestToFilteringUsers(AppRequestModel, OnPostAction);
		}

		#endregion

		#region Private Fields

		protected RequestModel _appRequestModel;

        #endregion
    }
}
