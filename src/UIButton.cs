using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A window button that can be switched off.
/// </summary>
[RequireComponent(typeof(Button))]
public class UIButton : MonoBehaviour
{
    public void Disable()
    {
        GetComponent<Button>().interactable = false;
    }
}
