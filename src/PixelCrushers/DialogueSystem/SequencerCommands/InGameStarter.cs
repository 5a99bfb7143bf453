namespace PixelCrushers.DialogueSystem.SequencerCommands
{

	using UnityEngine;
	using System.Collections;
	using Assets.Modules.utils.singletone;
	using Sales;
	using Assets.scripts.moduleImplementations.GEManagerImpl.geUserDataManager;
	using Assets.scripts.moduleImplementations.GEManagerImpl;

	/// <summary>
	/// Starts in-game from sequence.
	/// </summary>
	public class InGameStarter
	{
		/// <summary>
		/// Holds the name of the level chosen by the last start, written just before the popup or
		/// load.
		/// </summary>
		public const string PREFS_KEY = "LastSequencerCommandStartIngmaeLevel";

		/// <summary>
		/// Try to start last not bonus available level in-game with resolving limits, etc.
		/// </summary>
		public IEnumerator WaitAndStart(bool isSilent, string levelTargetsPopup)
		{

			// clean up offers
			var offerLobbyController = SceneComponentProvider.GetComponent (typeof(OfferLobbyController)) as OfferLobbyController;

			if (offerLobbyController != null)
			{
				// The lock is keyed by this instance; nothing in this method releases it.
				offerLobbyController.LockOfferController (this);
			}

			// Close the dialogue manager UI now and wait a frame:
			DialogueManager.StopConversation(); 
			// Waits one frame so the dialogue UI is closed before the level lookup and popup run.
			yield return null;

			// get last not bonus level
			AbstractGEManager geManager = (AbstractGEManager)ComponentProvider.
				GetProviderComponent(typeof(AbstractGEManager));							
			QUAVATRAUserDataManger udManager = (QUAVATRAUserDataManger)geManager.getUserDataManager();
			LvlModel lvlModel = udManager.GetLastAvailableNotBonusLvl (null, -1);
			// With no open regular level, only the dialogue stop and offer lock have happened and
			// no key is stored.
			if (lvlModel == null) 
			{
				yield break;
			}
				
			// store key
			PlayerPrefs.SetString (PREFS_KEY, lvlModel.name);

			// silent goto game or open level info
			if (!isSilent) 
			{
				Singleton<Assets.Modules.PopupManager.PopupManager>.
					Instance.OpenPopup(levelTargetsPopup, (popup => {
						var popupData = (CatsLevelTargetsPopup)popup;
						popupData.Setup(lvlModel);
				}), (popup => {
				}));

			} else 
			{

				// Set before LoadLevel starts the load.
				LobbyToInGamePasser 
					.getInstance()
					.FromLobby = true;

				GameSceneLoader
					.GetInstance ()
					.LoadLevel (lvlModel, true, string.Empty);
			} 

		}
	}
}
