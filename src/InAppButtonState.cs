using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A shop button that can be pressed only while its pack is for sale.
/// </summary>
[RequireComponent(typeof(Button))]
public class InAppButtonState : MonoBehaviour
{
    public void SetPurchaseAvailable(bool available)
    {
        GetComponent<Button>().interactable = available;
    }
}
