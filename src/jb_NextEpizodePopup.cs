/*
 * Episode popup that logs its button clicks. Closing still runs the base close, while the continue
 * handler only writes a log message.
 */
using Assets.Modules.PopupManager;
using UnityEngine;

public class jb_NextEpizodePopup : BaseNGUIPopup
{
    protected override void Start()
    {
        base.Start();
    }

    // Update is called once per frame
    private void Update () {
		
    }

    public override void onCloseButton()
    {
        Debug.Log("Close button click");
        base.onCloseButton();
    }

    public void OnContinueButton()
    {
        Debug.Log("Continue clicked");
    }
}
