using UnityEngine;

/// <summary>
/// Debug text on the board screen; GameBoard only keeps a reference to it.
/// </summary>
public class UIDebugText : MonoBehaviour
{
}
