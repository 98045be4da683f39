/*
 * Runs the shop window. It starts booster pack purchases through rallazoPurchaseManager, enables
 * buy buttons only while a pack would not push a booster past its cap, and shows the coin balance.
 * Awake subscribes to the static purchase-complete event and OnDestroy removes the handler. Each
 * completed purchase refreshes the buttons and raises a booster-changed event. The close button,
 * Escape and clicks outside all route through ButtonCloseOnClick. Show and Hide slide the rect
 * between the start position and a stop position shifted by Webgl_Y, and _isHiding blocks clicks
 * during either slide.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using MELDENEX;

public class ShopWindowUIController : BaseUIController {
    public Button RemoveAdsInAppButton;
    public Button AllInPackInAppButton;
    public Button AdditionalMovesInAppButton;
    public Button RocketInAppButton;
    public Button HammerInAppButton;
    public Button SwapInAppButton;
    public GameObject DiscountBadge;
    private string _currentScene;
    /// <summary>
    /// Set only when OpenForm gets a "hide_callback" entry. Otherwise it keeps whatever value it
    /// already had.
    /// </summary>
    private Action _hideCallback;
    public Text RallazoValute;

    private void OnDestroy() {
        EventManager.OnPurchaseCompleteEvent -= this.OnPurchaseCompleteEvent;
    }

    protected override void Awake() {
        ReInit();
        gameObject.SetActive(false);

        EventManager.OnPurchaseCompleteEvent += OnPurchaseCompleteEvent;
    }

    private void OnPurchaseCompleteEvent(EventData e) {
        // Refreshing here lets buttons disable as soon as a purchase pushes a booster to its cap.
        UpdateButtonsState();

        // need to update boosters info in game info window
        EventData boosterChangedEvent = new EventData("OnBoosterAmountChangedEvent");
        Singleton<GameManager>.Instance.EventManager.CallOnBoosterAmountChangedEvent(boosterChangedEvent);
    }

    private bool IsBoosterAvailableForSale(EBoosterType booster) {
        // A pack is sellable only if buying it keeps the amount at or below the cap. With a cap of
        // 10 and packs of 3, owning 7 allows a purchase and owning 8 does not.
        return Singleton<GameManager>.Instance.Player.BoostersAmount[(int)booster] <= Consts.BOOSTER_MAX_AMOUNT - Consts.BOOSTER_BUY_AMOUNT;
    }

    private void UpdateButtonsState() {
        SwapInAppButton.GetComponent<InAppButtonState>().SetPurchaseAvailable(IsBoosterAvailableForSale(EBoosterType.Swap2));
        RocketInAppButton.GetComponent<InAppButtonState>().SetPurchaseAvailable(IsBoosterAvailableForSale(EBoosterType.DestroyRandomX));
        HammerInAppButton.GetComponent<InAppButtonState>().SetPurchaseAvailable(IsBoosterAvailableForSale(EBoosterType.DestroySelected));

        // The all-in pack reads the three single-booster buttons' interactable flags, so it must
        // be set after them.
        AllInPackInAppButton.GetComponent<InAppButtonState>().SetPurchaseAvailable(HammerInAppButton.interactable && RocketInAppButton.interactable && SwapInAppButton.interactable);
        RallazoValute.text = "Coins: " + Singleton<GameManager>.Instance.Player.PlayerCoins.ToString();
    }

    public override bool OpenForm(EventData e) {
        if (e.Data.ContainsKey("hide_callback"))
        {
            _hideCallback = (Action)e.Data["hide_callback"];
        }

        // Unlike hide_callback, "scene" is read without a ContainsKey check.
        _currentScene = (string)e.Data["scene"];

        TryRescale();
        UpdateButtonsState();

        // The value sent to analytics is CurrentLevel plus one.
        Singleton<GameManager>.Instance.Analytics.AnalyticsShopWindowOpened(Singleton<GameManager>.Instance.Player.CurrentLevel + 1);

        return true;
    }

    private void Update() {
        // Checked every frame. A click outside leads to OnClickedOutside, which closes the window.
        TryClickedOutside();
    }

    public void ButtonCloseOnClick() {
        // Clicks during a slide in either direction are ignored.
        if (_isHiding) {
            return;
        }

        Hide();

        // The callback runs as soon as the hide slide starts, not when it finishes.
        if (_hideCallback != null) {
            _hideCallback();
        }
    }

    public void ButtonRemoveAdsOnClick() {
        if (_isHiding) {
            return;
        }
    }

    public void ButtonRestorePurchasesOnClick() {
        if (_isHiding) {
            return;
        }
    }

    /// <summary>
    /// This vertical offset is added to STOP_POSITION in both Show and Hide, so the hide slide
    /// starts where the show slide ended.
    /// </summary>
    private float Webgl_Y = -90f;
    public void ButtonAllInPackOnClick() {
        if (_isHiding) {
            return;
        }

        Singleton<GameManager>.Instance.rallazoPurchaseManager.ActivateRallazoPurchase("allinpack");
    }

    public void ButtonBuyMovesOnClick() {
        if (_isHiding) {
            return;
        }
    }

    public void ButtonRocketPackOnClick() {
        if (_isHiding) {
            return;
        }

        Singleton<GameManager>.Instance.rallazoPurchaseManager.ActivateRallazoPurchase("rocketpack");
    }

    public void ButtonSwapPackOnClick() {
        if (_isHiding) {
            return;
        }

        Singleton<GameManager>.Instance.rallazoPurchaseManager.ActivateRallazoPurchase("swappack");
    }

    public void ButtonHammerPackOnClick() {
        if (_isHiding) {
            return;
        }

        Singleton<GameManager>.Instance.rallazoPurchaseManager.ActivateRallazoPurchase("hammerpack");
    }

    public override bool EscapeOnClick() {
        if (_isHiding) {
            // Escape counts as handled even while sliding, but it does nothing then.
            return true;
        }

        ButtonCloseOnClick();
        return true;
    }

    protected override void OnClickedOutside() {
        ButtonCloseOnClick();
    }

    public override void Show() {
        // _isHiding is also set during the show slide, so button handlers ignore input until the
        // slide completes.
        _isHiding = true;
        Active = false;
        Reset();

        myRect.anchoredPosition3D = UIConsts.START_POSITION;

        float delay = _delayBeforeShow;
        // A negative _delayBeforeShow falls back to the default show delay.
        if (delay < 0.0f)
            delay = UIConsts.SHOW_DELAY_TIME;

        // The sound uses the same delay as the slide, so both start together.
        LeanTween.delayedCall(delay, () => {
            MusicManager.playSound("popup_show_hide");
        });

        LeanTween.value(gameObject, UIConsts.START_POSITION, UIConsts.STOP_POSITION + new Vector3(0, Webgl_Y, 0), UIConsts.SHOW_TWEEN_TIME)
                .setEase(UIConsts.SHOW_EASE)
                .setDelay(delay)
                .setOnUpdate((Vector3 val) => {
                    myRect.anchoredPosition3D = val; }
                )
                .setOnComplete(() => {
                    _isHiding = false;
                    Active = true;
                    OnShowed();
                }
        );
    }

    public override void Hide() {
        _isHiding = true;

        LeanTween.delayedCall(UIConsts.HIDE_DELAY_TIME, () => {
            MusicManager.playSound("popup_show_hide");
        });

        // The hide event fires at the start of the slide, before the window has moved.
        Singleton<GameManager>.Instance.EventManager.CallOnHideWindowEvent(null);

        LeanTween.value(gameObject, UIConsts.STOP_POSITION + new Vector3(0, Webgl_Y, 0), UIConsts.START_POSITION, UIConsts.HIDE_TWEEN_TIME)
                .setEase(UIConsts.HIDE_EASE)
                .setDelay(UIConsts.HIDE_DELAY_TIME)
                .setOnUpdate((Vector3 val) => {
                    myRect.anchoredPosition3D = val; }
                )
                .setOnComplete(() => {
                    // The window deactivates only after it has slid back to the start position.
                    gameObject.SetActive(false);
                    Active = false;
                    _isHiding = false;
                }
        );
    }
}
