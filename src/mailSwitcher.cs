using Assets.Modules.utils.singletone;
using SocialClientModule;
using UnityEngine;

// Скрывает кнопку с почтой если заявок на добавление в друзья нет
public class mailSwitcher:MonoBehaviour
{
	void Start () {
		SocialRequestController _src = (SocialRequestController)ComponentProvider.GetProviderComponent(typeof (SocialRequestController));
		var reqList = _src.IncomingDisplayableRequests;
		// Checked only once, at Start. Requests that arrive later don't show the button again.
		if (reqList.Count == 0)
		{
			gameObject.SetActive(false);
		}
	}
}
