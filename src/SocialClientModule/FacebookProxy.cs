using System;
using Assets.Modules.utils.singletone;
using UnityEngine;
using Facebook.Unity;
using Assets.Modules.utils;
#if UNITY_ANDROID || UNITY_IOS
using UnityEngine.Analytics;
#endif

namespace SocialClientModule
{
	/// <summary>
	///     Прокси для деститантизации фесбуковского SDK
	/// </summary>
	public class FacebookProxy : MonoBehaviour
	{
		#region Events

		public event Action FBInitialized;

		#endregion

		#region Public Methods

		public void Init()
		{
			if (IsInitialized)
			{
				if(FBInitialized != null)FBInitialized();
				return;
			}

			if (isIniting)
				return;

			isIniting = true;
			FB.Init(OnInitialized);
		}

		#endregion

		#region UnityCall

		private void Awake()
		{
			Init();
		}

		private void OnInitialized()
		{
			isIniting = false;
			FB.ActivateApp();

			if(FBInitialized != null)FBInitialized();
		}

		private void OnApplicationPause(bool pauseStatus)
		{
			if (!pauseStatus)
			{
				if (IsInitialized)
					FB.ActivateApp();
				else
					Init();
			}
		}
#endregion

#region Properties

		public bool IsInitialized => FB.IsInitialized;

		#endregion

		#region Private Fields

		private bool isIniting;

		#endregion
	}
}
