using System;
using System.Linq;
using UnityEngine;
using Services;

/// <summary>
/// Loads and saves the player's data as JSON: locally through PlayerPrefs and to cloud save. When the
/// cloud copy was changed elsewhere and differs from the local data, the player chooses in
/// SAVE_DATA_WINDOW.
/// </summary>
public class Settings
{
    private const string USER_KEY = "User";
    // The JSON this device last sent to cloud save.
    private const string SYNCED_KEY = "CloudSynced";

    [Serializable]
    public class SaveData
    {
        public UserData User;
    }

    public UserData User;
    /// <summary>The copy in cloud save; its User is null when there is none.</summary>
    public SaveData buffData = new SaveData();
    private string _cloudJson;

    /// <summary>Reads the local data (a new player gets the starting values) and the cloud copy.</summary>
    public void Load()
    {
        string local = PlayerPrefs.GetString(USER_KEY, string.Empty);
        User = local == string.Empty ? new UserData() : JsonUtility.FromJson<UserData>(local);

        _cloudJson = CloudSave.Load(USER_KEY);
        buffData.User = _cloudJson == null ? null : JsonUtility.FromJson<UserData>(_cloudJson);
    }

    public void CheckCloudData()
    {
        if (_cloudJson == null || _cloudJson == PlayerPrefs.GetString(SYNCED_KEY, string.Empty)
         || JsonUtility.ToJson(buffData.User) == JsonUtility.ToJson(User))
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
            PlayerPrefs.SetString(SYNCED_KEY, json);
        }
        PlayerPrefs.Save();
    }

    /// <summary>Saves locally and to cloud save at once.</summary>
    public void FastSave()
    {
        Save(true);
    }
}
