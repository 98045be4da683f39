using UnityEngine;

/// <summary>
/// Daily prize boxes: each box hides a random booster; once a day the first box tapped shakes, bursts
/// and gives its booster, the others shrink away, and the window closes.
/// </summary>
public class DailyRewardsWindowUIController : BaseUIController
{
    public PrizeBox[] Boxes;

    private bool _boxOpened;

    public override bool OpenForm(EventData e)
    {
        TryRescale();
        _boxOpened = false;
        foreach (PrizeBox box in Boxes)
        {
            box.InitBox();
            // Swap2, DestroyRandomX or DestroySelected.
            box.RewardType = (EBoosterType)Random.Range(0, 3);
        }
        return true;
    }

    public void OnBoxPressed(PrizeBox box)
    {
        // A box opens once a day.
        UserData user = Singleton<GameManager>.Instance.Player;
        if (_isHiding || _boxOpened || new System.TimeSpan(System.DateTime.Now.Ticks - user.DailyBoxOpenedTime).Days < 1)
            return;
        _boxOpened = true;
        user.DailyBoxOpenedTime = System.DateTime.Now.Ticks;

        box.PlayOpenAnimation();
        foreach (PrizeBox other in Boxes)
        {
            if (other != box)
                other.HideBox();
        }

        user.BoostersAmount[(int)box.RewardType]++;
        EventData boosterChangedEvent = new EventData("OnBoosterAmountChangedEvent");
        boosterChangedEvent.Data["booster_type"] = box.RewardType;
        Singleton<GameManager>.Instance.EventManager.CallOnBoosterAmountChangedEvent(boosterChangedEvent);
        Singleton<GameManager>.Instance.Settings.FastSave();

        // The booster shows where the box burst (after its 1.1 s shake), then the window closes.
        LeanTween.delayedCall(gameObject, 1.2f, () => box.InitReward(box.RewardType));
        Invoke("Hide", 4f);
    }

    public override bool EscapeOnClick()
    {
        // Escape is swallowed while the opened box plays.
        if (!_isHiding && !_boxOpened)
            Hide();
        return true;
    }
}
