/*
 * Shows a hint made of a localized text, a copy of a quest row placed over the original, and an
 * arrow at the copy's abandon button. Clicking that button closes the hint. Closing passes the
 * click on to the real row's abandon button when one is known, plays the tween in reverse and
 * raises CloseHint.
 */
using System;
using UnityEngine;

public class QuestLogOnQuestHint : MonoBehaviour
{
    public GameObject arrowContainer;
    public UILabel text;    
    public NGUIQuestLogWindowExtended window;
    public UITweener tweener;

    public event Action CloseHint;

    private UIButton questButton;

    public void Init(NGUIQuestTemplateExtended quest, string localization)
    {
        // Close needs the real row's button to pass the click on. The GameObject overload does not
        // set it.
        questButton = quest.abandonButton;
        Init(quest.gameObject, localization);
    }

    public void Init(GameObject quest, string localization)
    {
        text.text = Localization.Get(localization);
        // AddChild puts an instance of the row under the hint. Its world position is then copied
        // from the original and its scale reset.
        GameObject template = NGUITools.AddChild(gameObject, quest);
        template.transform.position = quest.transform.position;
        template.transform.localScale = Vector3.one;
        NGUIQuestTemplateExtended questTemplate = (NGUIQuestTemplateExtended)template.GetComponent(typeof(NGUIQuestTemplateExtended));
        arrowContainer.transform.position = questTemplate.abandonButton.transform.position;
        UIEventListener.Get(questTemplate.abandonButton.gameObject).onClick += Close;
        gameObject.SetActive(true);
        tweener.PlayForward();
    }
   
    public void Close(GameObject whatever)
    {
        if (questButton != null)
        {
            // SendMessage calls OnClick on the components of the real button's object, as if it
            // had been pressed.
            questButton.SendMessage("OnClick");
        }
        // The one-shot delegate hides the hint after the reverse tween. CloseHint fires right
        // away, not after the tween.
        EventDelegate.Add(tweener.onFinished, OnDisappeared, true);
        tweener.PlayReverse();
        if (CloseHint != null)
        {
            CloseHint();
        }
    }

    private void OnDisappeared()
    {
        gameObject.SetActive(false);
    }
}
