/*
 * Lets the player add lives while keeping the total under a cap. The buy button is enabled only
 * when current lives plus one pack would not exceed ADDITIONAL_LIVES_MAX. While the window is open
 * the button pulses every few seconds. The OnPurchasedLives event refreshes the button and stops
 * the pulsing.
 */
using UnityEngine;
using UnityEngine.UI;

public class LivesShopWindowUIController : BaseUIController
{
	public Button buttonBuyLives;

	public GameObject looseWindow;

	public GameObject livesForAdsWindow;

	public GameObject gameMainMenuWindow;

	protected override void Awake()
	{
		ReInit();
		gameObject.SetActive(value: false);
		// This handler is added in Awake and removed in OnDestroy, so purchases are handled even
		// while the window is closed.
		EventManager.OnPurchasedLives += OnPurchasedLivesComplete;
	}

	protected override void OnDestroy()
	{
		EventManager.OnPurchasedLives -= OnPurchasedLivesComplete;
	}

	public override bool OpenForm(EventData e)
	{
		TryRescale();
		UpdateButtonsState();
		HighlightNextButton();
		return true;
	}

	public void ButtonBuyLivesOnClick()
	{
		if (!_isHiding)
        {
            Singleton<GameManager>.Instance.Player.AddLives(Consts.ADDITIONAL_LIVES);
            UpdateButtonsState();
        }
	}

	public void ButtonCloseOnClick()
    {
		Hide();
	}

	public void UpdateButtonsState()
	{
		buttonBuyLives.GetComponent<InAppButtonState>().SetPurchaseAvailable(IsBoosterAvailableForSale(MELDENEX.EBoosterType.AdditionalLives));
	}

	private bool IsBoosterAvailableForSale(MELDENEX.EBoosterType booster)
	{
		// Only the life count is read; the booster argument is ignored. With a cap of 10 and a
		// pack of 5, buying is allowed at 5 lives or fewer, so the total never goes past 10.
		return Singleton<GameManager>.Instance.Player.Lives <= Consts.ADDITIONAL_LIVES_MAX - Consts.ADDITIONAL_LIVES;
	}

	public void OnPurchasedLivesComplete(EventData e)
	{
		UpdateButtonsState();
		LeanTween.cancel(buttonBuyLives.gameObject);
	}

	private void HighlightNextButton()
	{
		GameObject buttonToToutch = buttonBuyLives.gameObject;
		// The button pulses for four 0.2-second ping-pong loops, then a 4-second delayed call
		// repeats the cycle. Both tweens are tied to the button, so cancelling its tweens stops
		// the whole cycle.
		LeanTween.scale(buttonToToutch, new Vector3(1.2f, 1.2f, 0f), 0.2f).setLoopPingPong().setLoopCount(4)
			.setEase(LeanTweenType.easeInOutSine);
		LeanTween.delayedCall(buttonToToutch, 4f, (System.Action)delegate
		{
			HighlightNextButton();
		});
	}
}
