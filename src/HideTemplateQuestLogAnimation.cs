/*
 * Hides a quest template as one quest-log animation step. It fires the template animator's
 * disappear trigger and waits for the template's AnimationEnd event. Then it deactivates the
 * template and raises the base finish event. Without an animator, it finishes at once.
 */
using Assets.Modules.PopupManager;

using UnityEngine;

public class HideTemplateQuestLogAnimation : QuestLogAnimation
{
 
    private GameObject templateObject;

    [SerializeField] private string dissapeaerAnimTrigger = "QT_Done";
 
    public override void StartAnimation(GameObject additionalObject)
    {
        base.StartAnimation(additionalObject);

        templateObject = additionalObject;

        NGUIQuestTemplateExtended questTemplate = additionalObject.GetComponent<NGUIQuestTemplateExtended>();

        Animator animator = questTemplate.animator;

        if (animator != null)
        {
            animator.SetTrigger(dissapeaerAnimTrigger);
            // This runs when the template's NotifyOnAnimEnd raises AnimationEnd.
            questTemplate.AnimationEnd += FinishAnimation;
        }
        else
        {
            FinishAnimation();
        }
    }

    protected override void FinishAnimation()
    {
        templateObject.SetActive(false);
        base.FinishAnimation();
    }


}
