/*
 * Loads the current app's Graph record once the user is logged in and exposes its fields as
 * strings. The constructor sets ObjectId to the app id and calls Get, which asks FacebookSdkHelper
 * for that object. The answer comes back through OnGetAction into Parse, which copies each field
 * and sets IsAppInfoLoaded. Parse then passes the same dictionary to the base OnGetAction, which
 * reads paging and raises GetActionCompleted.
 */
using System;
using System.Collections.Generic;
using Facebook.Unity;
using SocialClientModule;
using SocialClientModule.Helpers;

namespace Assets.Scripts.SocialClientModule.Models
{
    public class FacebookAppInfo : FacebookGraphNode
    {
        #region API fields

        public string Category;
        public string DailyActiveUsers;
        public string DailyActiveUsersRank;
        public string IconUrl;
        public string Link;
        public string LogoUrl;
        public string MonthlyActiveUsers;
        public string MonthlyActiveUsersRank;
        public string Name;
        public string Namespace;
        public string Subcategory;
        public string WeeklyActiveUsers;

        #endregion

        /// <summary>
        /// Set by Parse: true after a non-null response and false after a null one. It stays false
        /// until a response arrives.
        /// </summary>
        public bool IsAppInfoLoaded;

        public FacebookAppInfo()
        {
            // With no login at construction, no request is made and ObjectId stays unset, so later
            // Get calls also return early on the empty id.
            if (!FB.IsLoggedIn) return;

            ObjectId = FB.AppId;
            Get();
        }

        /// <summary>
        /// A key missing from the response yields an empty string, so absent fields read as ""
        /// instead of keeping an earlier value.
        /// </summary>
        private string GetInfoField(Dictionary<string, object> dataSource, string keyName)
        {
            object value;
            return dataSource.TryGetValue(keyName, out value) ? value.ToString() : string.Empty;
        }

        #region Override Methods

        protected override void OnGetAction(Dictionary<string, object> fbResult)
        {
            // Parse calls the base OnGetAction itself, so paging is parsed and GetActionCompleted
            // is raised once per response.
            Parse(fbResult);
        }

        public override bool Parse(Dictionary<string, object> dataSource)
        {
            // A null response leaves every field at its previous value and only clears the loaded
            // flag.
            if (dataSource == null)
            {
                IsAppInfoLoaded = false;
            }
            else
            {
                Category = GetInfoField(dataSource, "category");
                DailyActiveUsers = GetInfoField(dataSource, "daily_active_users");
                DailyActiveUsersRank = GetInfoField(dataSource, "daily_active_users_rank");
                IconUrl = GetInfoField(dataSource, "icon_url");
                Link = GetInfoField(dataSource, "link");
                LogoUrl = GetInfoField(dataSource, "logo_url");
                MonthlyActiveUsers = GetInfoField(dataSource, "monthly_active_users");
                MonthlyActiveUsersRank = GetInfoField(dataSource, "monthly_active_users_rank");
                Name = GetInfoField(dataSource, "name");
                Namespace = GetInfoField(dataSource, "namespace");
                Subcategory = GetInfoField(dataSource, "subcategory");
                WeeklyActiveUsers = GetInfoField(dataSource, "weekly_active_users");
                IsAppInfoLoaded = true;
            }
            // This runs in both branches, so a direct call to Parse also recomputes paging and
            // raises GetActionCompleted.
            base.OnGetAction(dataSource);

            return true;
        }

        public override void Get(Dictionary<string, string> parameters = null)
        {
            if (String.IsNullOrEmpty(ObjectId)) return;

            FacebookSdkHelper.GetFacebookApiData(ObjectId, OnGetAction, parameters);
        }

        #endregion
    }
}
