/*
 * Marks a chosen number of levels as won, for testing. ToolAction reads the count from the input
 * field and starts the LvlPassing coroutine. The coroutine gets the user-data and model managers
 * and finds the last available non-bonus level, either in the chest season or among regular
 * levels. It then builds and applies a win modification list for each following level. It waits
 * until server sync finishes, then sends Start to the play button and calls CompleteAction.
 */
using System.Collections;
using System.Collections.Generic;
using Assets.Modules.PopupManager;
using Assets.Modules.utils.singletone;
using Assets.scripts.moduleImplementations.GEManagerImpl.geUserDataManager;
using GEM;
using UnityEngine;

namespace Assets.Scripts.DebugTools
{
	public class LevelPasser : BaseDebugTool
	{
		public UIInput lvlsToPassInput;

		public bool chestLevels = false;

		protected override void ToolAction()
		{
			// An empty field does nothing; any other text goes to int.Parse, so it must be an
			// integer.
			if (string.IsNullOrEmpty(lvlsToPassInput.value)) return;
			StartCoroutine(LvlPassing(int.Parse(lvlsToPassInput.value)));
		}

		private IEnumerator LvlPassing(int levelsToPass)
		{
			var geManager = (AbstractGEManager) ComponentProvider.GetProviderComponent(typeof(AbstractGEManager));

			var udManager = geManager.getUserDataManager() as QUAVATRAUserDataManger;
			var mManager = geManager.getModelManager() as CommonGEModelManager;

			LvlModel currentLvl = null;
			List<LvlModel> lvls = null;

			if (chestLevels)
			{
				// The chest season is built from ChestProgressController's id and name. The search
				// is bounded by maximalKnownChestEpisode.
				var chestSeason = new Assets.Scripts.GEManagerImpl.geModelManager.models.SeasonModel(ChestProgressController.chestSeasonID, ChestProgressController.chestSeasonName);
				currentLvl = udManager.GetLastAvailableNotBonusLvl(chestSeason, CustomBuildSettings.Instance.maximalKnownChestEpisode);
				if (currentLvl != null)
					lvls = udManager.GetNextLvls(currentLvl, levelsToPass, chestSeason);
			}
			else
			{
				currentLvl = udManager.GetLastAvailableNotBonusLvl(null, -1);
				if (currentLvl != null)
					lvls = udManager.GetNextLvls(currentLvl, levelsToPass);
			}

			if (currentLvl == null)
			{
				Debug.LogErrorFormat("LvlPassing::Can't pass {0} levels cause GetLastAvailableNotBonusLvl is null", levelsToPass);
				yield break;
			}

			// GetNextLvls returning null stops the tool, with the starting level's name in the
			// log.
			if (lvls == null)
			{
				Debug.LogErrorFormat("LvlPassing::Can't pass {0} levels cause no levels after level {1}", levelsToPass, currentLvl.Name);
				yield break;
			}

			var winMods = new List<UDModification>();
			foreach (LvlModel lvlModel in lvls)
			{
				// One list is reused for every level and cleared first, so each
				// applayUDModifications call carries only that level's modifications.
				winMods.Clear();
				currentLvl = lvlModel;
				if (currentLvl.WinModifications != null)
				{
					var lvlWinMods = currentLvl.WinModifications;
					var lifeUserData = mManager.LifeResource.ResourceUserData;
					// If life is already at its incremental maximum, entries whose model_name_id
					// matches the life resource are dropped from the level's own win modifications
					// before they are copied.
					if (lifeUserData.Value == lifeUserData.IncrementalMaxValue)
					{
						// On win lvl modifications if max life limit includes life modification. Then we remove it.
						for (var i = 0; i < lvlWinMods.Count; i++)
						{
							if (lvlWinMods[i].model_name_id == lifeUserData.Resource.Name)
								lvlWinMods.RemoveAt(i);
						}
					}
					winMods.AddRange(currentLvl.WinModifications);
				}
				// Each passed level is recorded with score 1, stars 1 and the completed state, and
				// rum is raised by 1.
				winMods.Add(LvlUserData.createModificationOnWinLvl_score(currentLvl.Id, 1));
				winMods.Add(LvlUserData.createModificationOnWinLvl_stars(currentLvl.Id, 1));
				winMods.AddRange(LvlUserData.createLvlStateModification(currentLvl.Id, LvlUserData.LVL_STATE_COMPLETED));
				winMods.AddRange(mManager.RumResource.ResourceUserData.CreateModificationByValue(1, false));

				udManager.applayUDModifications(winMods, true);
			}

			// Polls once every two frames until the user-data manager reports no server sync in
			// progress.
			while (udManager.IsServerSyncInProgress)
			{
				yield return null;
				yield return null;
			}

			var playButton = GameObject.FindObjectOfType<BigPlayButton>();
			
			// SendMessage calls any method named Start on the play button's GameObject components.
			playButton.SendMessage("Start");

			CompleteAction();

			yield break;
		}
	}
}
