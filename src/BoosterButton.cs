/*
 * Drives one in-game booster button. It shows the player's stored count for its booster type and
 * opens the shop when that count is zero. Otherwise it either uses the booster at once or toggles
 * a selected state that animates the icon until something unselects it. Counts are read from
 * GameManager.Instance.Player.BoostersAmount, indexed by the booster enum, and refresh when
 * EventManager raises amount-changed or reset events. Selection is shared with the game through
 * Game.SelectedBooster, and selecting or unselecting here writes that field.
 */
using UnityEngine;
using UnityEngine.UI;
using MELDENEX;
[RequireComponent(typeof(CanvasGroup))]
[RequireComponent(typeof(Button))]
public class BoosterButton : MonoBehaviour
{
    /// <summary>
    /// Seconds of count animation per unit of change: a jump from 2 to 12 animates over 10 × 0.05 =
    /// 0.5 s.
    /// </summary>
    private const float CHANGE_SPEED = 0.05f;

    public Text AmountText;
    public CanvasGroup Group;
    public EBoosterType BoosterType;
    public GameObject CountGameObject;
    public bool SelectableBooster = false;

    private bool _selected = false;
    private int _currentAmount = 0;
    private Button _btn;
    public CanvasGroup AmountGroup;
    public GameObject AddFreeBoostersPrefab;
    public Image BackImage;
    public Transform IconTransform;

    /// <summary>
    /// Current icon tilt in degrees and its direction; Update swings the tilt between -10 and 10
    /// while selected.
    /// </summary>
    private float _rotCurrent = 0f;
    private float _rotSighn = -1f;

    /// <summary>
    /// Background alpha and its direction; Update pulses the alpha between 0.6 and 1 while
    /// selected.
    /// </summary>
    private float _alphaSighn = -1f;
    private float _alphaCurrent = 1f;
	// Use this for initialization
    private void Awake()
    {
        _btn = GetComponent<Button>();
        _btn.onClick.AddListener(() =>
            {
                OnClick();
            });
        
        // Turning navigation off keeps keyboard or gamepad focus from moving onto the button.
        Navigation nav = _btn.navigation;
        nav.mode = Navigation.Mode.None;
        _btn.navigation = nav;

        // The handlers are static events, so OnDestroy must remove them or a destroyed button
        // would still receive calls.
        EventManager.OnResetBoostersNeededEvent += OnResetBoostersNeeded;
        EventManager.OnBoosterAmountChangedEvent += OnBoosterAmountChanged;
    }

    private void OnDestroy()
    {
        EventManager.OnResetBoostersNeededEvent -= OnResetBoostersNeeded;
        EventManager.OnBoosterAmountChangedEvent -= OnBoosterAmountChanged;
    }

    public void OnClick()
    {
        // Clicks are ignored outside play, while the tutorial forces an action, or when a tutorial
        // blocker is up with no booster designated.
        if (!GameManager.Instance.Game.IsPlay())
        {
            return;
        }
        if (TutorPopup.IS_IN_FORCING()) return;
        if (TutorPopup.IS_BLOCKED_BY_BLOCKER && TutorPopup.BOOSTER_TO_CLICK == EBoosterType.None) 
            return;

        // When the tutorial names a booster, only that button reacts, and it closes the current
        // tutorial popup before continuing.
        if (TutorPopup.BOOSTER_TO_CLICK != EBoosterType.None)
        {
            if (TutorPopup.BOOSTER_TO_CLICK != this.BoosterType) return;
            GameManager.Instance.Game.GetTutorPopup().HideCurrentPopup();
        }
        int amount = GameManager.Instance.Player.BoostersAmount[(int)BoosterType];
        if (amount == 0)
        {
            BuyPowerupOnClick();
        } else
        {
            // Any other selected button is cleared first, so at most one booster stays selected;
            // for a selectable booster, clicking the already selected button unselects it.
            BoosterButton selBooster = GameManager.Instance.Game.SelectedBooster;
            if (selBooster != null && selBooster != this)
            {
                selBooster.UnselectBooster();
            }
            GameManager.Instance.Game.UnhighlightHighlighted();


            if (SelectableBooster)
            {
                MusicManager.playSound("button_click");
                if (selBooster == this)
                {
                    UnselectBooster();
                } else
                {
                    SelectBooster();
                }
            } else
            {
                // Non-selectable boosters are applied straight away, and the count is refreshed
                // afterwards because using one may have changed the stored amount.
                GameManager.Instance.Game.OnBoosterUseNeeded(this);
                UpdateAmount();
            }
        }
    }

    public void InitBoosterButton()
    {
        LeanTween.cancel(CountGameObject);
        int amount = GameManager.Instance.Player.BoostersAmount[(int)BoosterType];
        SetAmountForce(amount);
        UnselectBoosterForce();
        UpdateState(amount);
    }

    public void SetAmountForce(int amount)
    {
        // Zero or negative amounts show "+" and let the amount badge catch clicks.
        _currentAmount = amount;
        if (_currentAmount <= 0)
        {
            this.AmountText.text = "+";
            this.AmountGroup.blocksRaycasts = true;
        }
        else
        {
            this.AmountText.text = _currentAmount.ToString();
            this.AmountGroup.blocksRaycasts = false;
        }
    }

    public void UpdateAmount()
    {
        // Cancels any running count tween so two tweens never write the text at once.
        LeanTween.cancel(CountGameObject);
        int amount = GameManager.Instance.Player.BoostersAmount[(int)BoosterType];
        int diff = Mathf.Abs(amount - _currentAmount);
        // Changes of one or zero show instantly; larger ones count through truncated tween values,
        // e.g. 3 to 8 steps through 3, 4, … 8 over 0.25 s.
        if (diff <= 1)
        {
            SetAmountForce(amount);
        } else
        {
            LeanTween.value(CountGameObject, _currentAmount, amount, diff * CHANGE_SPEED).setOnUpdate((float val) =>
            {
                SetAmountForce((int)val);
            });
        }

         UpdateState(amount);
        // A selected booster that runs out is deselected so it cannot stay armed with no stock.
        if (_selected && amount <= 0)
        {
            UnselectBooster();
        }
	}

    private void UpdateState(int amount)
    {
        Group.blocksRaycasts = true;
        Group.alpha = 1f;
    }

    public void OnBoosterUsed()
    {
        UnselectBooster();
    }

    private void UnselectBoosterForce()
    {
        // Clears the game's selection only if it still points here, so another button's selection
        // is never dropped; the icon and background snap back to rest.
        _selected = false;
        if (GameManager.Instance.Game.SelectedBooster == this)
        {
            GameManager.Instance.Game.SelectedBooster = null;
        }
        IconTransform.eulerAngles = Vector3.zero;
        BackImage.color = Color.white;
        _rotCurrent = 0f;
        _alphaCurrent = 1f;
    }

    public void UnselectBooster()
    {
        UnselectBoosterForce();
    }

    public void SelectBooster()
    {
        _selected = true;
        _rotSighn = -1f;
        // Picks the icon's starting swing direction at random, about half the time each way.
        if (Random.Range(0f, 100f) < 50f)
        {
            _rotSighn = 1f;
        }
        _alphaSighn = -1f;
        GameManager.Instance.Game.SelectedBooster = this;
    }

    private void OnResetBoostersNeeded(EventData e)
    {
        InitBoosterButton();
    }

    private void OnBoosterAmountChanged(EventData e)
    {
        // An event without "booster_type" updates every button; with it, only the matching type
        // updates, and a "free" key also plays the reward effect.
        if (!e.Data.ContainsKey("booster_type") || ((EBoosterType)e.Data["booster_type"]) == BoosterType)
        {
            UpdateAmount();
            if (e.Data.ContainsKey("free"))
            {
                PlayAddFreeEffect();
            }
        }
    }

    public void BuyPowerupOnClick()
    {
        // The shop form opens only while the game state is Play.
        if (GameManager.Instance.Game.GameState == EGameState.Play)
        {
            EventData formData = new EventData("OnOpenFormNeededEvent");
            formData.Data["form"] = UIConsts.FORM_ID.SHOP_WINDOW;
            formData.Data["scene"] = "main_menu";
            GameManager.Instance.EventManager.CallOnOpenFormNeededEvent(formData);
        }
        
    }

    // Update is called once per frame
    void Update()
    {
        if (_selected)
        {
            // Alpha moves 1 unit per second, so each half of the pulse between 1 and 0.6 takes 0.4
            // s.
            _alphaCurrent += _alphaSighn * Time.deltaTime * 1f;
            if (_alphaCurrent <= .6f)
            {
                _alphaCurrent = .6f;
                _alphaSighn = 1f;
            }
            else if (_alphaCurrent >= 1)
            {
                _alphaCurrent = 1;
                _alphaSighn = -1f;
            }
            BackImage.color = new Color (1f, 1f, 1f, _alphaCurrent);


            // At 30 degrees per second, a full sweep from -10 to 10 takes about 0.67 s.
            _rotCurrent += _rotSighn * Time.deltaTime * 30f;
            if (_rotCurrent <= -10f)
            {
                _rotCurrent = -10f;
                _rotSighn = 1f;
            }
            else if (_rotCurrent >= 10f)
            {
                _rotCurrent = 10f;
                _rotSighn = -1f;
            }

            IconTransform.eulerAngles = new Vector3(0f, 0f, _rotCurrent);
          
        }
    }

    private void PlayAddFreeEffect()
    {
        // The effect is parented to the button and centred on it, then destroyed after 3 s.
        GameObject effectObject = Instantiate(AddFreeBoostersPrefab, Vector3.zero, Quaternion.identity, this.transform);
        effectObject.GetComponent<RectTransform>().anchoredPosition = Vector3.zero;

        LeanTween.delayedCall(3f, () =>
        {
            Destroy(effectObject);
        });
        MusicManager.playSound("star_completed");
    }
}
