/*
 * Holds a focus target name and a flag saying whether the lobby was reached from a quest scene,
 * with no behaviour of its own.
 */
using Assets.Modules.utils;
using Assets.scripts.gameModules.gameSettings;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityUtils.GameEventModule;
using UnityEngine.SceneManagement;

namespace Assets.Scripts.Lobby
{
    public class LobbyToLobbyPasser
    {
        public string focusTarget;
        public bool fromQuestScene;
    }
}
