using System.Collections;
using UnityEngine;
using UnityUtils.GameEventModule;

namespace Assets.scripts.JewelBay.lobby.Map
{
	public class LifeRestoreTimer : MonoBehaviour
	{
		/// <summary>
		/// текстовое поле для отображения времени
		/// </summary>
		public UILabel TimeLabel;

		/// <summary>
		/// кол-во жизней, которые можно восстановить
		/// </summary>
		private int _lifesToRestore;

		/// <summary>
		/// оставшееся кол-во минут до пополнения запаса жизней 
		/// </summary>
		private int _minutesToEnd;

		/// <summary>
		/// оставшееся кол-во секунд до пополнени запаса жизней
		/// </summary>
		private int _secondsToEnd;

		/// <summary>
		/// время, которое необходимо для пополнения запаса жизней на 1 единицу
		/// </summary>
		private int _minutesToRestoreLife;

		private string _minuteString;
		private string _secondString;

		// Use this for initialization
		void Start()
		{
			GetTime();
			if (SetTime())
			{
				StartCoroutine(OnTimedEvent());
			}
			SetLabel();
		}

		// Update is called once per frame
		void Update()
		{

		}

		/// <summary>
		/// задает начальное время для таймера
		/// </summary>
		private void GetTime()
		{
			// The starting values are hardcoded: 1:03 left, 2 lives to restore, and 20 minutes per
			// life.
			_minutesToEnd = 1;
			_secondsToEnd = 3;
			_lifesToRestore = 2;
			_minutesToRestoreLife = 20;
		}

		/// <summary>
		/// Определение кол-ва и проверка целесообразности дальнейшей работы со временем
		/// </summary>
		/// <returns><c>true</c>, в случае надобности в дальнейшем пополнении запаса жизней, в противном случае -<c>false</c>.</returns>
		private bool SetTime()
		{
			if (_secondsToEnd != 0)
			{
				return true;
			}
			else
			{
				if (_minutesToEnd != 0)
				{
					_minutesToEnd--;
					_secondsToEnd = 59;
					return true;
				}
				else
				{
					if (_lifesToRestore != 0)
					{
						_lifesToRestore--;
						AddLife();
						_minutesToEnd = _minutesToRestoreLife - 1;
						_secondsToEnd = 59;
						return true;
					}
					else
					{
						return false;
					}
				}
			}
		}

		/// <summary>
		/// выставляет значение, указанное в таймере
		/// </summary>
		private void SetLabel()
		{
			_minuteString = _minutesToEnd < 10 ? string.Format("0" + _minutesToEnd) : string.Format(_minutesToEnd + "");
			_secondString = _secondsToEnd < 10 ? string.Format("0" + _secondsToEnd) : string.Format(_secondsToEnd + "");
			TimeLabel.text = string.Format(_minuteString + ":" + _secondString);
		}

		/// <summary>
		/// корутина, уменьшающая время на секунду
		/// </summary>
		/// <returns>The timed event.</returns>
		private IEnumerator OnTimedEvent()
		{
			// SetTime handles the rollover first, then one second is subtracted and the label is
			// shown, once per real-time second so that timeScale has no effect.
			while (true == SetTime())
			{
				_secondsToEnd--;
				SetLabel();
				yield return new WaitForSecondsRealtime(1.0f);
			}
		}

		private void AddLife()
		{
			DebugConsole.Log("One life restored");
		}
	}
}
