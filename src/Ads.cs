using Services;

/// <summary>
/// Ads through the ad network: a rewarded video watched to the end raises OnRewardedVideoClosedEvent.
/// </summary>
public class Ads
{
    public void ShowRewarded()
    {
        AdNetwork.ShowRewardedVideo(OnRewardedVideoClosed);
    }

    private void OnRewardedVideoClosed(bool watchedToEnd)
    {
        if (watchedToEnd)
        {
            Singleton<GameManager>.Instance.EventManager.CallOnRewardedVideoClosedEvent(new EventData("OnRewardedVideoClosedEvent"));
        }
    }

    public bool IsRewardedVideoReady()
    {
        return AdNetwork.IsRewardedVideoLoaded();
    }

    public void ShowInterstitial()
    {
        AdNetwork.ShowInterstitial();
    }

    public void SetBannerVisible(bool visible)
    {
        AdNetwork.SetBannerVisible(visible);
    }
}
