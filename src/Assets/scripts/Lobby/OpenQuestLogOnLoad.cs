/*
 * A lobby scenario item that, when a lobby quest can be completed, blocks input and camera control
 * and opens the quest log popup after a delay. Both locks are released from the popup's callback.
 */
using System.Collections;
using Assets.Modules.PopupManager;
using Assets.Modules.utils.singletone;
using Lobby;
using PixelCrushers.DialogueSystem;
using UnityEngine;

namespace Assets.Scripts.Lobby
{	//просто открывает попап квеста
	public class OpenQuestLogOnLoad : AbstractScenarioItem
	{
		public float delay = 1.5f;
		private UIWidget blocker;

		CameraController CameraController
		{
			get
			{
				return SceneComponentProvider.GetComponent(typeof(CameraController)) as CameraController;
			}
		}

		/// <summary>
		/// True when any quest in the CanBeDone state that is found in the database and located in
		/// the lobby passes CanQuestBeDone; quests missing from the database are skipped.
		/// </summary>
		public override bool CheckCondition()
		{
			string[] questsCanBeDone = QuestLog.GetAllQuests(QuestState.CanBeDone, false);
			for (int i = 0; i < questsCanBeDone.Length; i++)
			{
				Quest quest = DialogueManager.MasterDatabase.GetQuest(questsCanBeDone[i]);
				if (quest == null)
				{
					continue;
				}
				if (quest.Location != Quest.QuestLocation.Lobby)
				{
					continue;
				}
				if (CanQuestBeDone(quest))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Input and camera stay locked from here until PopupManager invokes the callback passed as
		/// the last OpenPopup argument; the popup opens after delay seconds, 1.5 by default.
		/// </summary>
		public override void Execute()
		{
			LockLobbyControls();
			LockCamera();
			StartCoroutine(QuestLogOpeningCoroutine());
		}

		private void LockLobbyControls()
		{
			blocker = CrutchesStuff.CreateBlocker();
			
		}

		/// <summary>
		/// Relies on LockLobbyControls having run first, since blocker is assigned only there.
		/// </summary>
		private void UnlockLobbyControls()
		{
			Destroy(blocker.gameObject);
		}

		private void LockCamera()
		{
			if (CameraController != null)
			{
				// This instance is the key, so AllowCameraControl must pass the same object.
				CameraController.ForbidCameraControl(this);
			}
		}

		private void UnlockCamera()
		{
			if (CameraController != null)
			{
				CameraController.AllowCameraControl(this);
			}
		}

		private IEnumerator QuestLogOpeningCoroutine()
		{
			yield return new WaitForSeconds(delay);
			Singleton<PopupManager>.Instance.OpenPopup(PopupManager.popupMap[PopupManager.PopupEnum.questLog], null, popup =>
			{
				UnlockLobbyControls();
				UnlockCamera();
			});
		}
	}
}
