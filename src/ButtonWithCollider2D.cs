/*
 * Limits UI raycast hits on this element to the shape of its 2D collider instead of its whole
 * rectangle.
 */
using UnityEngine;
using UnityEngine.EventSystems;

[RequireComponent(typeof(RectTransform), typeof(Collider2D))]
public class ButtonWithCollider2D : MonoBehaviour, ICanvasRaycastFilter
{
    private Collider2D myCollider;
    private RectTransform rectTransform;


    void Awake()
    {
        myCollider = GetComponent<Collider2D>();
        rectTransform = GetComponent<RectTransform>();
    }
    public bool IsRaycastLocationValid(Vector2 screenPos, Camera eventCamera)
    {
        Vector3 worldPos = Vector3.zero;
        // The screen point is first projected onto the RectTransform's plane; a point that cannot
        // be projected is rejected without testing the collider.
        bool isValid = RectTransformUtility.ScreenPointToWorldPointInRectangle(rectTransform, screenPos, eventCamera, out worldPos);
        if (isValid)
            isValid = myCollider.OverlapPoint(worldPos);
        return isValid;
    }
}
