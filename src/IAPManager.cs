/*
 * Turns a bought product name into boosters on the player, saves the data, then announces the
 * purchase to listeners.
 */
using MELDENEX;

/// <summary>
/// Hands out a bought pack (RallazoPurchaseManager has taken its coins) and raises
/// OnPurchaseCompleteEvent.
/// </summary>
public class IAPManager
{
    public void OnPurchaseProduct(string productName)
    {
        // Each pack adds one booster type; allinpack adds all three. An unlisted name adds nothing
        // but is still saved and announced.
        switch (productName)
        {
            case "hammerpack":
                AddBoosters(EBoosterType.DestroySelected);
                break;
            case "rocketpack":
                AddBoosters(EBoosterType.DestroyRandomX);
                break;
            case "swappack":
                AddBoosters(EBoosterType.Swap2);
                break;
            case "allinpack":
                AddBoosters(EBoosterType.DestroySelected);
                AddBoosters(EBoosterType.DestroyRandomX);
                AddBoosters(EBoosterType.Swap2);
                break;
        }
        // Saves locally and to cloud save before the event fires, so the new boosters are stored
        // before listeners react.
        Singleton<GameManager>.Instance.Settings.FastSave();

        EventData eventData = new EventData("OnPurchaseCompleteEvent");
        eventData.Data["product"] = productName;
        Singleton<GameManager>.Instance.EventManager.CallOnPurchaseCompleteEvent(eventData);
    }

    private void AddBoosters(EBoosterType booster)
    {
        // BoostersAmount is indexed by the enum's integer value and gets Consts.BOOSTER_BUY_AMOUNT
        // more per pack.
        Singleton<GameManager>.Instance.Player.BoostersAmount[(int)booster] += Consts.BOOSTER_BUY_AMOUNT;
    }
}
