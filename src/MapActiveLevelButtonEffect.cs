/*
 * Pulses the glow object forever between its starting scale and 80 percent of it, easing with a
 * sine curve.
 */
using UnityEngine;

public class MapActiveLevelButtonEffect : MonoBehaviour
{
    public GameObject GlowCircle;

    private void Start()
    {
        var targetScale = GlowCircle.transform.localScale;
        targetScale *= 0.8f;
        LeanTween.scale(GlowCircle, targetScale, 0.7f).setLoopCount(-1).setLoopPingPong().setEase(LeanTweenType.easeInOutSine);
    }
}
