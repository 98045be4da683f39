/*
 * Map button for one level. InitButtonWithLevel reads the player's state for that level from
 * GameManager and picks one of three looks. The last unlocked level is Active; otherwise a locked
 * level is Locked, and a completed or visited one is Passed. A level that matches none of these
 * keeps its previous look. SetButtonState swaps the sprite, shows the number only on interactable
 * buttons, and creates or destroys the glow effect child. MapLevelButtonsRaycaster drives the
 * press visuals and the click through SetPressed, SetReleased and OnClick.
 */
using UnityEngine;

[SelectionBase]
public class MapLevelButton : MonoBehaviour 
{
    /// <summary>
    /// Values are used as indices into StateIcons, so that array must be ordered Active, Locked,
    /// Passed.
    /// </summary>
    private enum StateIconsIndex
    {
        Active,
        Locked,
        Passed
    }
    
    // -- Prefabs -- //

    public GameObject SunburstPrefab;
    public GameObject ActiveButtonEffectPrefab;
    
    // -- Gameobjects -- //

    public SpriteRenderer ButtonSprite;
    public MapLevelNumber LevelNumberDigits;
	
    // -- Assets -- //

    public Sprite[] StateIcons;

    // -- Others -- //

    public bool Interactable;
    /// <summary>
    /// Zero-based level index; it is sent with the click event and shown on the button as Level +
    /// 1.
    /// </summary>
    public int Level;

    private GameObject _activeEffect;
	
    public void InitButtonWithLevel(int level)
    {
        Level = level;

        MELDENEX.LevelState state =
            Singleton<GameManager>.Instance.Player
            .LevelsStates[level];
        
       // The Active check comes first, so the current level shows as Active even if its state is
       // marked locked.
       if (level == Singleton<GameManager>.Instance.Player.LastUnlockedLevelNumber)
            SetButtonState(StateIconsIndex.Active, true, level);
        else if (state.Locked)
            SetButtonState(StateIconsIndex.Locked, false,  level);
        else if (state.Completed || state.Visited)
            SetButtonState(StateIconsIndex.Passed, true, level);
	}

	private void SetButtonState(StateIconsIndex iconState, bool interactable, int level)
    {
		ButtonSprite.sprite = StateIcons[(int)iconState];
	    
        Interactable = interactable;
	    LevelNumberDigits.gameObject.SetActive(interactable);

        // The displayed number is one-based: level 0 shows as 1.
        if (interactable) 
            LevelNumberDigits.InitNumber(level + 1);

        // active button

        if (iconState == StateIconsIndex.Active)
        {
            // Created once and reused, so repeated InitButtonWithLevel calls on an Active button
            // do not stack effects.
            if (_activeEffect == null)
            {
                _activeEffect = Instantiate(ActiveButtonEffectPrefab, Vector3.zero, Quaternion.identity) as GameObject;
                // Passing false keeps the zero spawn position as a local offset, which centers the
                // effect on the button.
                _activeEffect.transform.SetParent(transform, false);
            }
        }
        else if (_activeEffect)
        {
            Destroy(_activeEffect);
            _activeEffect = null;
        }
	}
    
    public void OnClick()
    {
        MusicManager.playSound("button_click");
	    
        EventData data = new EventData("OnOpenFormNeededEvent");
        // Listeners read the level index under the key "level".
        data.Data["level"] = Level;

        Singleton<GameManager>.Instance.EventManager
                              .CallOnMapLevelClickedEvent(data);
    }

    public void SetPressed()
    {
        // Dims the button to 70 percent grey while pressed; SetReleased restores white.
        ButtonSprite.color = new Color(0.7f, 0.7f, 0.7f);
    }

    public void SetReleased()
    {
        ButtonSprite.color = Color.white;
    }
}
