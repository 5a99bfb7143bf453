/*
 * Popup for getting lives whose buy handlers only write a log line; closing logs first and then
 * uses the base popup's close.
 */
using UnityEngine;

using Assets.Modules.PopupManager;
using Assets.Modules.utils.singletone;

public class jb_GetLifesPopup : BaseNGUIPopup
{
    protected override void Start()
    {
        base.Start();
    }

    void Update()
    {
    
    }

    public override void onCloseButton()
    {
        Debug.Log("Close button clicked");
        
        base.onCloseButton ();
    }

    public void OnBuy5LifesButton()
    {
        Debug.Log("Buy 5 lifes");
    }

    public void OnBuyUnlimitedLifes()
    {
        Debug.Log("Buy unlimited lifes");
    }
}
