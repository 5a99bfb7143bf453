using Assets.Scripts.Lobby;
using UnityEngine;

/// <summary>
/// One state the player can pick in ImageSelectUI: its preview, its price while it is not bought
/// and, when building, its build time. Checking the toggle previews the state; a tap is passed on
/// for the tutorial.
/// </summary>
public class OptionView : MonoBehaviour
{
    public UIToggle toggle;
    public UITweener blob;
    public UITexture preview;
    public UILabel priceLabel;
    public GameObject priceRoot;
    public UILabel buildTimeLabel;

    [HideInInspector]
    public StateOfISO state;

    public void Init(StateOfISO state, bool isBuild)
    {
        this.state = state;

        if (preview != null)
        {
            preview.mainTexture = state.previewTexture;
        }

        bool paid = !state.alreadyBought && state.cost > 0;
        if (priceRoot != null)
        {
            priceRoot.SetActive(paid);
        }
        if (priceLabel != null)
        {
            priceLabel.text = state.cost.ToString();
        }

        if (buildTimeLabel != null)
        {
            buildTimeLabel.gameObject.SetActive(isBuild && state.buildSeconds > 0f);
            buildTimeLabel.text = System.TimeSpan.FromSeconds(Mathf.RoundToInt(state.buildSeconds)).ToString();
        }

        if (blob != null)
        {
            blob.ResetToBeginning();
            blob.PlayForward();
        }
    }

    private void Awake()
    {
        EventDelegate.Add(toggle.onChange, OnToggleChanged);
    }

    private void OnToggleChanged()
    {
        // Set before Init while the option is being filled; there is nothing to preview yet.
        if (state == null)
        {
            return;
        }
        ImageSelectUI.instance.OnSelectionChange(this);
    }

    private void OnClick()
    {
        ImageSelectUI.instance.OnClick(this);
    }
}
