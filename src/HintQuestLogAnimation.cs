/*
 * Shows the first quest-log hint over the given quest template and ends the step when the hint
 * closes.
 */
using UnityEngine;

public class HintQuestLogAnimation : QuestLogAnimation
{
    [SerializeField] private QuestLogOnQuestHint hint;

    public override void StartAnimation(GameObject additionalObject)
    {
        base.StartAnimation(additionalObject);

        NGUIQuestTemplateExtended questTemplate = additionalObject.GetComponent<NGUIQuestTemplateExtended>();
        hint.Init(questTemplate, "first_quest_log_hint");
        hint.CloseHint += FinishAnimation;
    }
}
