/// <summary>
/// Event ids: the EventData name of each EventManager event that GameBoard raises.
/// </summary>
public static class EventNames
{
    /// <summary>
    /// Each value equals its constant's own name and the name of the matching EventManager event.
    /// Ads and DailyRewardsWindowUIController write the same strings as literals, so renaming one
    /// means changing those too.
    /// </summary>
    public const string OnOpenFormNeededEvent = "OnOpenFormNeededEvent";
    public const string OnUISwitchNeededEvent = "OnUISwitchNeededEvent";
    public const string OnPreTurnWasMadeEvent = "OnPreTurnWasMadeEvent";
    public const string OnTurnWasMadeEvent = "OnTurnWasMadeEvent";
    public const string OnResourcesChangedEvent = "OnResourcesChangedEvent";
    public const string OnShowAddResourceEffect = "OnShowAddResourceEffect";
    public const string OnShowAddMovesEffect = "OnShowAddMovesEffect";
    public const string OnShowAddUniversalPipeEffect = "OnShowAddUniversalPipeEffect";
    public const string OnBoosterAmountChangedEvent = "OnBoosterAmountChangedEvent";
    /// <summary>
    /// Events such as OnHideWindowEvent and OnRewardedVideoClosedEvent have no entry here.
    /// </summary>
    public const string OnResetBoostersNeededEvent = "OnResetBoostersNeededEvent";
}
