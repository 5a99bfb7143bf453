/*
 * A variant of the level hint condition whose check always returns false, so its hint popup never
 * qualifies.
 */
using Assets.scripts.JewelBay.Controllers.LobbyPopupConditions;

public class WebGLHintAfterLvlCondition : HintAfterLvlCondition
{
    public override bool CheckCondition()
    {
        return false;
    }

}
