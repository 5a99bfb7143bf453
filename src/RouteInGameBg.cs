/*
 * Advances its Animator with the "nextState" trigger on each update and raises
 * bgSettedEventHandler updateT seconds later through CoroutineRunner's delayed call. The Animator
 * is fetched in OnEnable, so update needs the object to have been enabled first.
 */
using Assets.Modules.utils;
using System;
using UnityEngine;

[RequireComponent(typeof(Animator))]
public class RouteInGameBg : AbstractInGameBg
{
    public override event Action<AbstractInGameBg> bgSettedEventHandler;

    private Animator animator;

    public float updateT = 1f;

    public override void update()
    {
        animator.SetTrigger("nextState");
        CoroutineRunner.Instance.DelayedCall(
            onBgSetted,
            updateT);
    }

    void OnEnable()
    {
        animator = GetComponent<Animator>();
    }

    private void onBgSetted()
    {
        if (bgSettedEventHandler != null)
        {
            bgSettedEventHandler(this);
        }
    }
}
