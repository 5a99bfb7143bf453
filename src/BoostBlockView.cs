/*
 * View for a boost block. When its destroy event fires, it unlocks the linked skill button's
 * toggle if one is set, and raises ReadyToSubDamage so BoostBlock can resume sub-cell damage,
 * before the base destroy handling runs.
 */
using System;
using Assets.modules.Sounds;
using Assets.Modules.utils;
using Assets.Modules.utils.singletone;
using Assets.scripts.inGame;
using Assets.scripts.inGame.boosts;
using Assets.scripts.inGame.gridElement.blocks.behaviour;
using Assets.scripts.inGame.gridElement.blocks.view;
using UnityEngine;

public class BoostBlockView : BlockView {
    [Header("Boost Block Fields")]
    public SkillButtonView boost;

    public event Action ReadyToSubDamage;

    protected override void OnDestroyEvent()
    {
        ReadyToDestroy();
        base.OnDestroyEvent();
    }

    void ReadyToDestroy()
    {
        if (boost != null)
        {
            boost._isLockToggle.value = false;
        }
        if (ReadyToSubDamage != null)
        {
            ReadyToSubDamage();
        }
    }
}
