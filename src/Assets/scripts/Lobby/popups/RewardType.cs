namespace Assets.scripts.lobby.popups
{
    /// <summary>
    /// The resource a win popup pays the reward in: Money and Coin both pay "coins" (by different
    /// formulas), Gold pays "gold".
    /// </summary>
    public enum RewardType
    {
        Money,
        Gold,
        Coin
    }
}
