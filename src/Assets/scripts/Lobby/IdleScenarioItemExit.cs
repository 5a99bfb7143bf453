/*
 * Narrows the idle step to returns from a game that ended in a premature exit. After the inherited
 * flag check it needs the lobby-to-in-game passer and its last result arguments, and only an
 * eventId of "LoseScenario.prematureExit" passes. A missing passer, missing arguments or any other
 * id gives false.
 */
using Assets.Modules.utils.singletone;
using Assets.scripts.Controllers.UserProfileControllers;
using Assets.scripts.Models.UserProfile;
using UnityEngine;
using Lobby;
using UnityUtils.GameEventModule;

namespace Assets.Scripts.Lobby {
    public class IdleScenarioItemExit : IdleScenarioItem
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
            switch(eventID) {
                case "LoseScenario.prematureExit":
                    return true;
                default:
                    break;
            }

            return false;
        }
    }
}
