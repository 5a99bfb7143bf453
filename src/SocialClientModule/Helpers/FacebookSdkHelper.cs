/*
 * Wraps the Facebook Unity SDK calls used by the social module: Graph GET, POST and DELETE
 * requests, app requests, and decoding of JSON answers. Several entry points give the SDK a
 * closure that routes the result through FbResultHandler. That handler logs any error and passes
 * the callback either the decoded top-level JSON object or null. CheckFacebookResultStatus is the
 * success test for these calls and for DeleteGraphObject. RequestFacebookApiData and the string
 * overload of PostFacebookApiObject instead return the raw IGraphResult for callers to parse
 * themselves.
 */
using System;
using System.Collections.Generic;
using Facebook.MiniJSON;
using Facebook.Unity;
using SocialClientModule.Models;
using UnityEngine;

namespace SocialClientModule.Helpers
{
    public class FacebookSdkHelper
    {
        #region Privates and protecteds

        /// <summary>
        /// The callback gets null both after an error and when the JSON answer is not an object.
        /// RawResult is read only after the status check passes.
        /// </summary>
        private static void FbResultHandler(IResult fbResult, Action<Dictionary<string, object>> callbackAction)
        {
            if (fbResult != null && fbResult.Error != null)
            {
                DebugConsole.Log("FB error: " + fbResult.Error);
            }

            callbackAction(CheckFacebookResultStatus(fbResult) ? GetDataFromFbResult(fbResult.RawResult) : null);
        }

        private static void CallFacebookApi(string objectId, Action<IGraphResult> callbackAction, string fbUrlParameters = "")
        {
            // objectId and fbUrlParameters are joined with no separator, so the parameters must
            // carry their own "?". For example, "me" with "?fields=id" requests "me?fields=id".
            FB.API(objectId + fbUrlParameters, HttpMethod.GET, delegate(IGraphResult fbResult) { callbackAction(fbResult); });
        }

        #endregion

        #region Public Members

        /// <summary>
        /// Gets the facebook API data.
        /// </summary>
        /// <param name="userId">The user identifier.</param>
        /// <param name="parseDataAction">The parse data action.</param>
        /// <param name="urlParameters">The request parameters.</param>
        public static void GetFacebookApiData(string userId, Action<Dictionary<string, object>> parseDataAction, Dictionary<string, string> urlParameters = null)
        {
            // When the user is not logged in, nothing is requested and parseDataAction is never
            // called, so callers waiting on it see no completion.
            if (!FB.IsLoggedIn) return;

            FB.API(userId, HttpMethod.GET, delegate(IGraphResult fbResult)
            {
                FbResultHandler(fbResult, parseDataAction);
            }, urlParameters);
        }

        /// <summary>
        /// Deletes a Facebook graph object.
        /// </summary>
        /// <param name="objectId">The Facebook graph object ID</param>
        /// <param name="deleteAction">An action to be done after the object is deleted</param>
        public static void DeleteGraphObject(string objectId, Action<bool> deleteAction)
        {
            // The callback receives true only when the result reports no error.
            FB.API(objectId, HttpMethod.DELETE, delegate(IGraphResult result) { deleteAction(CheckFacebookResultStatus(result)); });
        }

        /// <summary>
        /// A way to work with raw Facebook responses
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="parseDataAction"></param>
        /// <param name="urlParameters"></param>
        public static void RequestFacebookApiData(string userId, Action<IGraphResult> parseDataAction, string urlParameters = "")
        {
            // For an empty id or with no login, this returns without a request and without calling
            // parseDataAction.
            if (String.IsNullOrEmpty(userId) || !FB.IsLoggedIn) return;

            CallFacebookApi(userId, parseDataAction, urlParameters);
        }

        #region Posters

        /// <summary>
        /// Allows certain apps to publish to the Open Graph.
        /// </summary>
        /// <param name="objectId">Object ID</param>
        /// <param name="callbackAction"></param>
        /// <param name="fbUrlParameters">(optional) Only needed for request posts</param>
        public static void PostFacebookApiObject(string objectId, Action<IGraphResult> callbackAction, string fbUrlParameters = "")
        {
            // Unlike the dictionary overload, this one checks neither login nor an empty objectId,
            // and it passes the raw result on unparsed.
            FB.API(objectId + fbUrlParameters, HttpMethod.POST, delegate(IGraphResult fbResult) { callbackAction(fbResult); });
        }

        /// <summary>
        /// Allows certain apps to publish to the Open Graph.
        /// </summary>
        /// <param name="objectId"></param>
        /// <param name="postCallbackAction"></param>
        /// <param name="parameters"></param>
        public static void PostFacebookApiObject(string objectId, Action<Dictionary<string, object>> postCallbackAction, Dictionary<string, string> parameters)
        {
            // Same early exit as the GET path: no request and no callback.
            if (String.IsNullOrEmpty(objectId) || !FB.IsLoggedIn) return;

            FB.API(objectId, HttpMethod.POST, delegate(IGraphResult fbResult)
            {
                FbResultHandler(fbResult, postCallbackAction);
            }, parameters);
        }

        #endregion

        /// <summary>
        /// Check Facebook result.
        /// </summary>
        /// <param name="fbResult">The Facebook result.</param>
        /// <returns>Raw result status</returns>
        public static bool CheckFacebookResultStatus(IResult fbResult)
        {
            try
            {
                // Any exception raised while reading the result's properties counts as a failed
                // result.
                return fbResult != null && fbResult.Error == null && fbResult.RawResult != null;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Get picture URL
        /// </summary>
        /// <param name="facebookID">Facebook ID</param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public static string GetPictureURL(string facebookID, int? width = null, int? height = null, string type = null)
        {
            // Builds the public picture address for an id. Each size or type that is given is
            // added as "&name=value" after a fixed "?g" prefix. For example, width 50 and type
            // "square" append "?g&width=50&type=square". With none given, the bare picture address
            // is returned.
            var url = string.Format("http://graph.facebook.com/{0}/picture", facebookID);
            var urlParams = width.HasValue ? "&width=" + width : string.Empty;
            urlParams += height.HasValue ? "&height=" + height : string.Empty;
            urlParams += type != null ? "&type=" + type : string.Empty;
            if (urlParams != string.Empty)
                url += "?g" + urlParams;
            return url;
        }

        public static void SendAppRequest(RequestModel requestModel, Action<Dictionary<string, object>> resultDelegate)
        {
            // A null model is answered with null at once. With a null model and no delegate, the
            // method does nothing at all.
            if (requestModel == null && resultDelegate != null)
            {
                resultDelegate(null);
                return;
            }

            // Only exceptions thrown while starting the request are caught here. A failed SDK
            // result reaches the delegate as null through FbResultHandler.
            try
            {
                if (requestModel != null)
                    FB.AppRequest(
                        message: requestModel.Message,
                        to: requestModel.UsersList == null ? null : requestModel.UsersList.ToArray(),
                        filters: null,
                        excludeIds: requestModel.ExcludeUsers == null ? null : requestModel.ExcludeUsers.ToArray(),
                        maxRecipients: requestModel.MaxUserForRequest,
                        data: requestModel.Data,
                        title: string.IsNullOrEmpty(requestModel.Title) ? string.Empty : requestModel.Title,
                        callback: delegate (IAppRequestResult fbResult)
                        {
                            FbResultHandler(fbResult, resultDelegate);
                        }
                    );
            }
            catch (Exception)
            {
                if (resultDelegate != null) resultDelegate(null);
            }
        }

        /// <summary>
        /// Sends an action-typed request about an object with no fixed recipients; only the
        /// excluded ids and the recipient limit are applied. Unlike SendAppRequest, an empty Data
        /// is sent as an empty string.
        /// </summary>
        public static void SendAppRequestToFilteringUsers(RequestModel requestModel, Action<Dictionary<string, object>> resultDelegate)
        {
            try
            {
                if (requestModel == null && resultDelegate != null)
                {
                    resultDelegate(null);
                    return;
                }

                if (requestModel != null)
                    FB.AppRequest(
                        message: requestModel.Message,
                        actionType: requestModel.RequestActionType,
                        objectId: requestModel.ObjectId,
                        filters: null,
                        excludeIds: requestModel.ExcludeUsers == null ? null : requestModel.ExcludeUsers.ToArray(),
                        maxRecipients: requestModel.MaxUserForRequest,
                        data: string.IsNullOrEmpty(requestModel.Data) ? string.Empty : requestModel.Data,
                        title: string.IsNullOrEmpty(requestModel.Title) ? string.Empty : requestModel.Title,
                        callback: delegate(IAppRequestResult fbResult)
                        {
                            FbResultHandler(fbResult, resultDelegate);
                        }
                    );
            }
            catch (Exception)
            {
                if (resultDelegate != null) resultDelegate(null);
            }
            
        }

        public static void SendAppRequestToUsers(RequestModel requestModel, Action<Dictionary<string, object>> resultDelegate)
        {
            try
            {
                // Unlike the other request methods, the null-model check here sits inside the try
                // block.
                if (requestModel == null)
                {
                    if (resultDelegate != null) resultDelegate(null);
                    return;
                }
                // UsersList is converted without a null check, so a null list throws inside the
                // try, is logged and is reported as null.
                FB.AppRequest(
                    message: requestModel.Message,
                    actionType: requestModel.RequestActionType,
                    objectId: requestModel.ObjectId,
                    to: requestModel.UsersList.ToArray(),
                    data: string.IsNullOrEmpty(requestModel.Data) ? string.Empty : requestModel.Data,
                    title: string.IsNullOrEmpty(requestModel.Title) ? string.Empty : requestModel.Title,
                    callback: delegate(IAppRequestResult fbResult)
                    {
                        FbResultHandler(fbResult, resultDelegate);
                    }
                );
            }
            catch (Exception ex)
            {
                Debug.LogError("SendAppRequestToUsers Exception: " + ex.Message);
                if (resultDelegate != null) resultDelegate(null);
            }
        }

        #endregion

        #region Data processing methods

        /// <summary>
        /// Gets the data from fb result.
        /// </summary>
        /// <param name="response">Raw data response</param>
        /// <param name="fields">Array of needed fields or null to get all data</param>
        /// <returns>Deserialized object</returns>
        public static Dictionary<string, object> GetDataFromFbResult(string response, string[] fields = null)
        {
            // Output of Json.Deserialize that is not a JSON object, such as an array, becomes null
            // through the "as" cast.
            var dataSource = Json.Deserialize(response) as Dictionary<string, object>;

            if (dataSource == null) return null;

            // With fields given, only the named keys are kept. For example, ["id","name"] on an
            // answer with id, name and email keeps id and name. Requested keys that are absent
            // from the answer are simply missing.
            if (fields == null) return dataSource;

            var resultDictionary = new Dictionary<string, object>();
            foreach (var field in dataSource)
                if (Array.Exists(fields, x => (x == field.Key)))
                    resultDictionary.Add(field.Key, field.Value);
            return resultDictionary;
        }

        public static List<object> DeserializeScores(string response)
        {
            // Returns the "data" array of a scores response, or an empty list when that key is
            // absent.
            var dict = Json.Deserialize(response) as Dictionary<string, object>;
            object scoresh;
            var scoresTable = new List<object>();
            if (dict.TryGetValue("data", out scoresh))
            {
                scoresTable = (List<object>)scoresh;
            }
            return scoresTable;
        }

        public static List<object> DeserializeJSONFriends(string response)
        {
            var dict = Json.Deserialize(response) as Dictionary<string, object>;
            object friendsH;
            var friendsList = new List<object>();
            // Reads the "data" array inside the nested "friends" object. A response without
            // "friends" gives an empty list.
            if (dict.TryGetValue("friends", out friendsH))
            {
                friendsList = (List<object>)((Dictionary<string, object>)friendsH)["data"];
            }
            return friendsList;
        }

        #endregion
    }
}
