/*
 * Narrows the idle step to lobby entries that don't follow a game result, judged by the break
 * between the last two user sessions. Besides the inherited flag check, it needs an existing
 * passer that holds no last result and at least two sessions. It then compares the break in hours
 * with hoursPassed by checkSign.
 */
using System.Collections.Generic;
using Assets.Modules.utils.singletone;
using Assets.scripts.Controllers.UserProfileControllers;
using Assets.scripts.Models.UserProfile;
using UnityEngine;
using Lobby;

namespace Assets.Scripts.Lobby
{
    public class IdleScenarionItemRetention : IdleScenarioItem
    {
        public int hoursPassed;
        public sign checkSign;

        public override bool CheckCondition()
        {
            if (!base.CheckCondition())
            {
                return false;
            }

            var passer = LobbyToInGamePasser.getInstance();
            if (passer == null)
            {
                return false;
            }

            var args = passer.LastInGameResultEventArgs;
            if (args != null)
            {
                return false;
            }

            List<UserSessionModel> sessions = UserProfileController.Instance.UserProfile.SessionModels;
            if (sessions.Count < 2)
            {
                return false;
            }

            UserSessionModel current_session = sessions[sessions.Count - 1];
            UserSessionModel previous_session = sessions[sessions.Count - 2];
            // The break is the current start minus the previous end. A previous session ending at
            // 10:00 and a current one starting at 13:30 give 3.5 hours; with hoursPassed 3, only
            // more holds.
            if (checkSign == sign.more)
            {
                return (current_session.StartTime - previous_session.EndTime).TotalHours > hoursPassed;
            }
            else if (checkSign == sign.lessOrEqual)
            {
                return (current_session.StartTime - previous_session.EndTime).TotalHours <= hoursPassed;
            }
            else if (checkSign == sign.equal)
            {
                return (current_session.StartTime - previous_session.EndTime).TotalHours == hoursPassed;
            }

            return false;
        }
    }
}
