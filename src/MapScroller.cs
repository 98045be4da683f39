/*
 * Scrolls an orthographic camera vertically over a tall map sprite by mouse drag. Offsets are kept
 * in hundredths of a world unit, and the camera's y is the offset divided by 100. Awake scales
 * this object from the screen aspect and sprite width, then derives the scroll limit. Update does
 * nothing until SetDragEnabled(true). Once enabled, a press anchors a drag, and every frame the
 * camera eases toward the clamped offset. ScrollCameraToPosition jumps without easing, and
 * ClampMaxMoveValue caps the limit at the camera's current height.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class MapScroller : MonoBehaviour
{
    public Camera ScrollCamera;
    public SpriteRenderer MapSprite;
    public MapLevelButtonsRaycaster MapLevelsController;
    
    /// <summary>
    /// Target camera height × 100, kept between 0 and _maxOffset by UpdateOffset.
    /// </summary>
    private float _offset;
    private float _mapHeight;
    private float _maxOffset;

    private Vector2 _startDragPosition;

    private bool _mouseWasPressed;
    private bool _dragging;
    private float _beforeDragOffset;

    private Vector3 _cameraStartPosition;

    /// <summary>
    /// Converts screen pixels to offset units relative to a 1920-pixel-high screen. On a 960-pixel
    /// screen, a 100-pixel drag moves 200 units, which is 2 world units.
    /// </summary>
    private float _offsetScaler;

    private bool _dragEnabled;

    private void Awake()
    {
        _cameraStartPosition = ScrollCamera.transform.position;

        _offsetScaler = 1920f / (float)Screen.height;
        // Example: orthographic size 9.6 on a 1080×1920 screen with a 1080-pixel-wide sprite gives
        // 9.6 × 200 × 1080 / 1920 / 1080 = 1.0. The next line halves that to 0.5.
        float scale = ScrollCamera.orthographicSize * 200f * (float)Screen.width / (float)Screen.height / (MapSprite.sprite.rect.width);

        scale *= 0.5f;

        gameObject.transform.localScale = new Vector3(scale, scale, 1f);

        _dragging = false;
        _mouseWasPressed = false;
        _startDragPosition = Vector2.zero;
        _offset = 0f;

        // SpriteRenderer.size in world units, times 100 and the applied scale, gives the map
        // height in offset units.
        _mapHeight = MapSprite.size.y * 100f * scale;

        // The limit is the map height minus the camera's view height, which is 2 ×
        // orthographicSize × 100.
        _maxOffset = (_mapHeight - ScrollCamera.orthographicSize * 200f);

        _dragEnabled = false;

        UpdateOffset(true);
    }

    public void SetDragEnabled(bool enabled)
    {
        _dragEnabled = enabled;

        // Disabling drops any drag in progress, so re-enabling needs a fresh press.
        if (!_dragEnabled)
        {
            _dragging = false;
            _mouseWasPressed = false;
        }
    }

    private void Update()
    {
        // While disabled there is no easing either, so the camera stays wherever it was last
        // placed.
        if (!_dragEnabled)
        {
            return;
        }
        // Shifts the map material's texture by frame count, so the scroll speed follows the frame
        // rate.
        MapSprite.material.mainTextureOffset = new Vector2(0, Time.frameCount * -0.01f);

        bool pointerOverGameObject = false;

        if (!Input.touchSupported)
        {
            pointerOverGameObject = EventSystem.current.IsPointerOverGameObject();
        }
        else if (Input.touchSupported && Input.touchCount > 0)
        {
            // The UI check runs only on the touch's first frame; a new press is also only detected
            // on a button-down frame.
            if (Input.GetTouch(0).phase == TouchPhase.Began)
            {
                pointerOverGameObject = EventSystem.current.IsPointerOverGameObject(Input.touches[0].fingerId);
            }
        }

        bool mousePressed = Input.GetMouseButtonDown(0) && !pointerOverGameObject;
        Vector2 mousePosition = Input.mousePosition;

        // A drag stores its starting pointer and offset. The offset is then computed from that
        // anchor each frame, not accumulated.
        if (!_mouseWasPressed && mousePressed)
        {
            _mouseWasPressed = true;
            _startDragPosition = mousePosition;
            _dragging = true;

            _beforeDragOffset = _offset;
        }

        if (_dragging)
        {
            // Moving the pointer down raises the offset and the camera. Example: start y 800, now
            // 700, scaler 1 gives +100, which is one world unit.
            _offset = _beforeDragOffset + (_startDragPosition.y - mousePosition.y) * _offsetScaler;
        }

        // Runs every frame, even without a drag, so the camera keeps easing toward the target.
        UpdateOffset();

        if (_mouseWasPressed && Input.GetMouseButtonUp(0))
        {
            _mouseWasPressed = false;
            _dragging = false;
        }
    }

    public void UpdateOffset(bool animated = true)
    {
        // The clamp is written back, so overshooting past either end builds up no slack.
        _offset = Mathf.Clamp(_offset, 0, _maxOffset);
        
        float offset = _offset;
        Vector3 newPosition = ScrollCamera.transform.position;
        newPosition.y = offset / 100f;

        // Moves 7 × deltaTime of the remaining distance each frame, about 12 percent at 60 fps.
        if (animated) newPosition = Vector3.Lerp(ScrollCamera.transform.position, newPosition, Time.deltaTime * 7f);

        ScrollCamera.transform.position = newPosition;
    }

    /// <summary>
    /// Leaves _offset unchanged, so while drag is enabled the next Update eases back toward it.
    /// </summary>
    public void RestoreCameraPosition()
    {
        ScrollCamera.transform.position = _cameraStartPosition;
    }

    public void ScrollCameraToPosition(float offset)
    {
        // Takes a world-space height, stores it × 100, clamps it, and places the camera without
        // easing.
        _offset = offset * 100;
        UpdateOffset(false);
    }

    public void ClampMaxMoveValue()
    {
        // Scrolling above the camera's current height is clamped from then on.
        _maxOffset = ScrollCamera.transform.position.y * 100;
    }
}
