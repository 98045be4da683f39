/*
 * Drives a horizontal ScrollRect of level pages, with snapping and a row of page indicator dots.
 * ReinitList lays the pages side by side and sets the scroll rect, page list and geometry that
 * SelectItem, FindNearestItem and the drag handlers read, so it has to run before any of them. A
 * drag of at least 50 pixels turns one page, and slow free scrolling snaps to the nearest page.
 * SelectItem stores a normalized target that Update eases toward each frame, and
 * UpdatePagesProgress lights the dot that matches _currentSelected.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Collections.Generic;

public class LevelSelectionButtons : MonoBehaviour, IBeginDragHandler, IEndDragHandler, IDragHandler {
    /// <summary>
    /// Horizontal pointer travel, in screen pixels, needed to turn a page.
    /// </summary>
    private const float SLIDE_DELTA_TO_CHANGE_PAGE = 50f;

    /// <summary>
    /// True while Update is easing the scroll toward _targetH.
    /// </summary>
    private bool _lerpH;
    private bool _inDragMode;
    private ScrollRect _scrollRect;
    /// <summary>
    /// Normalized horizontal scroll position of the selected page, from 0 at the first page to 1 at
    /// the last.
    /// </summary>
    private float _targetH;
    /// <summary>
    /// Half the viewport width, used as padding before the first page and after the last.
    /// </summary>
    private float _border;
    private float _containerWidth;
    private int _currentSelected;
    private Vector3 _scale;

    public Sprite PagesProgressOff;
    public Sprite PagesProgressOn;

    public RectTransform PagesProgressContainer;
    private List<Image> _pagesProgressPoints = new List<Image>();

    /// <summary>
    /// When set, drag direction and distance turn pages, on top of snapping to the nearest page.
    /// </summary>
    private bool _slideToDirection = true;
    /// <summary>
    /// When set, OnDrag turns the page as soon as the distance is reached, without waiting for
    /// release.
    /// </summary>
    private bool _slideToDirectionOnDistanceReached;
    private float _startX;

    private List<LevelPage> _items;
    private RectTransform _contentTransform;

    void Awake() {
        // Ceiling division gives the dot count: 30 levels at 12 per page gives (30+11)/12 = 3.
        CreatePagesProgress((Consts.LEVELS_COUNT + LevelPage.BUTTONS_COUNT - 1) / LevelPage.BUTTONS_COUNT);
    }

    /// <summary>
    /// Integer division: level 25 is on page 2.
    /// </summary>
    private int LevelToPage(int alevel) {
        return alevel / LevelPage.BUTTONS_COUNT;
    }

    public void ShowCurrentPage() {
        ReinitList();
        int index = LevelToPage(Singleton<GameManager>.Instance.Player.CurrentLevel);
        if (index < _items.Count) {
            // With an 800-wide viewport (_border 400) and three 800-wide pages at x 400, 1200 and
            // 2000, content width is 2400, so page 1 gives (400-1200)/(800-2400) = 0.5.
            _targetH = (_border - _items[index].GetComponent<RectTransform>().anchoredPosition.x) / (_border * 2 - _containerWidth);
            // Applied at once instead of eased, because _lerpH is not set.
            _scrollRect.horizontalNormalizedPosition = _targetH;
            _currentSelected = index;
            UpdatePagesProgress();
        }
        else {
            Debug.Log("index is greater than items count");
        }
    }

    public void OnBeginDrag(PointerEventData data) {
        // OnDrag clears pointerDrag before calling back here on a forced page turn. This return
        // then leaves drag mode off and keeps the _startX that OnEndDrag just stored.
        if (data.pointerDrag == null) {
            return;
        }
        _inDragMode = true;
        // Stops any running snap so the pointer controls the scroll.
        _lerpH = false;
        if (_slideToDirection) {
            _startX = data.position.x;
        }
    }

    public void OnEndDrag(PointerEventData data) {
        _inDragMode = false;

        if (_slideToDirection) {
            float x = data.position.x;

            if (Mathf.Abs(x - _startX) >= SLIDE_DELTA_TO_CHANGE_PAGE) {
                // A leftward move advances to the next page. On the last page it re-snaps to the
                // nearest page instead.
                if (x < _startX) {
                    if (_currentSelected < _items.Count - 1) {
                        MusicManager.playSound("levels_page_changed");
                        SelectItem(_currentSelected + 1);
                    }
                    else {
                        // Content x goes negative as the view scrolls right, so its absolute value
                        // is the offset that FindNearestItem compares.
                        SelectItem(FindNearestItem(Mathf.Abs(_contentTransform.anchoredPosition.x)));
                    }
                }
                else {
                    if (_currentSelected > 0) {
                        MusicManager.playSound("levels_page_changed");
                        SelectItem(_currentSelected - 1);
                    }
                    else {
                        SelectItem(FindNearestItem(Mathf.Abs(_contentTransform.anchoredPosition.x)));
                    }
                }
            }

            // Resets the reference so the next forced turn measures its distance from here.
            _startX = x;
        }
    }

    public void OnDrag(PointerEventData data) {
        if (_slideToDirection && _slideToDirectionOnDistanceReached) {
            float x = data.position.x;

            if (Mathf.Abs(x - _startX) >= SLIDE_DELTA_TO_CHANGE_PAGE) {
                // Ends the gesture as a page turn, then starts measuring again from the current
                // point.
                OnEndDrag(data);
                data.pointerDrag = null;
                OnBeginDrag(data);
            }
        }
    }


    void Update() {
        if (_lerpH) {
            // Each frame covers the fraction 50*elasticity*deltaTime of the remaining gap:
            // elasticity 0.1 at 60 fps covers about 8% per frame.
            _scrollRect.horizontalNormalizedPosition = Mathf.Lerp(_scrollRect.horizontalNormalizedPosition, _targetH, 50 * _scrollRect.elasticity * Time.deltaTime);
            // Within 0.001 the position is set exactly. Movement is then clamped and the velocity
            // cleared, so inertia cannot carry the view off the page.
            if (Mathf.Abs(_scrollRect.horizontalNormalizedPosition - _targetH) < 0.001f) {
                _scrollRect.horizontalNormalizedPosition = _targetH;
                _lerpH = false;
                _scrollRect.movementType = ScrollRect.MovementType.Clamped;
                _scrollRect.StopMovement();
            }
        }

        // A horizontal axis input adds 200 velocity per unit each frame, and the ScrollRect's
        // inertia moves the pages.
        if (Input.GetAxis("Horizontal") != 0) {
            _scrollRect.velocity += new Vector2(Input.GetAxis("Horizontal") * 200, 0);
        }
    }

    public void ScrollViewOnValueChanged(Vector2 pos) {
        RescaleItems();
        // Elastic while moving. Update switches back to Clamped once a snap settles.
        _scrollRect.movementType = ScrollRect.MovementType.Elastic;
        if (_inDragMode || _lerpH) {
            return;
        }

        // Snaps only once free inertia has slowed below 40 but has not stopped (above 1), so a
        // fling ends on a page.
        if (Mathf.Abs(_scrollRect.velocity.x) < 40) {
            if (Mathf.Abs(_scrollRect.velocity.x) > 1) {
                SelectItem(FindNearestItem(Mathf.Abs(_contentTransform.anchoredPosition.x)));
            }
        }
    }

    public void OnScroll() {
        print("OnScroll");
    }

    public void SelectItem(int i) {
        if (i < _items.Count) {
            // Same mapping as ShowCurrentPage, but Update eases toward it.
            _targetH = (_border - _items[i].GetComponent<RectTransform>().anchoredPosition.x) / (_border * 2 - _containerWidth);
            _lerpH = true;
            _currentSelected = i;
            UpdatePagesProgress();
        }
        else {
            Debug.Log("index is greater than items count");
        }
    }

    private void RescaleItems() {
    }

    private int FindNearestItem(float f) {
        // Returns the page whose offset lies closest to f. With no pages it returns 0.
        float val = float.PositiveInfinity;
        int m = 0;
        // Pages sit _border further in than the scroll offset that shows them.
        for (int i = 0; i < _items.Count; i++) {
            if (Mathf.Abs(_items[i].GetComponent<RectTransform>().anchoredPosition.x - _border - f) < val) {
                val = Mathf.Abs(_items[i].GetComponent<RectTransform>().anchoredPosition.x - _border - f);
                m = i;
            }
        }
        return m;
    }

    public void ReinitList() {
        float width = 0f;
        _scale = new Vector3(1, 1, 1);

        _scrollRect = GetComponent<ScrollRect>();
        _contentTransform = _scrollRect.content.GetComponent<RectTransform>();
        _border = GetComponent<ScrollRect>().GetComponent<RectTransform>().rect.width * 0.5f;
        // Starts at the left padding and works as a running x cursor for placing pages.
        _containerWidth = _border;
        _items = new List<LevelPage>();

        int i = 0;
        foreach (Transform t in _scrollRect.content.transform) {
            RectTransform rt = t.GetComponent<RectTransform>();

            width = rt.rect.width;

            // Each page goes at the cursor x and at minus half the content height.
            rt.anchoredPosition = new Vector2(_containerWidth, _contentTransform.rect.height * -0.5f);
            _containerWidth += width;

            LevelPage cs = t.GetComponent<LevelPage>();
            // i is the page number, so the order of the children in the hierarchy sets which
            // levels each page shows.
            cs.PrepareButtons(i);

            _items.Add(cs);

            i ++;
        }

        // The final width equals the last page's x plus _border (2000 + 400 = 2400 in the example
        // above), which the normalized-position formula relies on.
        _containerWidth += _border - width;
        _contentTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, _containerWidth);
    }

    private void CreatePagesProgress(int pagesCount) {
        float pointOffset = 40f;

        // Centers the dots: three dots 40 apart start at -60 + 20 = -40, giving -40, 0 and 40.
        float startX = -(pagesCount * pointOffset / 2f) + pointOffset / 2f;
        for (int i = 0; i < pagesCount; i++) {
            GameObject point = new GameObject();
            RectTransform pointRect = point.AddComponent<RectTransform>();
            point.transform.SetParent(PagesProgressContainer, false);
            var pointImage = point.AddComponent<Image>();
            _pagesProgressPoints.Add(pointImage);

            point.transform.localPosition = new Vector3(startX + i * pointOffset, 0, 0);
        }
        // Runs from Awake, so dot 0 is lit because _currentSelected starts at 0.
        UpdatePagesProgress();
    }

    private void UpdatePagesProgress() {
        for (int i = 0; i < _pagesProgressPoints.Count; i++) {
            if (i == _currentSelected) {
                _pagesProgressPoints[i].sprite = PagesProgressOn;
            }
            else {
                _pagesProgressPoints[i].sprite = PagesProgressOff;
            }
            // Sizes each dot to the pixel size of its assigned sprite.
            _pagesProgressPoints[i].SetNativeSize();
        }

        // Moves the dot row to the end of its parent's children so it draws above its siblings.
        PagesProgressContainer.SetAsLastSibling();
    }


}
