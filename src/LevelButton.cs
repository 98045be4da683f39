using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A level's button in the paged level list; a click starts the level as a map button does.
/// </summary>
[RequireComponent(typeof(Button))]
public class LevelButton : MonoBehaviour
{
    public Text NumberText;
    public GameObject LockedIcon;
    public GameObject PassedIcon;
    public int Level;

    public void InitLevelButton(int level, LevelState state)
    {
        Level = level;
        gameObject.SetActive(true);
        NumberText.text = (level + 1).ToString();
        LockedIcon.SetActive(state.Locked);
        PassedIcon.SetActive(state.Completed);
        GetComponent<Button>().interactable = !state.Locked;
    }

    public void OnClick()
    {
        MusicManager.playSound("button_click");

        EventData data = new EventData("OnMapLevelClickedEvent");
        data.Data["level"] = Level;
        Singleton<GameManager>.Instance.EventManager.CallOnMapLevelClickedEvent(data);
    }
}
