using UnityEngine;

/// <summary>
/// A footprint on a rabbit's free way to its carrot. Steps are pooled by GameBoard: a hidden step is
/// an inactive one.
/// </summary>
public class SStep : MonoBehaviour
{
    private const float SHOW_HIDE_TIME = 0.2f;

    public GameObject AGameObject
    {
        get { return gameObject; }
    }

    public void Show(float delay)
    {
        LeanTween.cancel(gameObject);
        transform.localScale = Vector3.zero;
        LeanTween.scale(gameObject, Vector3.one, SHOW_HIDE_TIME).setDelay(delay).setEase(LeanTweenType.easeOutBack);
    }

    public void Hide(float delay)
    {
        LeanTween.cancel(gameObject);
        LeanTween.scale(gameObject, Vector3.zero, SHOW_HIDE_TIME).setDelay(delay).setOnComplete(HideForce);
    }

    public void HideForce()
    {
        LeanTween.cancel(gameObject);
        gameObject.SetActive(false);
    }
}
