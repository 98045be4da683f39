/*
 * Turns pointer presses into clicks on the level buttons found among this object's children in
 * Awake. Update tracks one press at a time. On the first frame the mouse button is held while the
 * pointer is not over UI, it raycasts for an interactable button and dims it. On release, it
 * clicks only if the pointer is over that same button and not over UI, then restores the button's
 * look. UpdateButtonsState gives buttons level indices in child order. GetLastOpenedLevelButton
 * maps the player's last unlocked level to a button.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class MapLevelButtonsRaycaster : MonoBehaviour
{
    private MapLevelButton[] _buttons;
    private MapLevelButton _pressedButton;

    /// <summary>
    /// True from the first held frame until release, so each press raycasts only once, when it
    /// starts.
    /// </summary>
    private bool _pressedBefore;
    private bool _touchOverUI;

    private void Awake()
    {
        _pressedButton = null;
        _pressedBefore = false;

        _buttons = GetComponentsInChildren<MapLevelButton>();
    }

    public MapLevelButton GetLastOpenedLevelButton()
    {
        // Falls back to the last button when the unlocked index is past the end of the array.
        if (Singleton<GameManager>.Instance.Player.LastUnlockedLevelNumber < _buttons.Length) 
            return _buttons[Singleton<GameManager>.Instance.Player.LastUnlockedLevelNumber];

        return _buttons[_buttons.Length - 1];
    }

    public void UpdateButtonsState()
    {
        int i = 0;

        foreach (MapLevelButton button in _buttons)
        {
            // The index follows GetComponentsInChildren order, so hierarchy order decides each
            // button's level; buttons past Consts.LEVELS_COUNT are not initialized.
            if (i < Consts.LEVELS_COUNT)
            {
                button.InitButtonWithLevel(i);
                i++;
            }
        }
    }

    private void OnEnable()
    {
        // Clears a press that was still in progress when the object was disabled.
        _pressedBefore = false;
    }

    private void Update()
    {
        bool pointerOverGameObject = false;

        // On touch devices the UI check runs on the frame a touch begins and holds for the whole
        // touch.
        if (!Input.touchSupported)
        {
            pointerOverGameObject = EventSystem.current.IsPointerOverGameObject();
        }
        else if (Input.touchSupported && Input.touchCount > 0)
        {
            if (Input.GetTouch(0).phase == TouchPhase.Began)
            {
                _touchOverUI = EventSystem.current.IsPointerOverGameObject(Input.touches[0].fingerId);
            }
            pointerOverGameObject = _touchOverUI;
        }

        if (!pointerOverGameObject)
        {
            if (Input.GetMouseButton(0) && !_pressedBefore)
            {
                // Can be null when no interactable button is under the pointer. The press is still
                // marked, so dragging onto a button afterwards does not start a new press.
                _pressedButton = GetButtonOnMouse();
                if (_pressedButton)
                    _pressedButton.SetPressed();

                _pressedBefore = true;
            }
        }

        if (Input.GetMouseButtonUp(0))
        {
            if (_pressedBefore && _pressedButton != null)
            {
                MapLevelButton button = GetButtonOnMouse();
                // Dragging off the button, or ending over UI, cancels the click but still releases
                // the visual state.
                if (!pointerOverGameObject && button == _pressedButton)
                {
                    _pressedButton.OnClick();
                }

                _pressedButton.SetReleased();
                _pressedButton = null;
            }
        
            // Reset even when nothing was pressed, so the next press can begin.
            _pressedBefore = false;
        }
    }

    private MapLevelButton GetButtonOnMouse()
    {
        // Converts the screen pointer to world space and keeps only x and y for the 2D cast.
        Vector2 mousePos = new Vector2(Camera.main.ScreenToWorldPoint(Input.mousePosition).x, Camera.main.ScreenToWorldPoint(Input.mousePosition).y);

        // A zero direction and zero distance make this a point test that returns a collider
        // overlapping the pointer.
        RaycastHit2D hit = Physics2D.Raycast(mousePos, Vector2.zero, 0);

        if (hit)
        {
            MapLevelButton btn = hit.transform.gameObject.GetComponent<MapLevelButton>();

            // Non-interactable buttons, such as locked ones, count as no hit.
            if (btn && btn.Interactable)
            {
                return btn;
            }

            return null;
        }

        return null;
    }
}
