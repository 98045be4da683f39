using System;
using System.Linq;
using UnityEngine;
using Services;

/// <summary>
/// Loads and saves the player's data as JSON: locally through PlayerPrefs and to cloud save. When the
/// cloud copy differs from the local data, the player chooses in SAVE_DATA_WINDOW.
/// </summary>
public class Settings
{
    private const string USER_KEY = "User";

    [Serializable]
    public class SaveData
    {
        public UserData User;
    }

    public UserData User;
    /// <summary>The copy in cloud save; its User is null when there is none.</summary>
    public SaveData buffData = new SaveData();
    // Set at load: the life refill in GameManager.Awake changes User before CheckCloudData runs.
    private bool _cloudDiffers;

    /// <summary>Reads the local data (a new player gets the starting values) and the cloud copy.</summary>
    public void Load()
    {
        string local = PlayerPrefs.GetString(USER_KEY, string.Empty);
        User = local == string.Empty ? new UserData() : JsonUtility.FromJson<UserData>(local);

        string cloud = CloudSave.Load(USER_KEY);
        buffData.User = cloud == null ? null : JsonUtility.FromJson<UserData>(cloud);
        _cloudDiffers = cloud != null && cloud != local;
    }

    public void CheckCloudData()
    {
        if (!_cloudDiffers)
        {
            return;
        }
        SaveDataWindowUIController window = Singleton<GameManager>.Instance.GameFlow.Windows.OfType<SaveDataWindowUIController>().First();
        window.OpenWindowSavingData();
    }

    /// <summary>Saves locally, and to cloud save too when toCloud is set.</summary>
    public void Save(bool toCloud)
    {
        string json = JsonUtility.ToJson(User);
        PlayerPrefs.SetString(USER_KEY, json);
        if (toCloud)
        {
            CloudSave.Save(USER_KEY, json);
        }
        PlayerPrefs.Save();
    }

    /// <summary>Saves locally and to cloud save at once.</summary>
    public void FastSave()
    {
        Save(true);
    }
}
