/// <summary>
/// The boosters a free booster popup can give; a value is the index into the parallel lists of
/// FreeBoosterType, so the order must stay the same as there.
/// </summary>
public enum FreeBoosterEnum
{
    hammer,
    bailer,
    colorBomb,
    cannonHor,
    swapElements,
    gun
}
