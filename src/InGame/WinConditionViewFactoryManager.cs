/*
 * Holds the scene's three win-condition view factories and registers itself with
 * SceneComponentProvider on Awake, so other components can look it up by type.
 */
using UnityEngine;
using Assets.scripts.lobby.popups.winConditionsViewFactory;
using Assets.scripts.inGame;
using Assets.Modules.utils.singletone;

namespace InGame
{
	public class WinConditionViewFactoryManager : MonoBehaviour
	{
		public WinConditionViewFactoryController targetsBlobFactory;
		public WinConditionViewFactoryController preloseFactory;
		public WinConditionViewFactoryController loseFactory;

		public void Awake()
		{ 
			SceneComponentProvider.RegisterComponent(typeof(WinConditionViewFactoryManager), this);
		}
	}
}
