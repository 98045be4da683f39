using UnityEngine;

/// <summary>
/// The game scene's root of state: on Awake it loads the player and the game data and creates the
/// event manager and the services. The board sets Game; GameFlow is the scene's UI manager.
/// </summary>
public class GameManager : Singleton<GameManager>
{
    public Settings Settings;
    public GameData GameData;
    public EventManager EventManager;
    public GameBoard Game;
    public UISetType CurrentMenu = UISetType.Global;

    public Analytics Analytics;
    public Achievements Achievements;
    public Ads Ads;
    public ServerStatistic ServerStatistic;
    public PushNotifications PushNotifications;
    public Share Share;
    public IAPManager IAPManager;

    public RallazoScoreController rallazoScore;
    public RallazoPurchaseManager rallazoPurchaseManager;

    private GameFlow _gameFlow;

    /// <summary>The loaded player: always Settings.User, also after the cloud copy replaced it.</summary>
    public UserData Player
    {
        get { return Settings.User; }
    }

    /// <summary>The scene's GameFlow, found on first use.</summary>
    public GameFlow GameFlow
    {
        get
        {
            if (_gameFlow == null)
            {
                _gameFlow = FindObjectOfType<GameFlow>();
            }
            return _gameFlow;
        }
    }

    protected override void Awake()
    {
        base.Awake();

        Settings = new Settings();
        Settings.Load();
        GameData = new GameData();
        EventManager = new EventManager();

        Analytics = new Analytics();
        Achievements = new Achievements();
        Ads = new Ads();
        ServerStatistic = new ServerStatistic();
        PushNotifications = new PushNotifications();
        Share = new Share();
        IAPManager = new IAPManager();

        rallazoScore = gameObject.AddComponent<RallazoScoreController>();
        rallazoPurchaseManager = gameObject.AddComponent<RallazoPurchaseManager>();

        MusicManager.setMusicVolume(Player.MusicVolume);
        MusicManager.setSoundVolume(Player.SoundVolume);
        Ads.SetBannerVisible(!Player.NoBannerAds);

        LivesPanel.InitLivesPanel();
    }

    private void Start()
    {
        // After every Awake, so the windows are there.
        Settings.CheckCloudData();
    }

    private void OnApplicationPause(bool paused)
    {
        if (paused)
        {
            Settings.Save(true);
        }
    }

    private void OnApplicationQuit()
    {
        Settings.Save(true);
    }
}
