/*
 * Narrows the idle step to returns from a lost game. After the inherited flag check it needs the
 * lobby-to-in-game passer, with last result arguments whose eventId is exactly
 * "LoseScenario.lose". A missing passer or missing arguments, or any other id, fail the check.
 */
using Assets.Modules.utils.singletone;
using Assets.scripts.Controllers.UserProfileControllers;
using Assets.scripts.Models.UserProfile;
using UnityEngine;
using Lobby;
using UnityUtils.GameEventModule;

namespace Assets.Scripts.Lobby {
    public class IdleScenarionItemLose : IdleScenarioItem
    {
        public override bool CheckCondition()
        {
            if (!base.CheckCondition()) {
                return false;
            }

            var passer = LobbyToInGamePasser.getInstance();
            if (passer == null) {
                return false;
            }

            var args = passer.LastInGameResultEventArgs;
            if (args == null) {
                return false;
            }

            var eventID = args.GetArg("eventId") as string;
            switch (eventID) {
                case "LoseScenario.lose":
                    {
                        return true;
                    }
                default: {
                    break;
                }
            }

            return false;
        }
    }
}
