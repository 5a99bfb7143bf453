/*
 * At startup, reschedules a fixed set of local notifications and runs follow-up actions for those
 * that have expired, through the static notification controller. Start loads the stored
 * notifications, handles expired actions, re-pushes each start id unless an expired action owns
 * it, then saves. Among expired award actions only the largest award is granted, and the rest are
 * simply re-pushed.
 */
using System.Collections.Generic;
using UnityEngine;

public class SimpleNotificationManager : MonoBehaviour {
    [SerializeField]
    private List<int> startNotificationsIds = new List<int>() { 1, 2, 3, 4, 5, 6, 7 };
    [SerializeField]
    private List<NotificationExpiredAction> ExpiredActions = new List<NotificationExpiredAction>();
    
	void Start () {
        StaticNotificationController.LoadRelevantNotifications();

        CheckExpiredActions();

	    // An id that has expired and has a matching action is skipped here, because
	    // CheckExpiredActions already handled it.
	    for (int i = 0; i < startNotificationsIds.Count; i++)
        {
	        if (StaticNotificationController.CheckIfExpired(startNotificationsIds[i]) && 
	            ExpiredActions.Find(action=> action.id == startNotificationsIds[i]) != null)
            {
	            continue;
            }
            RePushNotification(startNotificationsIds[i]);
        }

        StaticNotificationController.SaveRelevantNotifications();
    }

    /// <summary>
    /// Each expired non-award action runs and re-pushes its id in the completion callback. Award
    /// actions compete: with expired awards of 10 (id 2), 50 (id 3) and 30 (id 5), id 2 is replaced
    /// by id 3 and re-pushed, id 5 loses and is re-pushed, and only id 3 runs its action. When
    /// counts are equal, the earlier action is kept.
    /// </summary>
    private void CheckExpiredActions()
    {
        NotificationExpiredAwardAction maxAward = null;
        for (var i = 0; i < ExpiredActions.Count; i++)
        {
            var awardAction = ExpiredActions[i] as NotificationExpiredAwardAction;

            if (awardAction == null)
            {
                if (StaticNotificationController.CheckIfExpired(ExpiredActions[i].id))
                {
                    var id = ExpiredActions[i].id;
                    ExpiredActions[i].DoAction(() =>
                    {
                        RePushNotification(id);
                    });
                }
            }
            else
            {
                if (StaticNotificationController.CheckIfExpired(ExpiredActions[i].id))
                {
                    if (maxAward == null || awardAction.awardCount > maxAward.awardCount)
                    {
                        if (maxAward != null)
                        {
                            RePushNotification(maxAward.id);
                        }
                        maxAward = awardAction;
                    }
                    else
                    {
                        RePushNotification(awardAction.id);
                    }
                }
            }
        }

        if (maxAward != null)
        {
            maxAward.DoAction(() =>
            {
                RePushNotification(maxAward.id);
            });
        }
    }

    /// <summary>
    /// Cancels and removes the id's current entry before sending it again.
    /// </summary>
    private void RePushNotification(int id)
    {
        StaticNotificationController.CancelNotification(id);
        StaticNotificationController.RemoveNotification(id);
        StaticNotificationController.SendNotification(id);
    }
}
