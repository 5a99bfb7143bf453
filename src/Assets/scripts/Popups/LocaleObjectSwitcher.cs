/*
 * Shows or hides objects to match the current localization language on Start, then repositions the
 * listed NGUI grids and tables so their layout follows the new set of active children. A fallback
 * object is switched on when no rule leaves its object active.
 */
using UnityEngine;

namespace Assets.Scripts.Popups
{
	public class LocaleObjectSwitcher : MonoBehaviour
	{
		[System.Serializable]
		public struct LocaleObjectSwitchRule
		{
			public GameObject objectToSwitch;
			public bool             except;
			public SystemLanguage               language;
		}

		[SerializeField] private GameObject defaultLanguage;
		
		public LocaleObjectSwitchRule[] _objects;
		public UIGrid[] _grids;
		public UITable[] _tables;
		
		public void Start()
		{
			// With no rules the method stops here, so the fallback object is not activated and the
			// grids and tables are not repositioned.
			if(_objects == null || _objects.Length < 1)
				return;

			bool already = false;
			for (int i = 0; i < _objects.Length; i++)
			{
				// The enum name is compared as text; for example, SystemLanguage.French matches
				// only when Localization.language is "French". An except rule shows its object for
				// every language but its own.
				if (_objects[i].except)
					_objects[i].objectToSwitch.SetActive(_objects[i].language.ToString() != Localization.language);
				else
					_objects[i].objectToSwitch.SetActive(_objects[i].language.ToString() == Localization.language);

				if (_objects[i].objectToSwitch.activeSelf)
					already = true;
			}

			if (!already)
			{
				if (defaultLanguage != null)
					defaultLanguage.SetActive(true);
			}

			if (_grids != null)
			{
				for (int i = 0; i < _grids.Length; i++)
				{
					if (_grids[i] != null)
						_grids[i].Reposition();
				}
			}

			if (_tables != null)
			{
				for (int i = 0; i < _tables.Length; i++)
				{
					if (_tables[i] != null)
						_tables[i].Reposition();
				}
			}
		}
		
	}
}
