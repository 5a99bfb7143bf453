/*
 * Derives from the notification manager's PushNotification, adding no members.
 */
using Assets.modules.NotificationManager;

public class IsoEditorPushNotification : Assets.modules.NotificationManager.PushNotification
{
}
