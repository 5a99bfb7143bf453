/*
 * Flips the UIToggle on the same object each time ChangeState is called.
 */
using UnityEngine;

[RequireComponent(typeof(UIToggle))]
public class ToggleController : MonoBehaviour
{
    private UIToggle _toggle;

    private void Start()
    {
        _toggle = gameObject.GetComponent<UIToggle>();
    }

    /// <summary>
    /// obrabotka clicka is ehtoi knopki
    /// </summary>
    public void ChangeState()
    {
        // Until Start has run, _toggle is unset, so calls are ignored.
        if (_toggle == null) return;
        _toggle.value = !_toggle.value;
    }
}
