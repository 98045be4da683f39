/*
 * Spends the player's coins on a named pack. The price comes from a fixed name-to-cost table, and
 * the coins are deducted and the purchase handed to the game manager's IAP manager only when the
 * balance covers it.
 */
using UnityEngine;

public class RallazoPurchaseManager : MonoBehaviour
{
    bool activate;
    int productCost;
    public void ActivateRallazoPurchase(string productName)
    {
        productCost = GetItemCosts(productName);

        // An equal balance is enough: 25 coins buys a 25-coin pack and leaves 0.
        if (Singleton<GameManager>.Instance.Player.PlayerCoins >= productCost)
        {
            Singleton<GameManager>.Instance.Player.PlayerCoins -= productCost;
            Singleton<GameManager>.Instance.IAPManager.OnPurchaseProduct(productName);
        }
        else Debug.Log("Not enough money");
    }

    public int GetItemCosts(string itemName)
    {
        var cost = 0;
        switch (itemName)
        {
            case "allinpack":
                cost = 50;
                break;
            case "hammerpack":
                cost = 25;
                break;
            case "rocketpack":
                cost = 25;
                break;
            case "swappack":
                cost = 25;
                break;
        }
        // Any name not in the table keeps the starting cost of 0.
        return cost;
    }
}
