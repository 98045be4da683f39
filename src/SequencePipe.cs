using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One chip of the pair shown in the queue panel: the colour to match next.
/// </summary>
public class SequencePipe : MonoBehaviour
{
    private const float CHANGE_TIME = 0.15f;

    public Image Icon;

    [HideInInspector]
    public int AColor;

    private Vector3 _scale = Vector3.one * QueuePanel.PIPES_SCALE;

    /// <summary>
    /// Shows the chip with the new colour; unless forced it shrinks away and pops back in it.
    /// </summary>
    public void UpdateType(int color, bool force)
    {
        AColor = color;
        gameObject.SetActive(true);
        LeanTween.cancel(gameObject);

        if (force) {
            SetSprite();
            transform.localScale = _scale;
            return;
        }

        LeanTween.scale(gameObject, Vector3.zero, CHANGE_TIME).setOnComplete(() => {
            SetSprite();
            LeanTween.scale(gameObject, _scale, CHANGE_TIME).setEase(LeanTweenType.easeOutBack);
        });
    }

    private void SetSprite()
    {
        Icon.sprite = Singleton<GameManager>.Instance.Game.GetSprite("chip_" + AColor);
    }
}
