/*
 * Base for objects in the Facebook Graph API, each identified by ObjectId. Get, Post and Delete go
 * through FacebookSdkHelper and return through the protected On...Action handlers, which update
 * state and raise the matching events. Subclasses override these handlers or Parse to read the
 * payload. Get responses also feed ParsePaging, which stores the next and previous page URLs; Next
 * and Previous then request those URLs as if they were object ids.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.SocialClientModule.Interfaces;
using SocialClientModule.Helpers;
using SocialClientModule.Interfaces;

namespace SocialClientModule
{
    public class FacebookGraphNode : IFacebookGraphNode<Dictionary<string, object>>, IPaging<string>
    {
        #region Privates and protecteds

        /// <summary>
        /// An empty id sends no request, so no completion event follows. At the ends of a list,
        /// Next and Previous therefore do nothing.
        /// </summary>
        protected void GetFacebookObjectData(string objectId, Dictionary<string, string> parameters = null)
        {
            if (String.IsNullOrEmpty(objectId)) return;

            FacebookSdkHelper.GetFacebookApiData(objectId, OnGetAction, parameters);
        }

        /// <summary>
        /// A null response, or a missing or non-object "paging" entry, clears both page links, so a
        /// node never keeps links from an earlier page.
        /// </summary>
        protected virtual void ParsePaging(Dictionary<string, object> dataSource)
        {
            if (dataSource == null)
            {
                NextPage = String.Empty;
                PreviousPage = String.Empty;
                return;
            }
            object paging;
            // "next" and "previous" are read from inside the paging object.
            if (dataSource.TryGetValue("paging", out paging) && paging is Dictionary<string, object>)
            {
                var pagingData = (Dictionary<string, object>) paging;
                object nextData;
                NextPage = pagingData.TryGetValue("next", out nextData) ? (string) nextData : String.Empty;
                object previousData;
                PreviousPage = pagingData.TryGetValue("previous", out previousData) ? (string)previousData : String.Empty;
            }
            else
            {
                NextPage = String.Empty;
                PreviousPage = String.Empty;
            }
        }

        protected virtual void OnPostAction(Dictionary<string, object> fbResult)
        {
            // A response without an "id" is reported as null and empties ObjectId, while a null
            // response leaves ObjectId unchanged. On success ObjectId becomes the new object's id,
            // so later calls act on that object and not on the one posted to.
            var resultData = fbResult;
            if (fbResult != null)
            {
                object postId;
                ObjectId = fbResult.TryGetValue("id", out postId) ? (string) postId : String.Empty;
                if (String.IsNullOrEmpty(ObjectId))
                    resultData = null;
            }

            if (PostActionCompleted != null)
                PostActionCompleted(resultData);
        }

        protected virtual void OnGetAction(Dictionary<string, object> fbResult)
        {
            // Paging is parsed before the event is raised, so handlers already see NextPage and
            // PreviousPage for this response.
            ParsePaging(fbResult);

            if (GetActionCompleted != null)
                GetActionCompleted(fbResult);
        }

        protected virtual void OnDataParsingFailed()
        {
            if (DataParsingFailed != null)
                DataParsingFailed();
        }

        protected virtual void OnDeleteAction(bool fbResult)
        {
            if (DeleteActionCompleted != null)
                DeleteActionCompleted(fbResult);
        }

        #endregion

        #region Abstract and Virtual Scope

        #region Properties

        public virtual string ObjectId { get; set; }
        public virtual string NextPage { get; protected set; }
        public virtual string PreviousPage { get; protected set; }

        #endregion

        #region Action delegates

        public virtual event Action<Dictionary<string, object>> PostActionCompleted;
        public virtual event Action<Dictionary<string, object>> GetActionCompleted;
        public virtual event Action<bool> DeleteActionCompleted;
        public virtual event Action DataParsingFailed;

        #endregion

        #region Methods

        /// <summary>
        /// The base implementation reads nothing and accepts any input.
        /// </summary>
        public virtual bool Parse(Dictionary<string, object> dataSource)
        {
            return true;
        }

        public virtual void Get(Dictionary<string, string> parameters = null)
        {
            GetFacebookObjectData(ObjectId, parameters);
        }

        public virtual void Post(Dictionary<string, string> parameters = null)
        {
            // The dictionary parameters and dictionary callback select the helper overload that
            // checks login and ObjectId and parses the answer before OnPostAction runs.
            FacebookSdkHelper.PostFacebookApiObject(ObjectId, OnPostAction, parameters);
        }

        public virtual void Delete()
        {
            if (String.IsNullOrEmpty(ObjectId)) return;

            FacebookSdkHelper.DeleteGraphObject(ObjectId, OnDeleteAction);
        }

        public virtual void Next()
        {
            GetFacebookObjectData(NextPage);
        }

        public virtual void Previous()
        {
            GetFacebookObjectData(PreviousPage);
        }

        #endregion

        #endregion
    }
}
