/*
 * Registers its transform with the PopupManager singleton as a popup parent while enabled, and
 * unregisters it when disabled.
 */
using System.Collections;
using UnityEngine;

using Assets.Modules.utils.singletone;

// Вешается на контейнер, куда попапы. Разные для разных режимов вывода попапов
public class PopupParentRegistrator : MonoBehaviour
{
    private Assets.Modules.PopupManager.PopupManager popupManager; 

    void Awake()
    {
        popupManager = Singleton<Assets.Modules.PopupManager.PopupManager>.Instance;
    }

    void OnEnable()
	{
		StartCoroutine(RegisterParent());
	}

	IEnumerator RegisterParent()
	{
        if (popupManager == null) popupManager = Singleton<Assets.Modules.PopupManager.PopupManager>.Instance;
        // Polls once per frame until the singleton exists, so a container enabled before the
        // manager is created still gets registered.
        while (popupManager == null)
        {
            yield return null;
            popupManager = Singleton<Assets.Modules.PopupManager.PopupManager>.Instance;
        }

        popupManager.RegistratePopupParent(this.transform);

        yield break;
	}

    void OnDisable()
    {
        popupManager.UnregistratePopupParent(transform);
    }
}
