/*
 * Gives a map cloud a random size, a looping bob of its Cloud child and a pulse of its Shadow.
 * Update adds vertical parallax based on where the object sits in the camera's viewport. Near the
 * view, the cloud moves from its start by _paralaxOffset times (viewport y − 0.5), and the shadow
 * moves the opposite way at half that amount.
 */
using UnityEngine;

[SelectionBase]
public class MapLevelsCloud : MonoBehaviour 
{
    public Camera Camera;
    public GameObject Cloud;
    public GameObject Shadow;

    private Vector3 _cloudStartPosition;
    private Vector3 _shadowStartPosition;

    private Vector3 _paralaxOffset;

    private void Awake()
    {
        // Captured before Start rescales the object; the parallax offsets are added to these
        // positions.
        _cloudStartPosition = transform.localPosition;
        _shadowStartPosition = Shadow.transform.localPosition;
    }

    private void Start()
    {
	    float randomScale = Random.Range(0.7f, 1.5f);
        transform.localScale = Vector3.one * randomScale;
        
        _paralaxOffset = new Vector3(0f, 4.4f, 0f);

        float randomDelay = Random.Range(0f, 2f);
        
        // The cloud and shadow share randomDelay, so they stay in step. A loop count of -1 with
        // ping-pong repeats forever.
        LeanTween.moveLocal(
            Cloud,
            new Vector3(0.15f, 0.2f, 1f),
            2f
        ).setDelay(
            randomDelay
        ).setLoopCount(
            -1
        ).setLoopPingPong(
        ).setEase(
            LeanTweenType.easeInOutSine
        );
        
        LeanTween.scale(
            Shadow,
            new Vector3(2.8f, 2.8f, 1f),
            2f
        ).setDelay(
            randomDelay
        ).setLoopCount(
            -1
        ).setLoopPingPong(
        ).setEase(
            LeanTweenType.easeInOutSine
        );
    }

    private void Update()
    {
        Vector3 screenPosition = Camera.WorldToViewportPoint(transform.position);

        // Applied only within a 0.2 margin around the view; outside it, the cloud keeps its last
        // position.
        if (screenPosition.y >= -0.2f && screenPosition.y <= 1.2f)
        {
            // Example: viewport y 1.0 becomes 0.5, so the cloud rises 2.2 units and the shadow
            // drops 1.1.
            screenPosition.y -= 0.5f;

            transform.localPosition = _cloudStartPosition + _paralaxOffset * screenPosition.y;

            Shadow.transform.localPosition = _shadowStartPosition - _paralaxOffset * screenPosition.y * 0.5f;
        }
    }
}
