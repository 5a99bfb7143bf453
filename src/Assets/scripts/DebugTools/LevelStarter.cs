/*
 * Opens the level targets popup for a level the user types in. It matches the text against each
 * level model's Name or Title and takes the first match. If nothing matches, it shows a not-found
 * message instead.
 */
using Assets.Modules.PopupManager;
using Assets.Modules.utils.singletone;

namespace Assets.Scripts.DebugTools
{
	public class LevelStarter : BaseDebugTool
	{
		public UIInput lvlTitleInput;
		public DebugToolsMessage msg;
		/// <summary>
		/// When true, the typed text is compared with LvlModel.Name; when false, with
		/// LvlModel.Title.
		/// </summary>
		public bool byName = false;
		/// <summary>
		/// Path handed to PopupManager.OpenPopup.
		/// </summary>
		public string levelTargetsPopup = "LevelTargets/pc_LevelTargetsPopup";
		protected override void ToolAction()
		{
			TryStartLvl(lvlTitleInput.value);
		}

		public void TryStartLvl(string lvlTitle)
		{
			var geManager = (AbstractGEManager) ComponentProvider.GetProviderComponent(typeof(AbstractGEManager));
			var lvlModels = geManager.getModelManager().getModels(typeof(LvlModel));

			LvlModel lvlModel = null;
			
			if (byName)
			{
				for (var i = 0; i < lvlModels.Count; i++)
				{
					var model = lvlModels[i] as LvlModel;
					if (model.Name == lvlTitle)
					{
						lvlModel = model;
						break;
					}
				}
			}
			else
			{
				for (var i = 0; i < lvlModels.Count; i++)
				{
					var model = lvlModels[i] as LvlModel;
					if (model.Title == lvlTitle)
					{
						lvlModel = model;
						break;
					}
				}
			}

			if (lvlModel == null)
			{
				msg.Show("Level: " + lvlTitle + " not found", this);
				return;
			}
			
			// The callback receives the opened popup and passes it the found level. CompleteAction
			// is called right after the open request, outside the callback.
			Singleton<PopupManager>.Instance.OpenPopup(levelTargetsPopup, 
				                                  popup =>
				                                  {
				                                  	var catsPopup = (CatsLevelTargetsPopup) popup;
				                                  	catsPopup.Setup(lvlModel);
				                                  });
			CompleteAction();
		}
	}
}
