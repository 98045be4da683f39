using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The moves left in a leveled game ("12", or "12+3" with additional moves). It sits on its own
/// canvas, which a tutorial lifts over the dimmed screen while highlighting it.
/// </summary>
public class MovesPanel : MonoBehaviour
{
    private const float HIGHLIGHT_SCALE = 1.15f;
    private const float HIGHLIGHT_TIME = 0.4f;

    public Text AText;

    private Canvas _canvas;

    private void Awake()
    {
        _canvas = GetComponent<Canvas>();
        EventManager.OnTurnWasMadeEvent += OnTurnWasMade;
    }

    private void OnDestroy()
    {
        EventManager.OnTurnWasMadeEvent -= OnTurnWasMade;
    }

    public void SetAmountForce(int moves, int additional)
    {
        AText.text = additional > 0 ? moves + "+" + additional : moves.ToString();
    }

    public void PlayHighlightAnimation()
    {
        _canvas.sortingLayerName = "UIEffects";
        LeanTween.cancel(gameObject);
        LeanTween.scale(gameObject, Vector3.one * HIGHLIGHT_SCALE, HIGHLIGHT_TIME).setEase(LeanTweenType.easeInOutSine).setLoopPingPong();
    }

    public void PlayUnighlightAnimation()
    {
        _canvas.sortingLayerName = "UI";
        LeanTween.cancel(gameObject);
        transform.localScale = Vector3.one;
    }

    private void OnTurnWasMade(EventData e)
    {
        GameBoard game = Singleton<GameManager>.Instance.Game;
        SetAmountForce(game.MovesLeft, game.AdditionalMovesLeft);
    }
}
