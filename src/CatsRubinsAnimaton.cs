/*
 * Flies items from _flyList with LeanTween to the local position of _flyingTransform, reparenting
 * each under the popup's parent panel first. Starting item 0 also closes the popup when
 * _closeOnComplete is set. Awake caches the panel and the target only when _popup is assigned, so
 * StartFly relies on _popup being set.
 */
using System.Collections.Generic;
using Assets.Modules.PopupManager;
using UnityEngine;

public class CatsRubinsAnimaton : MonoBehaviour
{
    [SerializeField]
    private List<GameObject> _flyList;
    [SerializeField]
    private GameObject _popup;
    [SerializeField]
    private Transform _flyingTransform;
    [SerializeField]
    private bool _closeOnComplete = true;

    private Vector3 _targetToFly;
    private UIPanel panel;

    public void Awake()
    {
        if (_popup == null)
        {
            return;
        }
        panel = _popup.transform.parent.GetComponent<UIPanel>();
        // The target is read once here, so later moves of _flyingTransform are not followed.
        _targetToFly = _flyingTransform.localPosition;
    }

    void OnStart()
    {
        if (_popup == null || !_closeOnComplete)
        {
            return;
        }
        _popup.GetComponent<BaseNGUIPopup>().onCloseButton();
    }

    public void StartFly(int num)
    {
        // num must be a valid index into _flyList.
        _flyList[num].transform.parent = panel.transform;
        _flyList[num].SetActive(true);
        // A one-second ease-in-out sine move to the cached target.
        LeanTween.moveLocal(_flyList[num], _targetToFly, 1f).setEase(LeanTweenType.easeInOutSine);
        // The popup is closed as item 0 starts, not when its tween ends.
        if (num == 0)
        {
            OnStart();
        }
    }
}
