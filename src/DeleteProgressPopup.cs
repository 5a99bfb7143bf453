/*
 * A yes/no popup. No closes it, and Yes opens the confirmation popup and then closes itself. Start
 * fetches the user-interaction server API from the server API manager into a field.
 */
using Assets.Modules.utils.singletone;
using Assets.modules.ServerApi;
using Assets.Modules.PopupManager;

public class DeleteProgressPopup : BaseNGUIPopup
{
    private const string SettingsPopup = "SettingsPopup/pc_SettingsPopup";
    private const string DeleteProgressConfirmPopup = "SettingsPopup/DeleteProgressConfirm";

    private UserInteractionServerApi serverApi;

    void Start()
    {
        BaseServerApiManager sam =
            ComponentProvider.GetProviderComponent(typeof (BaseServerApiManager)) as BaseServerApiManager;
        serverApi = sam.GetServerApi(typeof (UserInteractionServerApi)) as UserInteractionServerApi;
    }

    public void NoButtonClick()
    {
        onCloseButton();
    }

    public void YesButtonClick()
    {
        // The confirmation popup is requested before this one closes.
        Singleton<PopupManager>.Instance.OpenPopup(DeleteProgressConfirmPopup);
        onCloseButton();
    }
}
