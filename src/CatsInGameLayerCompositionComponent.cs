/*
 * A subclass of InGameLayerCompositionComponent that adds nothing to it.
 */
using UnityEngine;
using Assets.scripts.JewelBay.Controls;
using Assets.Scripts.inGame.winCondition;

public class CatsInGameLayerCompositionComponent : InGameLayerCompositionComponent
{
}
