/*
 * Time resource variant whose timer does not update until a user intervention wait has finished.
 * Its label shows the remaining seconds as m:ss, refreshed every 0.2 s.
 */
using Assets.scripts.inGame.InGameCycleController;
using System.Collections;
using UnityEngine;

public class CatsInGameResourceTime : InGameResourceTime
{
    bool waitFirstStep = true;

    protected override void OnFinishUserInterventionAwaiting(AbstractInGameCycleController.UserIntervention userInterventionType)
    {
        waitFirstStep = false;
        base.OnFinishUserInterventionAwaiting(userInterventionType);
    }

    protected override void UpdateTimer()
    {
        if (waitFirstStep)
            return;
        base.UpdateTimer();
    }

    protected override IEnumerator UpdateTimeLable()
    {
        if (timeLabel == null) yield break;
        while(true)
        {
            float time = Mathf.Round(timer != null && timer.IsActive ? timer.TimeToStop : timeToStop);
            // Adding the seconds to DateTime(0) formats a duration; for example, 75 s shows 1:15.
            // Minutes wrap past 59.
            var date = new System.DateTime(0).AddSeconds(time);
            timeLabel.text = date.ToString("m:ss");
            yield return new WaitForSeconds(0.2f);
        }
    }
}
