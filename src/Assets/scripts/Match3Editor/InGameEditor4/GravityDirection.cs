namespace Assets.scripts.Match3Editor.InGameEditor4
{
    /// <summary>
    /// Gravity of a cell position before its gravity element is read. NONE is the grid's default,
    /// the value a level without a gravity field loads as (down).
    /// </summary>
    public enum GravityDirection
    {
        NONE = 0
    }
}
