/*
 * Clamps the assigned scroller's maximum movement when a particular collider enters this trigger.
 */
using UnityEngine;

public class ScrollStopPositionHandler : MonoBehaviour
{
    #region public fields
    public MapScroller scroller;
    #endregion public fields

    #region Next methods are special unity methods

    private void OnTriggerEnter(Collider other)
    {
        // The match is on the exact object name, so renaming that object stops the clamp.
        if (other.gameObject.name == "StopCameraPositionController")
            scroller.ClampMaxMoveValue();
    }

    #endregion Next methods are special unity methods

}
