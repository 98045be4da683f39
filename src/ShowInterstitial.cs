/*
 * Shows an interstitial ad through the Ads object of the GameManager singleton.
 */
using UnityEngine;

public class ShowInterstitial : MonoBehaviour
{
    /// <summary>
    /// Показать интерстишиал.
    /// </summary>
    public void Show()
    {
        Singleton<GameManager>.Instance.Ads.ShowInterstitial();
    }
}
