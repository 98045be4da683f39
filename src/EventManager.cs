/// <summary>
/// The game's events: subscribed on the type, raised through the GameManager's instance. Each
/// raiser passes its EventData on to every subscriber.
/// </summary>
public class EventManager
{
    /// <summary>
    /// Each event is static, so handlers subscribe on the type and stay subscribed until they
    /// remove themselves, whichever EventManager instance raises it. Every one uses the
    /// EventController.MethodContainer delegate, which takes one EventData.
    /// </summary>
    public static event EventController.MethodContainer OnOpenFormNeededEvent;
    public static event EventController.MethodContainer OnShowWindowEvent;
    /// <summary>
    /// BaseUIController.Hide raises this with no argument, so its handlers get a null EventData and
    /// must not read from it.
    /// </summary>
    public static event EventController.MethodContainer OnHideWindowEvent;
    public static event EventController.MethodContainer OnUISwitchNeededEvent;
    public static event EventController.MethodContainer OnMapLevelClickedEvent;
    public static event EventController.MethodContainer OnPreTurnWasMadeEvent;
    public static event EventController.MethodContainer OnTurnWasMadeEvent;
    public static event EventController.MethodContainer OnResourcesChangedEvent;
    public static event EventController.MethodContainer OnShowAddResourceEffect;
    public static event EventController.MethodContainer OnShowAddMovesEffect;
    public static event EventController.MethodContainer OnShowAddUniversalPipeEffect;
    public static event EventController.MethodContainer OnChipBombCounterBlow;
    public static event EventController.MethodContainer OnCockyRabbitsNeededEvent;
    /// <summary>
    /// DailyRewardsWindowUIController raises this with the booster type under the "booster_type"
    /// key of Data, after the player's amount has already been increased.
    /// </summary>
    public static event EventController.MethodContainer OnBoosterAmountChangedEvent;
    public static event EventController.MethodContainer OnResetBoostersNeededEvent;
    public static event EventController.MethodContainer OnLivesCountChangedEvent;
    public static event EventController.MethodContainer OnPurchasedLives;
    public static event EventController.MethodContainer OnPurchaseCompleteEvent;
    /// <summary>
    /// Ads raises this only when a rewarded video was watched to the end, never when it was closed
    /// early.
    /// </summary>
    public static event EventController.MethodContainer OnRewardedVideoClosedEvent;

    /// <summary>
    /// Each raiser checks for null first, because an event with no subscribers is null and invoking
    /// it would throw a NullReferenceException. With no listener the call does nothing.
    /// </summary>
    public void CallOnOpenFormNeededEvent(EventData e = null) { if (OnOpenFormNeededEvent != null) OnOpenFormNeededEvent(e); }
    /// <summary>
    /// Handlers run one after another in the order they subscribed. An exception thrown by one
    /// stops the ones after it and reaches the raiser.
    /// </summary>
    public void CallOnShowWindowEvent(EventData e = null) { if (OnShowWindowEvent != null) OnShowWindowEvent(e); }
    /// <summary>
    /// The default null argument is passed on as it is; no raiser here fills in an empty EventData.
    /// </summary>
    public void CallOnHideWindowEvent(EventData e = null) { if (OnHideWindowEvent != null) OnHideWindowEvent(e); }
    public void CallOnUISwitchNeededEvent(EventData e = null) { if (OnUISwitchNeededEvent != null) OnUISwitchNeededEvent(e); }
    public void CallOnMapLevelClickedEvent(EventData e = null) { if (OnMapLevelClickedEvent != null) OnMapLevelClickedEvent(e); }
    public void CallOnPreTurnWasMadeEvent(EventData e = null) { if (OnPreTurnWasMadeEvent != null) OnPreTurnWasMadeEvent(e); }
    public void CallOnTurnWasMadeEvent(EventData e = null) { if (OnTurnWasMadeEvent != null) OnTurnWasMadeEvent(e); }
    public void CallOnResourcesChangedEvent(EventData e = null) { if (OnResourcesChangedEvent != null) OnResourcesChangedEvent(e); }
    public void CallOnShowAddResourceEffect(EventData e = null) { if (OnShowAddResourceEffect != null) OnShowAddResourceEffect(e); }
    public void CallOnShowAddMovesEffect(EventData e = null) { if (OnShowAddMovesEffect != null) OnShowAddMovesEffect(e); }
    public void CallOnShowAddUniversalPipeEffect(EventData e = null) { if (OnShowAddUniversalPipeEffect != null) OnShowAddUniversalPipeEffect(e); }
    public void CallOnChipBombCounterBlow(EventData e = null) { if (OnChipBombCounterBlow != null) OnChipBombCounterBlow(e); }
    public void CallOnCockyRabbitsNeededEvent(EventData e = null) { if (OnCockyRabbitsNeededEvent != null) OnCockyRabbitsNeededEvent(e); }
    public void CallOnBoosterAmountChangedEvent(EventData e = null) { if (OnBoosterAmountChangedEvent != null) OnBoosterAmountChangedEvent(e); }
    public void CallOnResetBoostersNeededEvent(EventData e = null) { if (OnResetBoostersNeededEvent != null) OnResetBoostersNeededEvent(e); }
    public void CallOnLivesCountChangedEvent(EventData e = null) { if (OnLivesCountChangedEvent != null) OnLivesCountChangedEvent(e); }
    public void CallOnPurchasedLives(EventData e = null) { if (OnPurchasedLives != null) OnPurchasedLives(e); }
    public void CallOnPurchaseCompleteEvent(EventData e = null) { if (OnPurchaseCompleteEvent != null) OnPurchaseCompleteEvent(e); }
    /// <summary>
    /// Adding an event means adding its static field and its Call method together, since a
    /// field-like event can only be invoked from inside the class that declares it.
    /// </summary>
    public void CallOnRewardedVideoClosedEvent(EventData e = null) { if (OnRewardedVideoClosedEvent != null) OnRewardedVideoClosedEvent(e); }
}
