using UnityEngine;

/// <summary>
/// Music and sounds through two audio sources on an object of their own, kept over scene loads.
/// Clips are loaded by name from Resources/Sounds.
/// </summary>
public static class MusicManager
{
    private const string MUSIC_CLIP = "music";

    private static AudioSource _music;
    private static AudioSource _sounds;

    private static void Init()
    {
        GameObject go = new GameObject("MusicManager");
        Object.DontDestroyOnLoad(go);
        _music = go.AddComponent<AudioSource>();
        _sounds = go.AddComponent<AudioSource>();
        _music.clip = Resources.Load<AudioClip>("Sounds/" + MUSIC_CLIP);
        _music.loop = true;
        _music.Play();
    }

    public static void playSound(string name)
    {
        if (_sounds == null)
        {
            Init();
        }
        _sounds.PlayOneShot(Resources.Load<AudioClip>("Sounds/" + name));
    }

    /// <summary>Sets the music volume at once, or fades to it over time seconds.</summary>
    public static void setMusicVolume(float volume, float time = 0f)
    {
        if (_music == null)
        {
            Init();
        }
        LeanTween.cancel(_music.gameObject);
        if (time > 0f)
        {
            LeanTween.value(_music.gameObject, _music.volume, volume, time).setOnUpdate((float val) => { _music.volume = val; });
        }
        else
        {
            _music.volume = volume;
        }
    }

    public static void setSoundVolume(float volume)
    {
        if (_sounds == null)
        {
            Init();
        }
        _sounds.volume = volume;
    }
}
