/*
 * Shows or hides lobby icons according to whether the player's last available non-bonus level has
 * reached each icon's threshold.
 */
using System;
using System.Collections.Generic;
using Assets.Modules.utils.singletone;
using Assets.scripts.moduleImplementations.GEManagerImpl.geUserDataManager;
using UnityEngine;

public class LobbyIconsSwitcher : MonoBehaviour
{
	[SerializeField]
	public List<int> Levels;

	[SerializeField]
	public List<GameObject> Icons;

	void Start ()
	{
		AbstractGEManager _gem = (AbstractGEManager)ComponentProvider.GetProviderComponent(typeof(AbstractGEManager));
		QUAVATRAUserDataManger _udm = (QUAVATRAUserDataManger)_gem.getUserDataManager();
		LvlModel _lvlModel = _udm.GetLastAvailableNotBonusLvl(null, -1);
	


		// Levels and Icons are paired by index, up to the shorter list. Example: Levels [5, 10]
		// with title "7" shows the first icon and hides the second. A title that isn't a number
		// parses as 0.
		for (int i = 0; i < Math.Min(Levels.Count, Icons.Count); ++i)
		{
			int _lvlNum;
			int.TryParse(_lvlModel.Title, out _lvlNum);
			if (_lvlNum >= Levels[i])
			{
				Icons[i].SetActive(true);
			}
			else
			{
				Icons[i].SetActive(false);
			}
		}
	}


}
