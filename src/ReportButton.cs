/*
 * Feedback button. A click is ignored while any popup is open. Otherwise it opens an email to
 * support with a localized subject and empty body fields. It then notifies a "Settings.Report"
 * design event tagged with the current cart under "Scene".
 */
using Assets.Modules.PopupManager;
using Assets.Modules.utils.singletone;
using UnityEngine;

using UnityUtils.GameEventModule;

public class ReportButton : MonoBehaviour {

    public void Click() {
        // Any open popup blocks the click completely: no email is sent and no event is recorded.
        if(Singleton<PopupManager>.Instance.popupCount > 0) {
            return;
        }

        EMailHelper.SendEMail("support@studio.example", Localization.Get("send_feedback"), string.Empty, string.Empty);

        SendReportButtonEvent();
    }

    private void SendReportButtonEvent() {
        GameEventManager gem = (GameEventManager)ComponentProvider.GetProviderComponent(typeof(GameEventManager));
        DesignEventArgs args = new DesignEventArgs(
            "Settings",
            "Report",
            "Click",
            null
        );
        args.SetArg("Scene", UniversalAnalytics.GameAnalyticsConstants.BusinessEvents.GetCurrentCart());

        gem.Notify(gem.RegisterGameEvent("Settings.Report"), args, false);
    }
}
