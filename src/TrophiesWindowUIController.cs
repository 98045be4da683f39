/*
 * Runs the trophy list window. ReinitList stacks the scroll content's children top-down and keeps
 * only those whose UpdateTrophy returns true. ShowCurrentQuest jumps the scroll to the player's
 * current quest, while SelectItem sets a target that Update eases toward. Clicking a quest fills
 * the popup with the reward from XML trophy data. Show and Hide fade a CanvasGroup, and the hide
 * event fires once the fade ends.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections.Generic;

public class TrophiesWindowUIController : BaseUIController {
    CanvasGroup _canvasGroup;
    public GameObject ScrollObject;

    /// <summary>
    /// Not a pixel distance here, but a multiplier on how fast Update eases toward the target.
    /// </summary>
    const float SLIDE_DELTA_TO_CHANGE_PAGE = 50.0f;

    /// <summary>
    /// Set by SelectItem and cleared by Update once the scroll is within 0.001 of _targetV.
    /// </summary>
    private bool _lerpV;
    private ScrollRect _scrollRect;
    private float _targetV;

    private List<TrophyItem> _items;
    float _border;
    float _containerHeight;
    private RectTransform _contentTransform;
    public QuestInfoPopup QuestPopup;
    /// <summary>
    /// An index into _items, the kept trophies. A value of -1 makes Update select the last item.
    /// </summary>
    int _currentSelected;

    public int SelectedItemNumber
    {
        get { return _currentSelected; }
        set { _currentSelected = value; }
    }

    /// <summary>
    /// The list is rebuilt on every opening through ShowCurrentQuest.
    /// </summary>
    public override bool OpenForm(EventData e) {
        TryRescale();

        ShowCurrentQuest();
        return true;
    }

    protected override void Awake() {
        gameObject.SetActive(false);
        _canvasGroup = gameObject.GetComponent<CanvasGroup>();
        _canvasGroup.alpha = 0.0f;
    }

    private void ButtonHomeOnClick() {
        Hide();
        // CurrentMenu is set before the switch event, as in the other windows.
        Singleton<GameManager>.Instance.CurrentMenu = UISetType.MainMenu;

        EventData mnEventData = new EventData("OnUISwitchNeededEvent");
        mnEventData.Data["setid"] = UISetType.MainMenu;
        Singleton<GameManager>.Instance.EventManager.CallOnUISwitchNeededEvent(mnEventData);
    }


    public override void Show() {
        myRect.anchoredPosition3D = UIConsts.STOP_POSITION;
        _canvasGroup.interactable = false;

		_canvasGroup.alpha = 0.0f;
		_isHiding = true;
		Active = false;

		LeanTween.value(gameObject, _canvasGroup.alpha, 1.0f, UIConsts.SHOW_TWEEN_TIME)
			.setOnUpdate((float val) => {
				_canvasGroup.alpha = val; }
			)
			.setOnComplete(() => {
				_isHiding = false;
				Active = true;
				_canvasGroup.interactable = true;
				OnShowed();
			}
		);
    }

    public override void Hide() {
        _isHiding = true;
        _canvasGroup.interactable = false;

        LeanTween.value(gameObject, _canvasGroup.alpha, 0.0f, UIConsts.HIDE_TWEEN_TIME)
			.setOnUpdate((float val) => {
				_canvasGroup.alpha = val; }
			)
            .setOnComplete(() => {
                Singleton<GameManager>.Instance.EventManager.CallOnHideWindowEvent(null);
                gameObject.SetActive(false);
                Active = false;
                _isHiding = false;
            }
        );
    }

    public override bool EscapeOnClick() {
        if (_isHiding) {
            return true;
        }

        Hide();
        return true;
    }

    public void ShowCurrentQuest() {
        ReinitList();
        int quest = Singleton<GameManager>.Instance.Player.CurrentQuest;
        // The quest index is checked against kept items only, since ReinitList drops trophies
        // whose update fails.
        if (quest < _items.Count)
        {
            // With a 400-high viewport, _border is -100. Five kept 100-high items sit at y -100 to
            // -500, and _containerHeight is -700. The divisor is -200+700=500. For quest 2 at
            // y=-300, the result is 1-200/500=0.6.
            _targetV = 1 - (_border - _items[quest].GetComponent<RectTransform>().anchoredPosition.y) / (_border * 2 - _containerHeight);
            // Unlike SelectItem, this jumps straight to the position with no easing.
            _scrollRect.verticalNormalizedPosition = _targetV;

            _currentSelected = quest;
        }
        else
            Debug.Log("index is greater than items count");
    }
    void Update()
    {
        // The -1 sentinel is resolved here, to the last kept item.
        if (_currentSelected == -1)
            SelectItem(_items.Count - 1);
        if (_lerpV)
        {
            // The lerp factor is 50 × elasticity × frame time. With elasticity 0.1 and a 0.02 s
            // frame, the scroll closes 10% of the remaining gap each frame.
            _scrollRect.verticalNormalizedPosition = Mathf.Lerp(_scrollRect.verticalNormalizedPosition, _targetV, SLIDE_DELTA_TO_CHANGE_PAGE * _scrollRect.elasticity * Time.deltaTime);
            if (Mathf.Abs(_scrollRect.verticalNormalizedPosition - _targetV) < 0.001f)
            {
                _lerpV = false;
                // Snapping and StopMovement end the ease cleanly, so leftover scroll velocity does
                // not drift away from the target.
                _scrollRect.verticalNormalizedPosition = _targetV;
                _scrollRect.StopMovement();
            }
        }
    }

    public void OnScroll()
    {
        print("OnScroll");
    }

    public void SelectItem(int index)
    {
        if (index > -1 && index < _items.Count)
        {
            // The first and last items pin to the top (1) and bottom (0). A middle item at y=-300
            // with _containerHeight -700 gives 1-(-50/-700), about 0.93.
            if (index == 0)
                _targetV = 1;
            else if (index == _items.Count - 1)
                _targetV = 0;
            else
                _targetV = 1 - (_containerHeight * 0.5f - _items[index].GetComponent<RectTransform>().anchoredPosition.y) / (_containerHeight);

            _lerpV = true;
            SelectedItemNumber = index;
        }
    }

    public void ScrollToTopForce()
    {
        SelectItem(0);
    }

    int FindNearestItem(float f)
    {
        float distanceToNearest = float.PositiveInfinity;
        int num = 0;
        for (int i = 0; i < _items.Count; ++i)
        {
            if (Mathf.Abs(_items[i].GetComponent<RectTransform>().anchoredPosition.y - f) < distanceToNearest)
            {
                distanceToNearest = Mathf.Abs(_items[i].GetComponent<RectTransform>().anchoredPosition.y - f);
                num = i;
            }

        }
        return num;
    }

    public void ReinitList()
    {
        float itemHeight = 0.0f;
        _scrollRect = ScrollObject.GetComponent<ScrollRect>();
        _contentTransform = _scrollRect.content.GetComponent<RectTransform>();
        // A negative quarter of the viewport height, used as padding above the first item and
        // below the last.
        _border = _scrollRect.GetComponent<RectTransform>().rect.height * -0.25f;
        _containerHeight = _border;
        _items = new List<TrophyItem>();
        int i = 0;
        foreach (Transform child in _scrollRect.content.transform)
        {
            RectTransform rt = child.GetComponent<RectTransform>();
            // Heights are negative because the layout grows downward in negative y.
            itemHeight = -rt.rect.height;
            rt.anchoredPosition = new Vector2(0.0f, _containerHeight);
            var t = child.GetComponent<TrophyItem>();
            // The trophy type is the child index plus one. Skipped children still count, so types
            // follow sibling order.
            if (t.UpdateTrophy((ETrophyType)(i + 1)))
            {
                _containerHeight += itemHeight;
                _items.Add(t);
            }
            ++i;
        }
        _containerHeight += _border;

        // Abs is needed because _containerHeight accumulates as a negative value.
        _contentTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, Mathf.Abs(_containerHeight));
    }

    public void QuestButtonOnClick(UnityEngine.Object obj)
    {
        // A cast from an object that is not a TrophyItem throws InvalidCastException.
        TrophyItem tr = (TrophyItem)obj;
        TrophyData trData = Singleton<GameManager>.Instance.GameData.XMLtrophiesData[tr.Id];
        // The reward comes from the XML trophy data for the item's Id, and the title from the
        // item's displayed name.
        QuestPopup.Init(trData.Reward, tr.NameText.text);
        QuestPopup.Show();
    }
}
