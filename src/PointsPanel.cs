using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The endless score: the board's total points, shown again whenever they change.
/// </summary>
public class PointsPanel : MonoBehaviour
{
    public Text AText;

    private void Awake()
    {
        EventManager.OnResourcesChangedEvent += OnResourcesChanged;
    }

    private void OnDestroy()
    {
        EventManager.OnResourcesChangedEvent -= OnResourcesChanged;
    }

    private void OnResourcesChanged(EventData e)
    {
        AText.text = Singleton<GameManager>.Instance.Game.GetTotalPoints().ToString();
    }
}
