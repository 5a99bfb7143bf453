using UnityEngine;
using Assets.Modules.PopupManager;

namespace Assets.scripts.JewelBay.inGame.Scenarios {
	/// <summary>
	/// On Awake, activates exactly one scenario object, checked in priority order: bot run, then
	/// editor, then a bonus target level, then the regular scenario. A null target level falls
	/// through to the regular scenario.
	/// </summary>
	public class ScenariosSelector : MonoBehaviour {
		public GameObject BotScenarioObject;
		public GameObject EditorScenarioObject;
		public GameObject RegularScenarioObject;
		public GameObject BonusScenarioObject;

		protected virtual void Awake () {
			var passer = LobbyToInGamePasser.getInstance();

			if(passer.IsRunBot) {
				BotScenarioObject.SetActive(true);
			} else if(passer.IsEditor) {
				EditorScenarioObject.SetActive(true);
			} else if (passer.Targetlvl != null && passer.Targetlvl.IsBonus) {
				BonusScenarioObject.SetActive(true);
			} else {
				RegularScenarioObject.SetActive(true);
			}

		}
	}
}
