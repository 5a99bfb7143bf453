/*
 * Narrows the idle step to returns from a won game, optionally by the number of turns left. After
 * the inherited flag check it needs the passer's last result with eventId "WinScenario.win" and a
 * turns-left argument that parses as an int. Any gap there gives false.
 */
using Assets.Modules.utils.singletone;
using Assets.scripts.Controllers.UserProfileControllers;
using Assets.scripts.Models.UserProfile;
using UnityEngine;
using Lobby;
using UnityUtils.GameEventModule;

namespace Assets.Scripts.Lobby {
    public class IdleScenarionItemWin : IdleScenarioItem
    {
        public sign checkSign;
        public int turnsRemain = -1;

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
            if(eventID != "WinScenario.win") {
                return false;
            }

            int inGameTurnsRemain;
            if (!int.TryParse(args.GetArg("inGameResourceStepType.left") as string, out inGameTurnsRemain)) {
                return false;
            }

            // turnsRemain -1 turns the comparison off, so any parsed win passes. Otherwise, with
            // turnsRemain 5 and sign more, 7 turns left passes and 5 fails.
            if (turnsRemain != -1) {
                switch (checkSign) {
                    case sign.more:
                        return inGameTurnsRemain > turnsRemain;
                    case sign.lessOrEqual:
                        return inGameTurnsRemain <= turnsRemain;
                    case sign.equal:
                        return inGameTurnsRemain == turnsRemain;
                }
            }
            return true;
        }
    }
}
