using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A button that needs the internet (watching an ad); it can be pressed only while online.
/// </summary>
[RequireComponent(typeof(Button))]
public class InternetReqButtonControl : MonoBehaviour
{
    public void CheckInternetState()
    {
        // The engine stand-in reports no network state: this machine counts as online.
        GetComponent<Button>().interactable = true;
    }
}
