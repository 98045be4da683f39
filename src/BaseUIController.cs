using UnityEngine;

/// <summary>
/// Base of every window: GameFlow activates it, calls OpenForm and, when that returns true, Show.
/// By default a window slides in from START_POSITION to STOP_POSITION and back out on Hide.
/// </summary>
public class BaseUIController : MonoBehaviour
{
    /// <summary>True from the start of Show or Hide until its tween ends; input is ignored meanwhile.</summary>
    protected bool _isHiding;
    /// <summary>Delay before the show tween; a negative value selects UIConsts.SHOW_DELAY_TIME.</summary>
    protected float _delayBeforeShow = -1f;

    private RectTransform _myRect;

    /// <summary>True while the window is fully shown.</summary>
    public bool Active { get; protected set; }

    /// <summary>Found on first use, as some windows never call ReInit.</summary>
    protected RectTransform myRect
    {
        get
        {
            if (_myRect == null)
                ReInit();
            return _myRect;
        }
    }

    protected virtual void Awake()
    {
        ReInit();
        gameObject.SetActive(false);
    }

    protected virtual void OnDestroy()
    {
        LeanTween.cancel(gameObject);
    }

    protected void ReInit()
    {
        _myRect = GetComponent<RectTransform>();
    }

    /// <summary>Shrinks the window to fit its canvas when the screen is too small for it.</summary>
    protected void TryRescale()
    {
        Rect canvas = transform.parent.GetComponent<RectTransform>().rect;
        Rect window = myRect.rect;
        float scale = 1f;
        if (window.width > canvas.width)
            scale = canvas.width / window.width;
        if (window.height * scale > canvas.height)
            scale = canvas.height / window.height;
        transform.localScale = new Vector3(scale, scale, 1f);
    }

    /// <summary>A press outside the window's rect, while it is shown and on top, calls OnClickedOutside.</summary>
    protected void TryClickedOutside()
    {
        GameFlow flow = Singleton<GameManager>.Instance.GameFlow;
        if (Active && Input.GetMouseButtonDown(0) && flow.IsTopWindow(this)
            && !RectTransformUtility.RectangleContainsScreenPoint(myRect, Input.mousePosition, flow.GetUICamera()))
        {
            OnClickedOutside();
        }
    }

    protected virtual void OnClickedOutside()
    {
        EscapeOnClick();
    }

    /// <summary>Stops the tweens left from an earlier show or hide.</summary>
    protected void Reset()
    {
        LeanTween.cancel(gameObject);
    }

    public virtual bool OpenForm(EventData e)
    {
        return true;
    }

    /// <summary>Returns true when Escape was handled; it is swallowed while a tween runs.</summary>
    public virtual bool EscapeOnClick()
    {
        if (!_isHiding)
            Hide();
        return true;
    }

    public virtual void Show()
    {
        _isHiding = true;
        Active = false;
        Reset();

        myRect.anchoredPosition3D = UIConsts.START_POSITION;

        float delay = _delayBeforeShow;
        if (delay < 0f)
            delay = UIConsts.SHOW_DELAY_TIME;

        LeanTween.delayedCall(delay, () => {
            MusicManager.playSound("popup_show_hide");
        });

        LeanTween.value(gameObject, UIConsts.START_POSITION, UIConsts.STOP_POSITION, UIConsts.SHOW_TWEEN_TIME)
            .setEase(UIConsts.SHOW_EASE)
            .setDelay(delay)
            .setOnUpdate((Vector3 val) => {
                myRect.anchoredPosition3D = val; })
            .setOnComplete(() => {
                _isHiding = false;
                Active = true;
                OnShowed();
            });
    }

    protected virtual void OnShowed()
    {
    }

    public virtual void Hide()
    {
        _isHiding = true;
        Reset();

        LeanTween.delayedCall(UIConsts.HIDE_DELAY_TIME, () => {
            MusicManager.playSound("popup_show_hide");
        });

        Singleton<GameManager>.Instance.EventManager.CallOnHideWindowEvent();

        LeanTween.value(gameObject, myRect.anchoredPosition3D, UIConsts.START_POSITION, UIConsts.HIDE_TWEEN_TIME)
            .setEase(UIConsts.HIDE_EASE)
            .setDelay(UIConsts.HIDE_DELAY_TIME)
            .setOnUpdate((Vector3 val) => {
                myRect.anchoredPosition3D = val; })
            .setOnComplete(() => {
                gameObject.SetActive(false);
                Active = false;
                _isHiding = false;
            });
    }
}
